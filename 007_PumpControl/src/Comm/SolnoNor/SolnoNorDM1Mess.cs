/*
 * Loads two separate tables at construction, one keyed by SPN and one by FMI, then combines them
 * into one message for an SPN/FMI pair. Each table has its own header of language names from
 * column 1 on, so the same language may sit at different positions in the two tables. The SPN text
 * is required: without an SPN match the result is empty, and the FMI text is appended after a tab
 * only when both match. An unknown language yields empty text rather than a default column.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;

namespace PumpControl.Comm.SolnoNor;

public class SolnoNorDM1Mess
{
    private class MessageModel(string key, string[] translations)
    {
        public string Key { get; private set; } = key;
        public string[] Translations { get; private set; } = translations;
    }

    private const string FILE_SPN = "Files/SPN.txt";
    private const string FILE_FMI = "Files/FMI.txt";

    /// <summary>
    /// Kept per table because the SPN and FMI headers are read independently.
    /// </summary>
    private List<string> _languagesSPN;
    private List<string> _languagesFMI;
    private List<MessageModel> _messageListSPN;
    private List<MessageModel> _messageListFMI;

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();


    /// <summary>
    /// The two loads are independent, so a failure in one is logged and leaves the other table
    /// usable.
    /// </summary>
    public SolnoNorDM1Mess()
    {
        LoadMessageListFile();
        LoadMessageListFileFMI();
    }

    /// <summary>
    /// Rows keep file order; duplicate keys are stored, but lookups use the first match.
    /// </summary>
    private void LoadMessageListFile()
    {
        _messageListSPN = [];

        try
        {
            var lines = File.ReadAllLines(Global.GetFilePath(FILE_SPN), System.Text.Encoding.Unicode);

            for (var row = 0; row < lines.Length; row++)
            {
                var values = lines[row].Split(Global.GetUsedSeparator().ToArray());

                if (row == 0)
                {
                    var translations = new string[values.Length - 1];
                    Array.Copy(values, 1, translations, 0, values.Length - 1);
                    _languagesSPN = [.. translations];
                    continue;
                }

                if (values.Length > 0)
                {
                    var translations = new string[values.Length - 1];
                    Array.Copy(values, 1, translations, 0, translations.Length);

                    _messageListSPN.Add(new MessageModel(values[0], translations));
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, PrimeWrapper.Tools.GetCurrentMethod());
        }
    }

    private void LoadMessageListFileFMI()
    {
        _messageListFMI = [];

        try
        {
            var lines = File.ReadAllLines(Global.GetFilePath(FILE_FMI), System.Text.Encoding.Unicode);

            for (var row = 0; row < lines.Length; row++)
            {
                var values = lines[row].Split(Global.GetUsedSeparator().ToArray());

                if (row == 0)
                {
                    var translations = new string[values.Length - 1];
                    Array.Copy(values, 1, translations, 0, values.Length - 1);
                    _languagesFMI = [.. translations];
                    continue;
                }

                if (values.Length > 0)
                {
                    var translations = new string[values.Length - 1];
                    Array.Copy(values, 1, translations, 0, translations.Length);

                    _messageListFMI.Add(new MessageModel(values[0], translations));
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, PrimeWrapper.Tools.GetCurrentMethod());
        }
    }

    /// <summary>
    /// Keys are compared as exact strings, so "0100" does not match a row keyed "100". When both
    /// keys are found the result is the SPN text, a tab, then the FMI text; an SPN match alone
    /// gives only the SPN text, and an FMI match alone gives an empty string.
    /// </summary>
    public string GetMessage(string spn, string fmi, string language = "en-US")
    {
        try
        {
            var spnIdx = _messageListSPN.FindIndex(m => m.Key == spn);
            var fmiIdx = _messageListFMI.FindIndex(m => m.Key == fmi);

            var message = Global.EmptyString();
            if (spnIdx != -1)
            {
                message = GetSPNMessageWithReplacement(spnIdx, language);
                if (fmiIdx != -1)
                {
                    // If the SPN text is empty for this language, the result starts with the tab
                    // followed by the FMI text.
                    message += "\t" + GetFMIMessageWithReplacement(fmiIdx, language);
                }
            }

            return message;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, $"Message content SPN #{spn} || FMI #{fmi} and language {language} could not have been retrieved");
            return Global.EmptyString();
        }
    }

    /// <summary>
    /// There is no default column: a language missing from the SPN header, or a row shorter than
    /// that column, returns the empty result.
    /// </summary>
    private string GetSPNMessageWithReplacement(int messageIdx, string language)
    {
        int langIndex = _languagesSPN.FindIndex(l => l == language);
        string message = Global.EmptyString();
        if (langIndex != -1)
        {
            if (langIndex < _messageListSPN[messageIdx].Translations.Length)
            {
                message = _messageListSPN[messageIdx].Translations[langIndex];
            }
        }
        return message;
    }

    /// <summary>
    /// Uses the FMI header's own language positions, which need not match those of the SPN header.
    /// </summary>
    private string GetFMIMessageWithReplacement(int messageIdx, string language)
    {
        int langIndex = _languagesFMI.FindIndex(l => l == language);
        string message = Global.EmptyString();
        if (langIndex != -1)
        {
            if (langIndex < _messageListFMI[messageIdx].Translations.Length)
            {
                message = _messageListFMI[messageIdx].Translations[langIndex];
            }
        }
        return message;
    }
}
