/*
 * Prints the preset items numbered from 1, starts recognition on the file of the item whose number
 * is typed, and stops it at the next Enter.
 */
using System;

namespace vockspace
{
    class Program
    {
        static void Main(string[] args)
        {
            var items = PreloadHandler.getPresetItems().items;
            for (int i = 0; i < items.Count; i++)
            {
                Console.WriteLine((i + 1) + ". " + items[i]);
            }
            Console.WriteLine("Preset number:");
            var recognizer = new Recognizer();
            recognizer.onMessage += Console.WriteLine;
            // Typing 1 selects items[0].
            recognizer.StartPreset(items[int.Parse(Console.ReadLine()) - 1].file);
            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
            recognizer.StopPreset();
        }
    }
}
