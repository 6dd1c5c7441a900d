/*
 * Loads a diagnostic message table from a path the caller supplies, then maps identifiers built
 * from a register and bit number to message text in a chosen language. The first column of each
 * row is the identifier and the rest are texts per language. The header row lists the language
 * names from column 1 on, so they line up with each row's translations. A lookup falls back to the
 * first text column, and then to the identifier itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using PrimeWrapper;

namespace PumpControl.Comm.SolnoNor;

public class SolnoNorDiagMess
{
    /// <summary>
    /// Rows are kept in file order and are readable by callers; duplicate IDs are stored, but
    /// lookups only use the first match.
    /// </summary>
    public List<InternDiagMessageModel> MessageList { get; private set; }

    private readonly string _messageListFilepath;
    private List<string> _languages;

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();


    public SolnoNorDiagMess(string messageListFilepath)
    {
        _messageListFilepath = messageListFilepath;
        LoadMessageListFile();
    }

    private void LoadMessageListFile()
    {
        MessageList = [];

        try
        {
            var lines = File.ReadAllLines(_messageListFilepath, System.Text.Encoding.Unicode);

            for (var row = 0; row < lines.Length; row++)
            {
                var values = lines[row].Split(Global.GetUsedSeparator().ToArray());

                if (row == 0)
                {
                    var translations = new string[values.Length - 1];
                    Array.Copy(values, 1, translations, 0, values.Length - 1);
                    _languages = [.. translations];
                    continue;
                }

                if (values.Length > 0)
                {
                    var translations = new string[values.Length - 1];
                    Array.Copy(values, 1, translations, 0, translations.Length);

                    MessageList.Add(new InternDiagMessageModel(values[0], translations));
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, Tools.GetCurrentMethod());
        }
    }

    /// <summary>
    /// For example, register 40 and bit 3 give "40:3", the form the ID column must use to match.
    /// </summary>
    public string GetIdentifier(ushort registerNumber, ushort bitNumber)
    {
        return $"{registerNumber}:{bitNumber}";
    }

    /// <summary>
    /// An unmatched identifier or a blank text returns the identifier, so the caller still gets
    /// readable text; only an exception gives the empty result.
    /// </summary>
    public string GetMessage(string identifier, string language = "en-US")
    {
        try
        {
            var idx = MessageList.FindIndex(m => m.ID == identifier);
            if (idx == -1) return identifier;

            var message = GetMessageWithReplacement(idx, language);
            if (string.IsNullOrWhiteSpace(message)) return identifier;

            return message;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, $"Message content identifier {identifier} and language {language} could not have been retrieved");
            return Global.EmptyString();
        }
    }

    private string GetMessageWithReplacement(int messageIdx, string language)
    {
        int langIndex = _languages.FindIndex(l => l == language);
        // The first text column is the default, used when the language is not in the header or the
        // row is too short; for example, header languages [en-US, de-DE] with a request for fr-FR
        // return the en-US column.
        string message = MessageList[messageIdx].Translations.FirstOrDefault();
        if (langIndex != -1)
        {
            if (langIndex < MessageList[messageIdx].Translations.Length)
            {
                message = MessageList[messageIdx].Translations[langIndex];
            }
        }
        return message;
    }

    public class InternDiagMessageModel(string id, string[] translations)
    {
        public string ID { get; private set; } = id;
        public string[] Translations { get; private set; } = translations;
    }
}
