/*
 * Modal password prompt: ShowWindow opens it as a dialog and returns what was typed once it
 * closes.
 */
using PumpControl_UI.UserControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for EnterPassword.xaml
    /// </summary>
    public partial class EnterPassword : Window
    {
        public EnterPassword()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Save, Enter and the title-bar close all just close the window, so the typed text is
        /// returned in every case, empty if nothing was entered.
        /// </summary>
        public string ShowWindow()
        {
            this.ShowDialog();
            return this.PBPassword.Password;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void PBPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Close();
            }
        }

        /// <summary>
        /// Focus is set both logically and for the keyboard, so typing goes straight into the
        /// password box.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PBPassword.Focus();
            Keyboard.Focus(PBPassword);
        }
    }
}
