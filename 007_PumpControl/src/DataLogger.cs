/*
 * Samples twenty readings from the MultiPumpControl once per second and appends them as one
 * delimited text row to a file in a DataLogger subfolder of its data folder. The constructor first
 * deletes files past the configured age, then creates the folder. Start builds a timestamp file
 * name, writes header and unit rows when that file is new, and starts a timer whose handler
 * formats a row, stages it in a ring buffer and writes it through the shared StreamWriter. The
 * Data model carries the name parts, row count, file part, error text and recording flag that the
 * other methods read and update. Restart either stops and starts under a new suffix or renames the
 * existing files and reopens the writer while the timer keeps running.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace PumpControl
{
    public class DataLogger
    {
        public const string DATALOGGER_FOLDER = "DataLogger";
        /// <summary>
        /// Rows per file part: DataRows is never reset, so OnTimedEvent subtracts FilePart times
        /// this limit to get the rows in the current part.
        /// </summary>
        public const long MAX_RECORDS_PER_FILE = 1000000;
        /// <summary>
        /// Capacity of the staging ring buffer; when the buffer reports IsOverloaded, OnTimedEvent
        /// also moves to a new file part.
        /// </summary>
        public const long MAX_RECORDS_IN_BUFFER = 100000;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Models.DataLoggerSettings _settings = new Models.DataLoggerSettings();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Models.DataLoggerData _data = new Models.DataLoggerData();
        public Models.DataLoggerSettings Settings { get => _settings; set => _settings = value; }
        public Models.DataLoggerData Data { get => _data; set => _data = value; }

        private static readonly NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Supplies the data folder, the settings, the live readings and their units, and the
        /// ShowMessage channel used for every error report.
        /// </summary>
        private readonly MultiPumpControl _multiPumpControl = null;
        private System.Timers.Timer _timer;
        /// <summary>
        /// Kept open between ticks and also used as the lock object that keeps timer writes and
        /// Restart's reopen apart.
        /// </summary>
        private StreamWriter _streamWriter;
        /// <summary>
        /// Holds rows until they reach the file; a row whose write throws stays here and is written
        /// on the next successful tick.
        /// </summary>
        private RingBuffer _ringBuffer = new RingBuffer(MAX_RECORDS_IN_BUFFER, true);
        /// <summary>
        /// Makes repeated Start calls no-ops; only Stop clears it.
        /// </summary>
        private bool _doLogging = false;

        //*************************************************************************************        
        public DataLogger(MultiPumpControl multiPumpControl)
        {
            _multiPumpControl = multiPumpControl;
            Data.Folder = Path.Combine(multiPumpControl.MPCDataFolder, DATALOGGER_FOLDER);
            // Settings must be assigned before DeleteOldFiles, which reads DeleteFilesPeriod.
            Settings = multiPumpControl.Settings.DataLoggerSettings;
            // DeleteOldFiles checks that the folder exists itself, so it can run before
            // CreateFolder.
            DeleteOldFiles();
            CreateFolder();
        }

        //*************************************************************************************
        public void Start() 
        {
            // Without this guard a second Start would add another timer writing the same rows.
            if (!_doLogging)
            {
                _doLogging = true;
                _log.Info("Logging started");

                // Clear error message
                Data.ErrorMessage = string.Empty;

                // Set Filename
                Data.FilenameBase = GetFilenameBase();

                // Create new file or use existing if restart
                if (!File.Exists(Data.Filepath))
                {
                    // Header and unit rows are written only when no file with this name exists; an
                    // existing file gets no second header.
                    if (!CreateNewFile())
                    {
                        // Error occured
                        return;
                    }
                }
                else CreateStreamWriter();

                // Start timer
                _timer = new System.Timers.Timer
                {
                    Interval = 1000,                            // 1000 ms = 1 s
                    Enabled = true
                };
                // Elapsed is raised on a thread-pool thread one interval after enabling, so ticks
                // can run alongside Restart on the caller's thread.
                _timer.Elapsed += OnTimedEvent;
            }
        }

        //*************************************************************************************
        public void Stop() 
        {
            // Stop logging
            _doLogging = false;

            // Set recording to false
            Data.Recording = false;

            // Clear data stream
            Data.DataStream = string.Empty;

            // Stop timer
            if (_timer != null)
            {
                // Disabling first stops further Elapsed events from being queued before the timer
                // is disposed.
                _timer.Enabled = false;
                _timer?.Dispose();
            }
            // The field still refers to the closed writer afterwards, so a later
            // CreateStreamWriter takes its else branch.
            _streamWriter?.Close();
        }

        //*************************************************************************************
        public void Restart(string newFilenameSuffix, bool startNewFile = true)
        {
            if (startNewFile)
            {
                // Start then makes a new FilenameBase from the current time, so the next file gets
                // a new timestamp as well as the new suffix.
                Stop();

                // Set new filename suffix
                Data.FilenameSuffix = newFilenameSuffix;

                Start();
            }
            else
            {
                // In this branch the timer keeps ticking: staged rows are dropped, the files are
                // renamed and the writer is reopened at the renamed path.
                _ringBuffer.Clear();
                _streamWriter?.Close();
                // WriteLogToFile locks on this same writer object, so ticks wait until the rename
                // and reopen are finished.
                lock (_streamWriter)
                {
                    UpdateFilenamesOnly(newFilenameSuffix);
                    // Reopens with OpenOrCreate and seeks to the end, so rows continue after those
                    // already in the renamed file.
                    CreateStreamWriter();
                }
            }
        }

        //*************************************************************************************
        private void UpdateFilenamesOnly(string newFilenameSuffix)
        {
            // The old name prefix is read before the suffix changes, because afterwards Data
            // yields only the new one.
            try
            {
                // Get old FilenameWithoutExtension
                string oldFilenameWithoutExtension = Data.FilenameWithoutExtension;

                // Set new filename suffix
                Data.FilenameSuffix = newFilenameSuffix;

                // Get all files in Data.Folder, and filter by old FilenameWithoutExtension
                foreach (var filepath in Directory.GetFiles(Data.Folder))
                {
                    // Every file in the folder that begins with the old prefix is renamed, which
                    // covers all file parts of the current recording.
                    var filename = Path.GetFileName(filepath);

                    // If filename starts with FilenameWithoutExtension, rename file by replacing FilenameWithoutExtension with new Data.FilenameWithoutExtension
                    if (filename.StartsWith(oldFilenameWithoutExtension))
                    {
                        // Replace substitutes every occurrence of the old prefix in the name; for
                        // example, with old prefix X and new prefix Y, "X_2.txt" becomes
                        // "Y_2.txt".
                        var replaceFilename = filename.Replace(oldFilenameWithoutExtension, Data.FilenameWithoutExtension);
                        var replaceFilepath = Path.Combine(Data.Folder, replaceFilename);
                        // MoveFile catches its own errors, so one failed rename does not stop the
                        // loop.
                        MoveFile(filepath, replaceFilepath);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only for errors outside MoveFile, such as listing the folder.
                _log.Error(ex, "UpdateFilenamesOnly");
                Data.ErrorMessage = "Error renaming DataLogger files.\r\nPlease contact support." + Environment.NewLine + ex.Message;
                _multiPumpControl.ShowMessage("LoggerErrorUpdateFilenamesOnly", Models.DiagMessageModel.MessageSources.DataLogger, Models.DiagMessageModel.MessageType.Error, showDiagMessage: true);
            }
        }

        //*************************************************************************************
        private void MoveFile(string oldFilepath, string newFilepath)
        {
            try
            {
                // Overwrite is true, so a file already carrying the new name is replaced.
                File.Move(oldFilepath, newFilepath, true);
                _log.Info($"File moved from {oldFilepath} to {newFilepath}");
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"Error moving file from {oldFilepath} to {newFilepath}");
                Data.ErrorMessage = "Error moving DataLogger file." + Environment.NewLine + ex.Message;
                _multiPumpControl.ShowMessage("LoggerFileMoveF", Models.DiagMessageModel.MessageSources.DataLogger, Models.DiagMessageModel.MessageType.Error, showDiagMessage: true);
            }
        }

        //*************************************************************************************
        private bool CreateFolder()
        {
            try
            {
                // CreateDirectory also creates missing parent folders.
                if (!Directory.Exists(Data.Folder)) Directory.CreateDirectory(Data.Folder);

                return true;
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"Cannot create folder {Data.Filepath}. File will not be logged.");
                return false;
            }
        }

        //*************************************************************************************
        private string GetFilenameBase()
        {
            // Invariant culture keeps the digits and separators independent of the machine locale;
            // the name has one-second resolution, so two Starts within the same second give the
            // same base name.
            return DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
        }

        //*************************************************************************************
        private bool CreateNewFile()
        {
            try
            {
                // Opens the current Data.Filepath for appending, creating the file when it is
                // absent.
                CreateStreamWriter();

                // The header row comes first, then the unit row, matching the column order of
                // every data row.
                _streamWriter.Write(GetHeaderWithCrLf());
                _streamWriter.Write(GetHeaderUnit());

                // The same key as the failure report below is passed with showDiagMessage false
                // after a successful create.
                _multiPumpControl.ShowMessage("LoggerFileCanNotCreate", Models.DiagMessageModel.MessageSources.DataLogger, Models.DiagMessageModel.MessageType.Error, showDiagMessage: false);
                _log.Info($"DataLogger file created: {Data.Filepath}");

                return true;
            }
            catch (Exception ex)
            {
                // If the file exists despite the exception, creation counts as successful and no
                // error is reported.
                if (File.Exists(Data.Filepath)) 
                {
                    return true;        // If an IOException is thrown, the file already exists because this is a preventive measure
                }

                _log.Error(ex, $"Cannot create file for {Data.Filepath}. File will not be logged.");
                Data.ErrorMessage = $"Data logging failed. Cannot create file \"{Data.Filepath}\"{Environment.NewLine}{ex.Message}";
                // Recording stays false until a later WriteLogToFile succeeds.
                Data.Recording = false;
                _multiPumpControl.ShowMessage("LoggerFileCanNotCreate", Models.DiagMessageModel.MessageSources.DataLogger, Models.DiagMessageModel.MessageType.Error, showDiagMessage: true);

                return false;
            }
        }

        //*************************************************************************************
        private void WriteLogToFile(string dataLogString) 
        {
            try
            {              
                // DataRows counts every row pushed here, including rows whose write later fails.
                _ringBuffer.Write(dataLogString);
                Data.DataRows++;

                lock (_streamWriter)
                {
                    // If Write throws here, DeleteLine is skipped and the row stays in the buffer
                    // for the next tick.
                    _streamWriter.Write(_ringBuffer.ShowLine());       
                    _ringBuffer.DeleteLine();

                    // Anything still in the buffer after the first line, such as rows left by
                    // earlier failed writes, is flushed in one write.
                    if (_ringBuffer.Count > 0)
                    {
                        _streamWriter.Write(_ringBuffer.ShowAllLines());
                        _ringBuffer.Clear();
                    }
                }
           
                // A successful write clears the error text, sets Recording and withdraws the
                // LoggerError message.
                Data.ErrorMessage = string.Empty;
                Data.Recording = true;
                _multiPumpControl.ShowMessage("LoggerError", Models.DiagMessageModel.MessageSources.DataLogger, Models.DiagMessageModel.MessageType.Error, showDiagMessage: false);
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"Data logging failed. Cannot write file {Data.Filepath}.");
                Data.ErrorMessage = $"Data logging failed. Cannot write file {Data.Filepath}.{Environment.NewLine}{ex.Message}";
                // The unwritten row is still in the ring buffer, so it is retried on the next
                // tick.
                Data.Recording = false;
                _multiPumpControl.ShowMessage("LoggerError", Models.DiagMessageModel.MessageSources.DataLogger, Models.DiagMessageModel.MessageType.Error, showDiagMessage: true);
            }
        }

        //*************************************************************************************
        private void CreateStreamWriter() 
        {
            // Closes any previous writer before the path is opened again.
            _streamWriter?.Close();

            // The field is null only before the first writer is created; after Stop or Restart it
            // holds a closed writer.
            if (_streamWriter == null)
            {
                // OpenOrCreate with a seek to the end appends to an existing file instead of
                // truncating it; FileShare.Read lets other programs read the file while it is
                // being logged.
                _streamWriter = new StreamWriter(new FileStream(Data.Filepath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read), Encoding.UTF8);
                _streamWriter.BaseStream.Seek(0, SeekOrigin.End);
                // AutoFlush pushes every Write through to the file stream at once, so staged rows
                // do not sit in the writer's buffer.
                _streamWriter.AutoFlush = true;
            }
            else
            {
                // The lock is taken on the previous writer object, the one timer writes may
                // already be waiting on, before the field is switched to the new writer.
                lock (_streamWriter)
                {
                    _streamWriter = new StreamWriter(new FileStream(Data.Filepath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read), Encoding.UTF8);
                    _streamWriter.BaseStream.Seek(0, SeekOrigin.End);
                    _streamWriter.AutoFlush = true;
                }
            }
        }

        //*************************************************************************************
        private void DeleteOldFiles()
        {
            // Cutoff is now minus DeleteFilesPeriod months; for example, 3 deletes files created
            // more than three months ago, and 0 deletes every file created before now.
            DateTime previousDate = DateTime.Now.AddMonths(-1 * Settings.DeleteFilesPeriod);

            if (Directory.Exists(Data.Folder))
            {
                foreach (var filepath in Directory.GetFiles(Data.Folder))
                {
                    // Age is taken from the file system creation time, not from the timestamp in
                    // the file name.
                    DateTime creationTime = File.GetCreationTime(filepath);
                    
                    // Delete if creation time is previous date
                    if (creationTime < previousDate) DeleteFile(filepath);
                }
            }
        }

        //*************************************************************************************
        private void DeleteFile(string filepath)
        {
            try
            {
                File.Delete(filepath);
                _log.Info($"File {filepath} deleted.");
            }
            catch(Exception ex)
            {
                // A failed delete is logged and reported, and DeleteOldFiles carries on with the
                // next file.
                _log.Error(ex, $"Cannot delete file {filepath}.");
                _multiPumpControl.ShowMessage("LoggerDeleteFileF", Models.DiagMessageModel.MessageSources.DataLogger, Models.DiagMessageModel.MessageType.Error, showDiagMessage: true);
            }
        }

        //*************************************************************************************
        private string GetHeaderWithCrLf()
        {
            StringBuilder stringBuilder = new StringBuilder();

            // Get seperators and header string
            if (!Settings.DateTimeFormat.Contains("<DS>"))
            {
               // Without the <DS> placeholder the timestamp fills one column; with it, the
               // placeholder becomes the data separator in every row, splitting the timestamp into
               // separate Date and Time columns.
               stringBuilder.Append("TimeStamp" + Settings.DataSeparator);
            }
            else
            {
               stringBuilder.Append("Date" + Settings.DataSeparator);
               stringBuilder.Append("Time" + Settings.DataSeparator);
            }
            // Column order here must match GetHeaderUnit and GetArrayFromLastData: four combined
            // values, then four per group, with groups A1 to A4 fed from the A to D readings.
            stringBuilder.Append("Active pumps max Pressure" + Settings.DataSeparator);
            stringBuilder.Append("Active pumps avg Pressure" + Settings.DataSeparator);
            stringBuilder.Append("Active pumps combined pump rate" + Settings.DataSeparator);
            stringBuilder.Append("Active pumps combinde pump total" + Settings.DataSeparator);
            stringBuilder.Append("A1 #1 Max Pressure" + Settings.DataSeparator);
            stringBuilder.Append("A1 #1 Avg Pressure" + Settings.DataSeparator);
            stringBuilder.Append("A1 #1 Combined pump rate" + Settings.DataSeparator);
            stringBuilder.Append("A1 #1 Combined pump total" + Settings.DataSeparator);
            stringBuilder.Append("A2 #3 Max Pressure" + Settings.DataSeparator);
            stringBuilder.Append("A2 #3 Avg Pressure" + Settings.DataSeparator);
            stringBuilder.Append("A2 #3 Combined pump rate" + Settings.DataSeparator);
            stringBuilder.Append("A2 #3 Combined pump total" + Settings.DataSeparator);
            stringBuilder.Append("A3 #5 Max Pressure" + Settings.DataSeparator);
            stringBuilder.Append("A3 #5 Avg Pressure" + Settings.DataSeparator);
            stringBuilder.Append("A3 #5 Combined pump rate" + Settings.DataSeparator);
            stringBuilder.Append("A3 #5 Combined pump total" + Settings.DataSeparator);
            stringBuilder.Append("A4 #7 Max Pressure" + Settings.DataSeparator);
            stringBuilder.Append("A4 #7 Avg Pressure" + Settings.DataSeparator);
            stringBuilder.Append("A4 #7 Combined pump rate" + Settings.DataSeparator);
            // The last column has no trailing separator, so each row has exactly one fewer
            // separator than fields.
            stringBuilder.Append("A4 #7 Combined pump total");
            stringBuilder.Append(Environment.NewLine);
            return stringBuilder.ToString();
        }

        //*************************************************************************************
        private string GetHeaderUnit()
        {
            StringBuilder stringBuilder = new StringBuilder();

            // Get seperators and unit string
            stringBuilder.Append(Settings.DateTimeFormat.Replace("<DS>", Settings.DataSeparator) + Settings.DataSeparator);
            // The first unit cell is the date format itself with <DS> replaced; for example,
            // "yyyy-MM-dd<DS>HH:mm:ss" with ";" gives "yyyy-MM-dd;HH:mm:ss", filling both the Date
            // and the Time column.
            stringBuilder.Append(_multiPumpControl.MultiPumpData.PressureMax.Unit + Settings.DataSeparator);
            stringBuilder.Append(_multiPumpControl.MultiPumpData.PressureAverage.Unit + Settings.DataSeparator);
            stringBuilder.Append(_multiPumpControl.MultiPumpData.CombinedPumpRate.Unit + Settings.DataSeparator);
            stringBuilder.Append(_multiPumpControl.MultiPumpData.CombinedPumpTotal.Unit + Settings.DataSeparator);
            stringBuilder.Append(_multiPumpControl.MultiPumpData.PressureMaxA.Unit + Settings.DataSeparator);
            stringBuilder.Append(_multiPumpControl.MultiPumpData.PressureAverageA.Unit + Settings.DataSeparator);
            stringBuilder.Append(_multiPumpControl.MultiPumpData.CombinedPumpRateA.Unit + Settings.DataSeparator);
            stringBuilder.Append(_multiPumpControl.MultiPumpData.CombinedPumpTotalA.Unit + Settings.DataSeparator);
            stringBuilder.Append(_multiPumpControl.MultiPumpData.PressureMaxB.Unit + Settings.DataSeparator);
            stringBuilder.Append(_multiPumpControl.MultiPumpData.PressureAverageB.Unit + Settings.DataSeparator);
            stringBuilder.Append(_multiPumpControl.MultiPumpData.CombinedPumpRateB.Unit + Settings.DataSeparator);
            stringBuilder.Append(_multiPumpControl.MultiPumpData.CombinedPumpTotalB.Unit + Settings.DataSeparator);
            stringBuilder.Append(_multiPumpControl.MultiPumpData.PressureMaxC.Unit + Settings.DataSeparator);
            stringBuilder.Append(_multiPumpControl.MultiPumpData.PressureAverageC.Unit + Settings.DataSeparator);
            stringBuilder.Append(_multiPumpControl.MultiPumpData.CombinedPumpRateC.Unit + Settings.DataSeparator);
            stringBuilder.Append(_multiPumpControl.MultiPumpData.CombinedPumpTotalC.Unit + Settings.DataSeparator);
            stringBuilder.Append(_multiPumpControl.MultiPumpData.PressureMaxD.Unit + Settings.DataSeparator);
            stringBuilder.Append(_multiPumpControl.MultiPumpData.PressureAverageD.Unit + Settings.DataSeparator);
            stringBuilder.Append(_multiPumpControl.MultiPumpData.CombinedPumpRateD.Unit + Settings.DataSeparator);
            stringBuilder.Append(_multiPumpControl.MultiPumpData.CombinedPumpTotal.Unit);
            stringBuilder.Append(Environment.NewLine);
            return stringBuilder.ToString();
        }

        //*************************************************************************************
        private string GetLastLogStringWithCrLf(Tuple<DateTime, float[]> dataStream = null)
        {
            // If not data is provided, generate it
            if (dataStream == null) dataStream = GetCurrentLogData();    

            // Builds a row as timestamp, separator, the twenty formatted values and a line break,
            // using the same separator rule as the headers.
            StringBuilder stringBuilder = new StringBuilder();

            // Get seperators and data
            stringBuilder.Append(dataStream.Item1.ToString(Settings.DateTimeFormat.Replace("<DS>", Settings.DataSeparator), CultureInfo.InvariantCulture));
            // Separates the timestamp from the first value, matching the separator after the
            // timestamp header.
            stringBuilder.Append(Settings.DataSeparator);
            // Value formatting, including the decimal separator and rounding, comes from Settings,
            // so changing these alters rows but not headers.
            stringBuilder.Append(Helper.DataArrayToString(dataStream.Item2, Settings.DataSeparator, Settings.DecimalSeparator, Settings.Rounding));
            stringBuilder.Append(Environment.NewLine);
            return stringBuilder.ToString();
        }

        //*************************************************************************************
        private Tuple<DateTime, float[]> GetCurrentLogData()
        {
            // The timestamp is taken when the values are read, not when the row reaches the file.
            return new Tuple<DateTime, float[]> ( DateTime.Now, GetArrayFromLastData() );
        }

        //*************************************************************************************
        private float[] GetArrayFromLastData()
        {
            // Build array
            float[] dataArray = new float[20];

            // The twenty assignments fill the array exactly, so adding a reading also needs a
            // larger array and a new header and unit column.
            int i = 0;
            dataArray[i++] = _multiPumpControl.MultiPumpData.PressureMax.Value;
            dataArray[i++] = _multiPumpControl.MultiPumpData.PressureAverage.Value;
            dataArray[i++] = _multiPumpControl.MultiPumpData.CombinedPumpRate.Value;
            dataArray[i++] = _multiPumpControl.MultiPumpData.CombinedPumpTotal.Value;
            dataArray[i++] = _multiPumpControl.MultiPumpData.PressureMaxA.Value;
            dataArray[i++] = _multiPumpControl.MultiPumpData.PressureAverageA.Value;
            dataArray[i++] = _multiPumpControl.MultiPumpData.CombinedPumpRateA.Value;
            dataArray[i++] = _multiPumpControl.MultiPumpData.CombinedPumpTotalA.Value;
            dataArray[i++] = _multiPumpControl.MultiPumpData.PressureMaxB.Value;
            dataArray[i++] = _multiPumpControl.MultiPumpData.PressureAverageB.Value;
            dataArray[i++] = _multiPumpControl.MultiPumpData.CombinedPumpRateB.Value;
            dataArray[i++] = _multiPumpControl.MultiPumpData.CombinedPumpTotalB.Value;
            dataArray[i++] = _multiPumpControl.MultiPumpData.PressureMaxC.Value;
            dataArray[i++] = _multiPumpControl.MultiPumpData.PressureAverageC.Value;
            dataArray[i++] = _multiPumpControl.MultiPumpData.CombinedPumpRateC.Value;
            dataArray[i++] = _multiPumpControl.MultiPumpData.CombinedPumpTotalC.Value;
            dataArray[i++] = _multiPumpControl.MultiPumpData.PressureMaxD.Value;
            dataArray[i++] = _multiPumpControl.MultiPumpData.PressureAverageD.Value;
            dataArray[i++] = _multiPumpControl.MultiPumpData.CombinedPumpRateD.Value;
            dataArray[i++] = _multiPumpControl.MultiPumpData.CombinedPumpTotalD.Value;

            // Replace NaN and infinity values and return array
            Helper.ReplaceNanAndInfinityValues(ref dataArray);
            // The array passes through Helper.ReplaceNanAndInfinityValues before it is returned
            // for formatting.
            return dataArray;
        }

        //*************************************************************************************
        private void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            // Create new file if MAX_RECORDS_PER_FILE reached
            if (Data.DataRows - (Data.FilePart * MAX_RECORDS_PER_FILE) >= MAX_RECORDS_PER_FILE || _ringBuffer.IsOverloaded) Data.FilePart++;
            // Rollover example: DataRows 2000000 with FilePart 1 gives 2000000 - 1000000 =
            // 1000000, which reaches the limit, so FilePart becomes 2; a path that does not exist
            // yet for the new part then gets a fresh file with headers.
            if (!File.Exists(Data.Filepath))
            {
                // This also recreates the file with headers if it was removed while logging; the
                // result is ignored and the row is still written.
                CreateNewFile();
            }

            // Get log line
            Data.DataStream = GetLastLogStringWithCrLf();

            // The formatted row is also kept in Data.DataStream, which Stop clears.
            WriteLogToFile(Data.DataStream);
        }
    }
}
