/*
 * The UI's languages: each is a resource dictionary file Languages/<language>.xaml beside the program,
 * holding the keys that Helper.TryFindTranslation and DynamicResource look up. English (en) is merged by
 * App.xaml; a chosen language is merged after it, so its keys win and missing ones stay English.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace PumpControl_UI
{
    public static class Localization
    {
        static readonly string folder = Path.Combine(AppContext.BaseDirectory, "Languages");
        static ResourceDictionary current;

        public static List<string> GetLanguageListFromFiles()
        {
            if (!Directory.Exists(folder)) return new List<string>();
            return Directory.GetFiles(folder, "*.xaml").Select(Path.GetFileNameWithoutExtension).OrderBy(name => name).ToList();
        }

        public static void SetLanguage(string language)
        {
            string file = Path.Combine(folder, language + ".xaml");
            if (string.IsNullOrEmpty(language) || !File.Exists(file)) return;

            ResourceDictionary dictionary;
            using (FileStream stream = File.OpenRead(file))
                dictionary = (ResourceDictionary)XamlReader.Load(stream);

            var merged = Application.Current.Resources.MergedDictionaries;
            if (current != null) merged.Remove(current);
            merged.Add(current = dictionary);
        }
    }
}
