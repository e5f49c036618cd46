// Stand-in for Microsoft.Speech.Recognition (Microsoft's Speech Platform SDK), which NuGet doesn't serve,
// with only what the program calls. Its default audio device hears text: each line of the file named by
// the environment variable SPEECH_INPUT is one utterance, read as lines are added, for as long as
// recognition runs; with the variable unset it hears nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Microsoft.Speech.Recognition
{
    public enum RecognizeMode { Multiple }

    public enum SubsetMatchingMode { SubsequenceContentRequired }

    // A piece of a grammar: the semantics of words[start..end) when the piece matches them all, else null.
    interface IGrammarElement
    {
        SemanticValue Match(string[] words, int start, int end, CultureInfo culture);
    }

    public class SpeechRecognitionEngine : IDisposable
    {
        private readonly CultureInfo culture;
        private readonly List<Grammar> grammars = new List<Grammar>();
        private string inputPath;
        private volatile bool recognizing;

        public event EventHandler<SpeechDetectedEventArgs> SpeechDetected;
        public event EventHandler<SpeechHypothesizedEventArgs> SpeechHypothesized;
        public event EventHandler<SpeechRecognizedEventArgs> SpeechRecognized;
        public event EventHandler<SpeechRecognitionRejectedEventArgs> SpeechRecognitionRejected;
        public event EventHandler<RecognizeCompletedEventArgs> RecognizeCompleted;

        public SpeechRecognitionEngine(CultureInfo culture)
        {
            this.culture = culture;
        }

        public void LoadGrammar(Grammar grammar)
        {
            grammars.Add(grammar);
        }

        public void SetInputToDefaultAudioDevice()
        {
            inputPath = Environment.GetEnvironmentVariable("SPEECH_INPUT");
        }

        public void RecognizeAsync(RecognizeMode mode)
        {
            recognizing = true;
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void RecognizeAsyncStop()
        {
            recognizing = false;
        }

        /// <summary>
        /// Ends listening just as RecognizeAsyncStop does, once the read loop next checks the flag,
        /// whereas the real engine's cancel ends without waiting for the current recognition and
        /// its stop lets that recognition finish.
        /// </summary>
        public void RecognizeAsyncCancel()
        {
            recognizing = false;
        }

        // Lets the input file go, as the real engine releases the audio device.
        public void Dispose()
        {
            recognizing = false;
        }

        private void Listen()
        {
            var clock = Stopwatch.StartNew();
            RecognitionResult last = null;
            while (recognizing && (inputPath == null || !File.Exists(inputPath)))
            {
                Thread.Sleep(50);
            }
            if (recognizing)
            {
                using (var reader = new StreamReader(new FileStream(inputPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                {
                    var line = new StringBuilder();
                    while (recognizing)
                    {
                        int c = reader.Read();
                        if (c < 0)
                        {
                            Thread.Sleep(50);
                        }
                        else if (c != '\n')
                        {
                            line.Append((char)c);
                        }
                        else
                        {
                            last = Hear(line.ToString(), clock.Elapsed);
                            line.Clear();
                        }
                    }
                }
            }
            RecognizeCompleted?.Invoke(this, new RecognizeCompletedEventArgs(last));
        }

        private RecognitionResult Hear(string utterance, TimeSpan audioPosition)
        {
            SpeechDetected?.Invoke(this, new SpeechDetectedEventArgs(audioPosition));
            string[] words = utterance.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            SemanticValue semantics = grammars
                .Select(grammar => ((IGrammarElement)grammar.builder).Match(words, 0, words.Length, culture))
                .FirstOrDefault(match => match != null);
            // Confidence is fixed at 1 on a match and 0 otherwise, and each word gets the same
            // value, unlike the real engine, which scores results and words anywhere from 0 to 1.
            var result = new RecognitionResult(words, semantics == null ? 0 : 1, semantics);
            SpeechHypothesized?.Invoke(this, new SpeechHypothesizedEventArgs(result));
            if (semantics != null)
            {
                SpeechRecognized?.Invoke(this, new SpeechRecognizedEventArgs(result));
            }
            else
            {
                SpeechRecognitionRejected?.Invoke(this, new SpeechRecognitionRejectedEventArgs(result));
            }
            return result;
        }
    }

    public class Grammar
    {
        internal readonly GrammarBuilder builder;

        public Grammar(GrammarBuilder builder)
        {
            this.builder = builder;
        }
    }

    // A sequence of pieces, each matching a run of the words in turn.
    public class GrammarBuilder : IGrammarElement
    {
        private readonly List<IGrammarElement> elements = new List<IGrammarElement>();

        /// <summary>
        /// Culture is stored but never read, and words are compared under the engine's culture,
        /// whereas the real GrammarBuilder.Culture sets the culture of the grammar.
        /// </summary>
        public CultureInfo Culture { get; set; }

        public GrammarBuilder(string phrase, SubsetMatchingMode subsetMatchingCriteria)
        {
            elements.Add(new Phrase(phrase, true));
        }

        public GrammarBuilder(SemanticResultValue value)
        {
            elements.Add(value);
        }

        public void Append(SemanticResultKey key)
        {
            elements.Add(key);
        }

        SemanticValue IGrammarElement.Match(string[] words, int start, int end, CultureInfo culture)
        {
            return MatchFrom(0, words, start, end, culture);
        }

        private SemanticValue MatchFrom(int index, string[] words, int start, int end, CultureInfo culture)
        {
            if (index == elements.Count)
            {
                return start == end ? new SemanticValue(null) : null;
            }
            for (int split = start; split <= end; split++)
            {
                var head = elements[index].Match(words, start, split, culture);
                var tail = head == null ? null : MatchFrom(index + 1, words, split, end, culture);
                if (tail != null)
                {
                    return new SemanticValue(head.Value ?? tail.Value, head.Concat(tail));
                }
            }
            return null;
        }
    }

    // The words of a phrase in full or, with subsequence, any non-empty run of consecutive words of it.
    class Phrase : IGrammarElement
    {
        private readonly string[] words;
        private readonly bool subsequence;

        public Phrase(string phrase, bool subsequence)
        {
            words = phrase.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            this.subsequence = subsequence;
        }

        public SemanticValue Match(string[] heard, int start, int end, CultureInfo culture)
        {
            int length = end - start;
            int lastOffset = subsequence ? words.Length - length : (length == words.Length ? 0 : -1);
            for (int offset = 0; length > 0 && offset <= lastOffset; offset++)
            {
                if (Enumerable.Range(0, length).All(i =>
                    culture.CompareInfo.Compare(words[offset + i], heard[start + i], CompareOptions.IgnoreCase) == 0))
                {
                    return new SemanticValue(null);
                }
            }
            return null;
        }
    }

    public class Choices : IGrammarElement
    {
        private readonly List<GrammarBuilder> alternatives = new List<GrammarBuilder>();

        public void Add(GrammarBuilder alternative)
        {
            alternatives.Add(alternative);
        }

        SemanticValue IGrammarElement.Match(string[] words, int start, int end, CultureInfo culture)
        {
            return alternatives
                .Select(alternative => ((IGrammarElement)alternative).Match(words, start, end, culture))
                .FirstOrDefault(match => match != null);
        }
    }

    // A phrase said in full, whose value goes under the enclosing SemanticResultKey.
    public class SemanticResultValue : IGrammarElement
    {
        private readonly Phrase phrase;
        private readonly object value;

        public SemanticResultValue(string phrase, object value)
        {
            this.phrase = new Phrase(phrase, false);
            this.value = value;
        }

        SemanticValue IGrammarElement.Match(string[] words, int start, int end, CultureInfo culture)
        {
            return phrase.Match(words, start, end, culture) == null ? null : new SemanticValue(value);
        }
    }

    public class SemanticResultKey : IGrammarElement
    {
        private readonly string key;
        private readonly IGrammarElement choices;

        public SemanticResultKey(string key, Choices choices)
        {
            this.key = key;
            this.choices = choices;
        }

        SemanticValue IGrammarElement.Match(string[] words, int start, int end, CultureInfo culture)
        {
            var match = choices.Match(words, start, end, culture);
            return match == null ? null
                : new SemanticValue(null, new[] { new KeyValuePair<string, SemanticValue>(key, match) });
        }
    }

    public class SemanticValue : IEnumerable<KeyValuePair<string, SemanticValue>>
    {
        private readonly Dictionary<string, SemanticValue> children;

        internal SemanticValue(object value, IEnumerable<KeyValuePair<string, SemanticValue>> children = null)
        {
            Value = value;
            this.children = (children ?? Enumerable.Empty<KeyValuePair<string, SemanticValue>>())
                .ToDictionary(child => child.Key, child => child.Value);
        }

        public object Value { get; }

        public IEnumerator<KeyValuePair<string, SemanticValue>> GetEnumerator()
        {
            return children.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class RecognizedWordUnit
    {
        internal RecognizedWordUnit(string text, float confidence)
        {
            Text = text;
            Confidence = confidence;
        }

        public string Text { get; }
        public float Confidence { get; }
    }

    public class RecognitionResult
    {
        internal RecognitionResult(string[] words, float confidence, SemanticValue semantics)
        {
            Text = string.Join(" ", words);
            Confidence = confidence;
            Words = words.Select(word => new RecognizedWordUnit(word, confidence)).ToList();
            // Alternates holds only this result, whereas the real engine can offer several
            // candidate recognitions.
            Alternates = new[] { this };
            Semantics = semantics ?? new SemanticValue(null);
        }

        public string Text { get; }
        public float Confidence { get; }
        public IList<RecognizedWordUnit> Words { get; }
        public IList<RecognitionResult> Alternates { get; }
        public SemanticValue Semantics { get; }
    }

    public class SpeechDetectedEventArgs : EventArgs
    {
        internal SpeechDetectedEventArgs(TimeSpan audioPosition)
        {
            AudioPosition = audioPosition;
        }

        public TimeSpan AudioPosition { get; }
    }

    public class RecognitionEventArgs : EventArgs
    {
        internal RecognitionEventArgs(RecognitionResult result)
        {
            Result = result;
        }

        public RecognitionResult Result { get; }
    }

    public class SpeechHypothesizedEventArgs : RecognitionEventArgs
    {
        internal SpeechHypothesizedEventArgs(RecognitionResult result) : base(result) { }
    }

    public class SpeechRecognizedEventArgs : RecognitionEventArgs
    {
        internal SpeechRecognizedEventArgs(RecognitionResult result) : base(result) { }
    }

    public class SpeechRecognitionRejectedEventArgs : RecognitionEventArgs
    {
        internal SpeechRecognitionRejectedEventArgs(RecognitionResult result) : base(result) { }
    }

    public class RecognizeCompletedEventArgs : RecognitionEventArgs
    {
        internal RecognizeCompletedEventArgs(RecognitionResult result) : base(result) { }
    }
}
