// State of the file data logger: file name parts (Folder/Base[_Suffix][_Part].txt), rows written,
// the last row, recording flag and error text, notified to the DataLogger window.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PumpControl.Models
{
    public class DataLoggerData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string errorMessage = string.Empty;
        private bool recording;
        private string dataStream = string.Empty;

        /// <summary>
        /// These are plain auto-properties with no change notice, so setting them announces neither
        /// FilenameWithoutExtension nor Filepath.
        /// </summary>
        public string Folder { get; set; } = string.Empty;
        public string FilenameBase { get; set; } = string.Empty;
        public string FilenameSuffix { get; set; } = string.Empty;
        public long DataRows { get; set; }
        public long FilePart { get; set; }

        public string FilenameWithoutExtension => FilenameBase
            + (string.IsNullOrEmpty(FilenameSuffix) ? "" : "_" + FilenameSuffix);

        /// <summary>
        /// A part number is added only when FilePart is above 0. Example: Folder "logs",
        /// FilenameBase "run", FilenameSuffix "A" and FilePart 2 give logs/run_A_2.txt; with
        /// FilePart 0 the path is logs/run_A.txt, and with an empty suffix it is logs/run.txt.
        /// </summary>
        public string Filepath => Path.Combine(Folder, FilenameWithoutExtension + (FilePart > 0 ? "_" + FilePart : "") + ".txt");

        public string ErrorMessage
        {
            get => errorMessage;
            // Error derives from this text, so it is announced along with it.
            set { if (errorMessage != value) { errorMessage = value; OnPropertyChanged(); OnPropertyChanged(nameof(Error)); } }
        }

        public bool Error => !string.IsNullOrEmpty(ErrorMessage);

        public bool Recording
        {
            get => recording;
            set { if (recording != value) { recording = value; OnPropertyChanged(); } }
        }

        public string DataStream
        {
            get => dataStream;
            // Unlike the other notifying setters, this one has no equality check, so every write
            // raises PropertyChanged, even when the same row is written again.
            set { dataStream = value; OnPropertyChanged(); }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
