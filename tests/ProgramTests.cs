/*
 * Drives the built program under mono as a child process and checks what it prints and writes. The
 * constructor copies the executable, two libraries, a native library and the example preset into a
 * fresh temporary folder. Dispose kills a still-running process and deletes that folder. Start
 * passes speech as a text file named by SPEECH_INPUT, then collects output lines in a background
 * callback that WaitFor polls, so both lock the same list. Each test calls Start before WaitFor or
 * StopWithEnter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace vockspace.Tests
{
    // Runs the built program as a user does, from a copy of its build output with its own Presets/.
    public class ProgramTests : IDisposable
    {
        private static readonly string Built = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// xUnit creates a new instance for each test, so the Guid gives each test its own folder
        /// of presets and preload file.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "vockspace-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> output = new List<string>();
        private Process program;

        public ProgramTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "Presets"));
            foreach (var name in new[] { "vockspace.exe", "Microsoft.Speech.dll", "WindowsInput.dll", "libuser32.so" })
            {
                File.Copy(Path.Combine(Built, name), Path.Combine(folder, name));
            }
            File.Copy(Path.Combine(Built, "Presets", "example.json"), Path.Combine(folder, "Presets", "example.json"));
        }

        public void Dispose()
        {
            if (program != null && !program.HasExited)
            {
                program.Kill();
            }
            Directory.Delete(folder, true);
        }

        private void Start(string speech, string window)
        {
            var start = new ProcessStartInfo("mono", "vockspace.exe")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Drops any value inherited from the test runner, so a null window leaves the program
            // with no such variable at all.
            start.EnvironmentVariables.Remove("USER32_WINDOW");
            if (window != null)
            {
                start.EnvironmentVariables["USER32_WINDOW"] = window;
            }
            if (speech != null)
            {
                // The recognizer hears a line only once its newline arrives, so each utterance
                // ends in '\n'.
                File.WriteAllText(Path.Combine(folder, "speech.txt"), speech);
                start.EnvironmentVariables["SPEECH_INPUT"] = Path.Combine(folder, "speech.txt");
            }
            program = Process.Start(start);
            // The callback runs on another thread while WaitFor reads the list, hence the lock; a
            // null Data marks the end of the stream.
            program.OutputDataReceived += (sender, e) => { lock (output) { if (e.Data != null) output.Add(e.Data); } };
            program.BeginOutputReadLine();
        }

        // The first line printed so far, or within 30 s, that contains text.
        private string WaitFor(string text)
        {
            // Polls every 50 ms and searches the whole list, so a line printed before the call
            // also counts.
            for (var clock = Stopwatch.StartNew(); clock.Elapsed < TimeSpan.FromSeconds(30); Thread.Sleep(50))
            {
                lock (output)
                {
                    var line = output.FirstOrDefault(l => l.Contains(text));
                    if (line != null) return line;
                }
            }
            lock (output) throw new Exception("No '" + text + "' in:\n" + string.Join("\n", output));
        }

        private void StopWithEnter()
        {
            // The empty line answers the program's last ReadLine, which stops recognition, and
            // exit code 0 is required.
            program.StandardInput.WriteLine();
            Assert.True(program.WaitForExit(30000), "the program did not stop on Enter");
            Assert.Equal(0, program.ExitCode);
        }

        [Fact]
        public void ListsPresetsAndRemakesACorruptPreload()
        {
            File.WriteAllText(Path.Combine(folder, "Presets", "broken.json"), "not a preset");
            File.WriteAllText(Path.Combine(folder, "preload.json"), "not json");
            Start(null, null);
            string example = WaitFor(" OK  Example (");
            Assert.Contains("example.json)", example);
            Assert.Contains("broken.json)", WaitFor(" ERR "));
            // The text before the first dot is the listing number, so a line "1. ..." gives "1".
            program.StandardInput.WriteLine(example.Split('.')[0]);
            WaitFor("Preset: Example");
            StopWithEnter();
            string preload = File.ReadAllText(Path.Combine(folder, "preload.json"));
            Assert.Contains("\"name\":\"Example\"", preload);
            Assert.Contains("broken.json\",\"cheked\":false", preload);
        }

        [Fact]
        public void SpokenPhrasePressesItsKeysInTheDcsWindow()
        {
            // Lines are heard in order, so waiting for the rejection of the last one means both
            // earlier commands were already handled.
            Start("okay cockpit gear\ncockpit flaps down\nopen the canopy\n", "DCS|Digital Combat Simulator");
            program.StandardInput.WriteLine("1");
            WaitFor("Speech Recognition Rejected: open the canopy");
            StopWithEnter();
            lock (output)
            {
                Assert.Contains("Foreground window: DCS|Digital Combat Simulator", output);
                Assert.Contains("command:LCONTROL+VK_G", output);
                Assert.Contains("command:VK_F,VK_F", output);
                // A modified keystroke holds its modifier around the key, so LCONTROL wraps VK_G,
                // then VK_F is pressed twice.
                Assert.Equal(new[] {
                    "KeyDown LCONTROL", "KeyDown VK_G", "KeyUp VK_G", "KeyUp LCONTROL",
                    "KeyDown VK_F", "KeyUp VK_F", "KeyDown VK_F", "KeyUp VK_F" },
                    output.Where(line => line.StartsWith("Key")));
            }
        }

        [Fact]
        public void EnterStopsListeningWithoutTheDcsWindow()
        {
            Start(null, null);
            program.StandardInput.WriteLine("1");
            WaitFor("DCS is not running.");
            StopWithEnter();
        }
    }
}
