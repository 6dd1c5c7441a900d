/*
 * Wraps a remote-control panel. Key presses and the close button are passed on to listeners as
 * events, and four text lines can be written from outside to serve as its display. The control
 * keeps no state beyond the text of those four lines.
 */
using PumpControl;
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCBJRemote.xaml
    /// </summary>
    public partial class UCBJRemote : UserControl
    {
        public UCBJRemote()
        {
            InitializeComponent();
        }

        private void UserControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The WPF key is turned into its Win32 virtual-key code, which fits in a byte, so
            // listeners get the same code a Windows keyboard message would carry. Nothing is
            // raised when no one has subscribed.
            KeyPressed?.Invoke(this, (byte)System.Windows.Input.KeyInterop.VirtualKeyFromKey(e.Key));
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            CloseButtonClick?.Invoke(this);
        }

        /// <summary>
        /// Listeners receive the sending control and the one-byte virtual-key code.
        /// </summary>
        public delegate void KeyPressedEvent(object sender, byte key);
        public event KeyPressedEvent KeyPressed;

        public delegate void CloseButtonClickEvent(object sender);
        public event CloseButtonClickEvent CloseButtonClick;


        /// <summary>
        /// Each DisplayLine property reads and writes its text block directly, so the text on
        /// screen is the only copy.
        /// </summary>
        public string DisplayLine1
        {
            get
            {
                return tbDisplayLine1.Text;
            }
            set
            {
                tbDisplayLine1.Text = value;
            }
        }

        public string DisplayLine2
        {
            get
            {
                return tbDisplayLine2.Text;
            }
            set
            {
                tbDisplayLine2.Text = value;
            }
        }

        public string DisplayLine3
        {
            get
            {
                return tbDisplayLine3.Text;
            }
            set
            {
                tbDisplayLine3.Text = value;
            }
        }

        public string DisplayLine4
        {
            get
            {
                return tbDisplayLine4.Text;
            }
            set
            {
                tbDisplayLine4.Text = value;
            }
        }

        
    }
}
