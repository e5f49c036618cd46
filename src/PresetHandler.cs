/*
 * Turns a parsed preset into a speech recognition engine. The constructor creates the engine for
 * the preset's culture, then loads one grammar per block. Each grammar requires the block's init
 * words followed by one of its phrases, and that phrase's key string comes back as the semantic
 * value under the key "start". A static helper parses a preset file and returns null, after
 * logging, on any failure.
 */
using Microsoft.Speech.Recognition;

using System.Collections.Generic;
using System.Globalization;

using System.IO;
using System.Web.Script.Serialization;
using System;

namespace vockspace
{
    class PresetHandler
    {
        public string Name { get; }
        public CultureInfo Culture { get; }
        public SpeechRecognitionEngine SpeechRecognitionEngine { get; }
        public string WindowsName { get; }
        public List<Grammar> Grammars { get; }
        public PresetHandler(Preset preset)
        {
            Name = preset.name;
            // An unknown culture name throws here; the engine constructor also throws when no
            // recognizer for that culture is installed.
            Culture = new CultureInfo(preset.culture);
            SpeechRecognitionEngine = new SpeechRecognitionEngine(Culture);
            WindowsName = preset.window;
            createGrammarSamples(preset.blocks);
        }

        private void createGrammarSamples(List<Block> blocks)
        {
            
            foreach (var item in blocks)
            {
                Choices selectValues_tmp = new Choices();

                foreach (var phrase in item.phrases)
                {
                    // Maps the spoken phrase to its key string, so recognizing the phrase yields
                    // the key string as the semantic value.
                    selectValues_tmp.Add(new GrammarBuilder(new SemanticResultValue(phrase.phrase, phrase.keys)));
                }

                // SubsequenceContentRequired lets the init phrase match a contiguous part of its
                // words, as long as that part is not made only of function words such as articles
                // or prepositions.
                GrammarBuilder completeString_tmp = new GrammarBuilder(item.init, SubsetMatchingMode.SubsequenceContentRequired);
                completeString_tmp.Culture = Culture;
                // "start" is the semantic key that Recognizer switches on to type the keys.
                completeString_tmp.Append(new SemanticResultKey("start", selectValues_tmp));
                SpeechRecognitionEngine.LoadGrammar(new Grammar(completeString_tmp));
            }
        }
        public static Preset extractPreset(string FilePath)
        {
            try
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                return serializer.Deserialize<Preset>(File.ReadAllText(FilePath));
            }
            catch (Exception e)
            {
                Console.WriteLine("{0} Exception caught.", e);
                return null;
            }
        }
    }
}
