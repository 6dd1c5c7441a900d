/*
 * Base class for the live state of an add-on device: connection status, protocol number, error
 * text and its diagnostic messages. Changes raise PropertyChanged so bound views update. Most
 * setters raise the event only when the value actually changes, but DiagMessages and
 * DiagRawDataArray raise it on every assignment. Assigning DiagMessages also fires
 * diagnosticMessagesNewOrChanged. Adding to the list in place raises nothing, so callers must
 * assign a list for listeners to notice.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json.Serialization;

namespace PumpControl.Models
{
    public abstract class ExtensionDeviceDataBase : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Signature of diagnosticMessagesNewOrChanged; it carries no arguments, so handlers read
        /// DiagMessages themselves.
        /// </summary>
        public delegate void DiagnosticMessagesChanged();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<DiagMessageModel> diagMessages = new List<DiagMessageModel>();

        private Memory<ushort> diagRawDataArray;

        private bool diagMessagesNewMessage;

        private bool diagMessagesNewOrChanged;

        private bool connected;

        private string errorMessage;

        private ushort protocolNumber;

        private bool isActive;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool stringInHexFormat;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ushort[] diagMessagesArray;

        /// <summary>
        /// The setter is internal, so code outside the assembly can watch the connection state but
        /// not change it.
        /// </summary>
        public bool Connected
        {
            get
            {
                return connected;
            }
            internal set
            {
                if (connected != value)
                {
                    connected = value;
                    OnPropertyChanged("Connected");
                }
            }
        }

        public ushort ProtocolNumber
        {
            get
            {
                return protocolNumber;
            }
            set
            {
                if (protocolNumber != value)
                {
                    protocolNumber = value;
                    OnPropertyChanged("ProtocolNumber");
                }
            }
        }

        public bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                if (isActive != value)
                {
                    isActive = value;
                    OnPropertyChanged("IsActive");
                }
            }
        }

        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                if (errorMessage != value)
                {
                    errorMessage = value;
                    OnPropertyChanged("ErrorMessage");
                }
            }
        }

        /// <summary>
        /// Settable only from this class, and raises no PropertyChanged.
        /// </summary>
        public bool StringInHexFormat { get => stringInHexFormat; private set => stringInHexFormat = value; }

        public List<DiagMessageModel> DiagMessages
        {
            get
            {
                return diagMessages;
            }
            // Announces DiagMessagesNewOrChanged as a changed property name without changing that
            // flag, so bound views re-read its current value.
            set
            {
                diagMessages = value;
                OnPropertyChanged("DiagMessages");
                OnPropertyChanged("DiagMessagesCount");
                OnPropertyChanged("DiagMessagesNewOrChanged");
                diagnosticMessagesNewOrChanged?.Invoke();
            }
        }

        /// <summary>
        /// Derived from DiagMessages, so its only notification comes from the DiagMessages setter;
        /// adding to the list in place leaves bound views showing a stale count.
        /// </summary>
        public int DiagMessagesCount => DiagMessages.Count;

        public Memory<ushort> DiagRawDataArray
        {
            get
            {
                return diagRawDataArray;
            }
            // No equality check is made, so every assignment notifies, even of the same memory.
            set
            {
                diagRawDataArray = value;
                OnPropertyChanged("DiagRawDataArray");
            }
        }

        /// <summary>
        /// Raises no notification, unlike the properties around it.
        /// </summary>
        public ushort[] DiagMessagesArray { get => diagMessagesArray; set => diagMessagesArray = value; }

        public bool DiagMessagesNewMessage
        {
            get
            {
                return diagMessagesNewMessage;
            }
            set
            {
                if (diagMessagesNewMessage != value)
                {
                    diagMessagesNewMessage = value;
                    OnPropertyChanged("DiagMessagesNewMessage");
                }
            }
        }

        public bool DiagMessagesNewOrChanged
        {
            get
            {
                return diagMessagesNewOrChanged;
            }
            set
            {
                if (diagMessagesNewOrChanged != value)
                {
                    diagMessagesNewOrChanged = value;
                    OnPropertyChanged("DiagMessagesNewOrChanged");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public event DiagnosticMessagesChanged diagnosticMessagesNewOrChanged;

        /// <summary>
        /// With no subscribers the ?. skips the call. Derived classes call this with their own
        /// property names.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
