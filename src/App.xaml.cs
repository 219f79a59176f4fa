/*
 * At startup, reads the saved ELANGUAGES value, merges the matching Lang dictionary into the
 * application resources before base startup, and SaveLanguage rewrites the value for the next run.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Windows;
using EspressivoMaster.Model;

namespace EspressivoMaster
{
    /// <summary>
    /// Loads the view texts of the language chosen last, from a settings file beside the IP
    /// datasets, before MainWindow starts.
    /// </summary>
    public partial class App : Application
    {
        private static readonly string LanguageFile = Path.Combine(IpData.Folder, "Language.json");

        public static ELANGUAGES StartLanguage { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Without the file, StartLanguage keeps its default, E_GERMAN, the first enum member.
            if (File.Exists(LanguageFile))
            {
                StartLanguage = JsonSerializer.Deserialize<ELANGUAGES>(File.ReadAllText(LanguageFile));
            }
            // Any value other than E_ENGLISH falls back to the German texts.
            string dictionary = StartLanguage == ELANGUAGES.E_ENGLISH ? "English" : "German";
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/Lang/" + dictionary + ".xaml") });
            base.OnStartup(e);
        }

        public static void SaveLanguage(ELANGUAGES language)
        {
            // On the first save the folder may not exist yet, and WriteAllText would fail without
            // it.
            Directory.CreateDirectory(IpData.Folder);
            File.WriteAllText(LanguageFile, JsonSerializer.Serialize(language));
        }
    }
}
