/*
 * Loads measurement unit names once, at construction, from a semicolon-separated UTF-16 text file
 * and returns a unit name in a requested language. The first line lists language codes from its
 * third column on. Each later line holds an integer in the first column, a default name in the
 * second, and translations in the header's language order. GetUnit picks a row by position, then
 * returns the translation for the language, or the default name otherwise.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace PumpControl
{
    public class MeasurementUnits
    {
        #region Fields
        private const string UNITS_FILEPATH = "Files/Units.txt";
        private List<string> languages;
        private List<MeasUnitModel> unitList;
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Construction
        public MeasurementUnits()
        {
            ReadUnitListFromFile();
        }
        #endregion


        #region Private methods
        private void ReadUnitListFromFile()
        {
            unitList = new List<MeasUnitModel>();
            try
            {
                var unitLines = File.ReadAllLines(UNITS_FILEPATH, Encoding.Unicode);

                for (int i = 0; i < unitLines.Length; i++)
                {
                    var lineSplitted = unitLines[i].Split(";".ToArray());

                    if (i == 0) //Languages
                    {
                        string[] langs = new string[lineSplitted.Length - 2];
                        Array.Copy(lineSplitted, 2, langs, 0, lineSplitted.Length - 2);
                        languages = langs.ToList();
                    }
                    else //list of units
                    {
                        string[] translations = new string[lineSplitted.Length - 2];
                        Array.Copy(lineSplitted, 2, translations, 0, translations.Length);

                        // Rows whose first column is not an integer are dropped, so list positions
                        // count only the rows that parsed.
                        if (Int32.TryParse(lineSplitted[0], out int id))//if unit is correct
                            unitList.Add(new MeasUnitModel(id, lineSplitted[1], translations));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"Read measurement unit list from file error. ");
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// unitIndex is a position in the parsed list, not the value of the first column. An
        /// out-of-range index, or a missing file that leaves the language list null, ends in the
        /// catch and returns an empty string.
        /// </summary>
        public string GetUnit(int unitIndex, string language = "en-US")
        {
            try
            {
                var indexOfLang = languages.FindIndex(x => x == language);
                string resvStr = unitList[unitIndex].Name;

                // Example: with the header "ID;Name;en-US;de-DE", the row "7;m3/h;;" has blank
                // translations, so en-US falls back to the name "m3/h".
                if (indexOfLang != -1 &&  //if we have language and translation
                    indexOfLang < unitList[unitIndex].Translations.Length)
                {
                    if (!string.IsNullOrWhiteSpace(unitList[unitIndex].Translations[indexOfLang]))
                        resvStr = unitList[unitIndex].Translations[indexOfLang];
                }
                return resvStr;
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"GetUnit error. Unit index {unitIndex}, language {language}.");
                return "";
            }
        }

        #endregion

        #region MeasUnitModel
        private class MeasUnitModel
        {
            public int ID { get; private set; }
            public string Name { get; private set; }
            public string[] Translations { get; private set; }

            public MeasUnitModel(int id, string name, string[] translations)
            {
                this.ID = id;
                this.Name = name;
                this.Translations = translations;
            }
        }
        #endregion
    }
}
