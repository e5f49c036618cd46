/*
 * Keeps a JSON index of preset files next to the running executable. getPresetItems first makes
 * sure that index exists and parses, and rebuilds it from every *.json file in the presets folder
 * when it is missing or unreadable; it then reads the index again and returns it. Each entry is
 * built by parsing its preset file. A preset that fails to parse is stored unchecked, with an
 * empty name and comment. Both paths are fixed once, in static fields, from the entry assembly's
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web.Script.Serialization;

namespace vockspace
{
    class Global
    {
        /// <summary>
        /// Separators the recognizer uses to split a phrase's key string: C_DELIM separates strokes
        /// played in turn, and C_CONCAT joins keys pressed together, so "LCONTROL+VK_C,RETURN" is a
        /// Ctrl+C chord followed by Enter.
        /// </summary>
        public static char C_CONCAT = '+';
        public static char C_DELIM = ',';
        /// <summary>
        /// Relative names that PreloadHandler resolves against the executable's folder.
        /// </summary>
        public static String PRESET_PATH = "Presets";
        public static string PRELOAD_FILE_NAME = "preload.json"; 
        public Global() { }
    }

    public class Preload
    {
        public class PreloadItem
        {
            public string name { get; set; }
            public string file { get; set; }
            /// <summary>
            /// True only when the preset file behind this entry was parsed into a Preset.
            /// </summary>
            public bool cheked { get; set; }
            public string comment { get; set; }
            public PreloadItem() { }
            public PreloadItem(string name, string file, bool cheked, string comment)
            {
                this.name = name;
                this.file = file;
                this.cheked = cheked;
                this.comment = comment;
            }
            /// <summary>
            /// Both results are three characters long ("OK " carries a trailing space), so ToString
            /// lines entries up whatever their state; a failed entry for x.json prints as "ERR
            /// (x.json)".
            /// </summary>
            public string isOK()
            {
                if (!cheked)
                {
                    return "ERR";
                }
                else
                {
                    return "OK ";
                }

            }
            public override string ToString()
            {
                return isOK() + " " + name + " (" + file + ")";
            }
        }
        public List<PreloadItem> items { get; set; }
        /// <summary>
        /// JavaScriptSerializer builds objects through this parameterless constructor and then sets
        /// the properties.
        /// </summary>
        public Preload() { }
        public Preload(List<PreloadItem> items) {
            this.items = items;
        }
    }
    public class PreloadHandler
    {
        private static readonly JavaScriptSerializer serializer = new JavaScriptSerializer();
        /// <summary>
        /// Computed once at type initialization and joined with a backslash, so both paths are
        /// Windows-style and absolute.
        /// </summary>
        private static readonly String PRESET_FULL_PATH = getCurrentDirectory() + "\\" + Global.PRESET_PATH;
        private static readonly String PRELOAD_FULL_FILE_PATH = getCurrentDirectory() + "\\" + Global.PRELOAD_FILE_NAME;
        /// <summary>
        /// After the check, the file has just been validated or regenerated, so it is read and
        /// deserialized a second time here.
        /// </summary>
        public static Preload getPresetItems()
        {
            CheckPreloadExist();
            using (StreamReader r = new StreamReader(PRELOAD_FULL_FILE_PATH))
            {
                string json = r.ReadToEnd();
                return serializer.Deserialize<Preload>(json);
            }
        }

        private static void CheckPreloadExist()
        {


            if (!File.Exists(PRELOAD_FULL_FILE_PATH))
            {
                //файл отсутсвует - создаем дефолтный
                createPreloadDefaultFile();

            }
            // A file that exists but does not parse, for example truncated JSON, is deleted and
            // replaced with a freshly scanned default, so any content it had is lost.
            try
            {
                // пробуем десериализовать файл
                serializer.Deserialize<Preload>(File.ReadAllText(PRELOAD_FULL_FILE_PATH));
            }
            catch (Exception e)
            {
                Console.WriteLine("{0} Exception caught.", e);
                //не получилось - удаляем старый и создаем дефолтный файл
                File.Delete(PRELOAD_FULL_FILE_PATH);
                createPreloadDefaultFile();
            }
        }

        /// <summary>
        /// A missing presets folder still produces a file, with an empty items list.
        /// </summary>
        private static void createPreloadDefaultFile()
        {
            // добавляем в список все файлики пресетов

            List<Preload.PreloadItem> items = new List<Preload.PreloadItem>();

            if (Directory.Exists(PRESET_FULL_PATH))
            {
                // Only *.json files directly in the folder are listed; subfolders are not
                // searched.
                foreach (var filePath in Directory.GetFiles(PRESET_FULL_PATH, "*.json"))
                {
                  items.Add(getPreloadItemByPresetFile(filePath));
                }
            }
            savePreloadItemsToFile(items);
        }

        /// <summary>
        /// Replaces the whole index file with the given list.
        /// </summary>
        public static void savePreloadItemsToFile(List<Preload.PreloadItem> items)
        {
            var newPreload = new Preload(items);
            string json = serializer.Serialize(newPreload);
            File.WriteAllText(PRELOAD_FULL_FILE_PATH, json);
        }

        /// <summary>
        /// PresetHandler.extractPreset returns null on any read or parse failure, which becomes an
        /// unchecked entry that still keeps its path.
        /// </summary>
        public static Preload.PreloadItem getPreloadItemByPresetFile(string filePath)
        {
            Preset newPreset = PresetHandler.extractPreset(filePath);
            if (newPreset != null)
            {
                return new Preload.PreloadItem(newPreset.name, filePath, true, newPreset.comment);
            }
            else
            {
                return new Preload.PreloadItem("", filePath, false, "");
            }
        }

        private static string getCurrentDirectory()
        {
            return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
        }
    }

}
