/*
 * Loads diagnostic message translations once, at construction, from a semicolon-separated UTF-16
 * text file, and looks them up by an identifier built from a register and bit number. The first
 * line lists language codes after its first column. Every later line holds an identifier followed
 * by one text per language, in the header's column order. GetMessage finds the row and GetText
 * picks the column for the requested language. GetMessage returns the identifier itself when no
 * row or no usable text is found.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PumpControl
{
    public class DiagnosticMessages
    {
        private const string DIAG_MESSAGES_FILEPATH = "Files/DiagnosticMessages.txt";
        private List<string> languages;
        private List<DiagMessageModel> messageList;

        #region logger
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        #endregion

        #region Constructors
        public DiagnosticMessages()
        {
            ReadDiagnosticMessagesFromFile();
        }
        #endregion

        #region Private methods
        private void ReadDiagnosticMessagesFromFile()
        {
            // The list is created before the try, so a missing or unreadable file leaves an empty
            // list rather than null, and lookups then return the identifier unchanged.
            messageList = new List<DiagMessageModel>();

            try
            {
                var msgLines = File.ReadAllLines(DIAG_MESSAGES_FILEPATH, Encoding.Unicode);
                for (int i = 0; i < msgLines.Length; i++)
                {
                    // Example: the header "ID;en-US;de-DE" gives the languages [en-US, de-DE], and
                    // the row "3#5;Overpressure;Ueberdruck" gives ID "3#5" with two translations.
                    var lineSplitted = msgLines[i].Split(";".ToArray());

                    if (i == 0) //languages
                    {
                        string[] langs = new string[lineSplitted.Length - 1];
                        Array.Copy(lineSplitted, 1, langs, 0, lineSplitted.Length - 1);
                        languages = langs.ToList();
                    }
                    else //list of messages
                    {
                        string[] translations = new string[lineSplitted.Length - 1];
                        Array.Copy(lineSplitted, 1, translations, 0, translations.Length);
                        messageList.Add(new DiagMessageModel(lineSplitted[0], translations));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"Read diagnostic messages from file error. ");
            }
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Example: register 3 and bit 5 give "3#5", which is the form the first column of the file
        /// must use to be found.
        /// </summary>
        public string GetIdentifier(ushort registerNumber, ushort bitNumber)
        {
            return $"{registerNumber}#{bitNumber}";
        }

        public string GetMessage(string identifier, string language = "en-US")
        {
            try
            {
                var msgIndex = messageList.FindIndex(x => x.ID == identifier);
                if (msgIndex != -1)
                {
                    var msg = GetText(msgIndex, language);
                    return string.IsNullOrWhiteSpace(msg) ? identifier : msg;
                }
                else
                    return identifier;
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"GetMessage error. Unit index {identifier}, language: {language}. ");
                return "";
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Falls back to the row's first translation if the language is unknown or the row has
        /// fewer columns than the header, and to an empty string if the row has no translations.
        /// </summary>
        private string GetText(int messageIndex, string language)
        {
            var indexOfLang = languages.FindIndex(x => x == language);
            string resvStr = messageList[messageIndex].Translations.Length > 0 ? messageList[messageIndex].Translations[0] : "";

            if (indexOfLang != -1)
            {
                if (indexOfLang < messageList[messageIndex].Translations.Length)//if we have language
                {
                    resvStr = messageList[messageIndex].Translations[indexOfLang];
                }
            }
            return resvStr;
        }

        #endregion

        #region DiagMessageModel
        private class DiagMessageModel
        {
            public string ID { get; private set; }
            public string[] Translations { get; private set; }

            public DiagMessageModel(string id, string[] translations)
            {
                this.ID = id;
                this.Translations = translations;
            }
        }
        #endregion
    }
}
