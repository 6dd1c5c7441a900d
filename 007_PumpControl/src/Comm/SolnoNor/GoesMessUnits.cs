/*
 * Reads a unit table once at construction and answers lookups by row position or by the main unit
 * text. Each data row holds a numeric id, the main unit text and texts per language. The header
 * row names the languages from the third column on, so a language's position in the header matches
 * its position in every row's Translations array. A lookup swaps in a translation only when the
 * language is known, the row has that column and the cell is not blank; otherwise the main text
 * stays. Lookup failures are logged and return Global.EmptyString().
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;

namespace PumpControl.Comm.SolnoNor;

public class GoesMessUnits
{
    /// <summary>
    /// Values count from zero, so UNIT01 selects the first data row of the table and UNIT32 the
    /// thirty-second.
    /// </summary>
    public enum UnitIndexes
    {
        UNIT01,
        UNIT02,
        UNIT03,
        UNIT04,
        UNIT05,
        UNIT06,
        UNIT07,
        UNIT08,
        UNIT09,
        UNIT10,
        UNIT11,
        UNIT12,
        UNIT13,
        UNIT14,
        UNIT15,
        UNIT16,
        UNIT17,
        UNIT18,
        UNIT19,
        UNIT20,
        UNIT21,
        UNIT22,
        UNIT23,
        UNIT24,
        UNIT25,
        UNIT26,
        UNIT27,
        UNIT28,
        UNIT29,
        UNIT30,
        UNIT31,
        UNIT32
    }

    private const string FILENAMEONLY = "Files/Units.txt";

    /// <summary>
    /// Stays null if the header row was never parsed; lookups then throw inside their try blocks
    /// and return the empty result.
    /// </summary>
    private List<string> _languages;
    /// <summary>
    /// Rows are kept in file order, and the integer lookups index this list by position, so the
    /// parsed id is stored but never used to find a row.
    /// </summary>
    private List<MessageModel> _messageList;
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();


    public GoesMessUnits()
    {
        LoadMessageListFile();
    }

    /// <summary>
    /// Any exception stops the reading and is logged, and rows added before it remain, so a partly
    /// read file gives a shorter list rather than none.
    /// </summary>
    private void LoadMessageListFile()
    {
        _messageList = [];

        try
        {
            var lines = File.ReadAllLines(Global.GetFilePath(FILENAMEONLY), System.Text.Encoding.Unicode);

            for (var row = 0; row < lines.Length; row++)
            {
                var values = lines[row].Split(Global.GetUsedSeparator().ToArray());

                // The header skips the id and main-unit columns; for example, a header with the
                // four columns ID, Unit, en-US, de-DE gives the languages [en-US, de-DE].
                if (row == 0)
                {
                    var translations = new string[values.Length - 2];
                    Array.Copy(values, 2, translations, 0, values.Length - 2);
                    _languages = [.. translations];
                    continue;
                }

                if (values.Length > 1)
                {
                    var translations = new string[values.Length - 2];
                    Array.Copy(values, 2, translations, 0, translations.Length);

                    // Rows whose first column is not an integer are skipped, which also shifts the
                    // list position of every later row.
                    if (int.TryParse(values[0], out int id))
                        _messageList.Add(new MessageModel(id, values[1], translations));
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, PrimeWrapper.Tools.GetCurrentMethod());
        }
    }

    /// <summary>
    /// Casts the enum to its zero-based value; for example, UNIT03 becomes 2 and returns the main
    /// text of the third parsed row.
    /// </summary>
    public string GetUnit(UnitIndexes unitIndex)
    {
        return GetUnit((int)unitIndex);
    }

    public string GetUnitTranslation(int unitIndex, string language = "en-US")
    {
        try
        {
            // Exact, case-sensitive match; an unknown language gives -1 and the main unit is
            // returned untranslated.
            var langIndex = _languages.FindIndex(l => l == language);
            // An index outside the list throws here and is caught below.
            var unit = _messageList[unitIndex].MainUnit;
            if (langIndex != -1)
            {
                if (langIndex < _messageList[unitIndex].Translations.Length)
                {
                    if (!string.IsNullOrWhiteSpace(_messageList[unitIndex].Translations[langIndex]))
                        unit = _messageList[unitIndex].Translations[langIndex];
                }
            }
            return unit;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, $"Message content index {unitIndex} and language {language} could not have been retrieved");
            return Global.EmptyString();
        }
    }

    /// <summary>
    /// Finds the first row whose main text equals unitOrigin; text not in the table is returned
    /// unchanged, so unknown units still pass through.
    /// </summary>
    public string GetUnitTranslation(string unitOrigin, string language = "en-US")
    {
        try
        {
            var langIndex = _languages.FindIndex(l => l == language);
            var index = _messageList.FindIndex(m => m.MainUnit == unitOrigin);
            if (index == -1) return unitOrigin;

            var unit = _messageList[index].MainUnit;
            if (langIndex != -1)
            {
                if (langIndex < _messageList[index].Translations.Length)
                {
                    if (!string.IsNullOrWhiteSpace(_messageList[index].Translations[langIndex]))
                        unit = _messageList[index].Translations[langIndex];
                }
            }
            return unit;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, $"Message content {unitOrigin} and language {language} could not have been retrieved");
            return Global.EmptyString();
        }
    }

    /// <summary>
    /// Returns the main text with no translation, the same result as GetMainUnit.
    /// </summary>
    public string GetUnit(int unitIndex)
    {
        try
        {
            var mainUnit = _messageList[unitIndex].MainUnit;
            return mainUnit;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, $"Main message content index {unitIndex} could not have been retrieved");
            return Global.EmptyString();
        }
    }

    public string GetMainUnit(int unitIndex)
    {
        try
        {
            var mainUnit = _messageList[unitIndex].MainUnit;
            return mainUnit;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, $"Main message content index {unitIndex} could not have been retrieved");
            return Global.EmptyString();
        }
    }

    private class MessageModel(int unitIndex, string mainUnit, string[] translations)
    {
        public int UnitIndex { get; private set; } = unitIndex;
        public string MainUnit { get; private set; } = mainUnit;
        public string[] Translations { get; private set; } = translations;
    }
}
