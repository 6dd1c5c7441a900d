/*
 * Lets the user save the current multi-pump settings under a name, starting from the name of the
 * current settings file. The name "default" saves directly. Any other name points the controller's
 * alternative settings path at that name plus .json in the default settings folder. It then
 * creates a desktop shortcut that starts MultiPumpControl.exe with a SETTINGS: argument for that
 * file, and saves only if the shortcut was created.
 */
using PumpControl;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for SaveAsWindow.xaml
    /// </summary>
    public partial class SaveAsWindow : Window
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private PumpControl.MultiPumpControl mpc = null;

        public SaveAsWindow(PumpControl.MultiPumpControl mpc)
        {
            this.mpc = mpc;
            InitializeComponent();
            TbName.Text = Path.GetFileNameWithoutExtension(mpc.GetSettingsFilepath());
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(TbName.Text))
                return;

            string dest = TbName.Text;
            // The right side evaluates to "default". The comparison is case-sensitive, so
            // "Default" takes the shortcut branch.
            if (dest == Path.GetFileNameWithoutExtension("default.json"))
            {
                Helper.SaveSettings(mpc);
                Close();
            }
            else
            {
                // The name "line2", for example, gives line2.json in the default settings folder.
                // The path stays set even if creating the shortcut then fails and nothing is
                // saved.
                mpc.AlternativeSettingsFilepath = Path.Combine(mpc.GetDefaultSettingsFolder(), $"{dest}.json");
                // The whole argument is quoted so a path with spaces reaches the program as one
                // argument.
                var arguments = $"\"SETTINGS:{mpc.AlternativeSettingsFilepath}\"";

                if (CreateShortcutOnDesktop2(dest, arguments))
                {
                    Helper.SaveSettings(mpc);
                    Close();
                }
            }
        }

        /// <summary>
        /// Replaces any existing shortcut of the same name on the desktop, using the Windows Script
        /// Host shell COM object through late binding. On any exception, including invalid
        /// file-name characters, it logs the error, shows its message and returns false.
        /// </summary>
        private bool CreateShortcutOnDesktop2(string name, string arguments)
        {
            try
            {
                string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                string shortcutFilename = $"{name}.lnk";
                string shortcutPath = Path.Combine(desktopPath, shortcutFilename);

                // Delete existing shortcut
                if (File.Exists(shortcutPath))
                    File.Delete(shortcutPath);

                // Create shortcut
                Type t = Type.GetTypeFromCLSID(Guid.Parse("72C24DD5-D70A-438B-8A42-98424B88AFB8")); //Windows Script Host Shell Object
                dynamic shell = Activator.CreateInstance(t);
                dynamic shortcut = null;
                try
                {
                    shortcut = shell.CreateShortcut(shortcutPath);
                    var currentFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    // Icon and target are resolved relative to the folder of the running assembly.
                    shortcut.IconLocation = Path.Combine(currentFolder, "Images", "prime_icon.ico");
                    shortcut.Arguments = arguments;
                    shortcut.TargetPath = Path.Combine(currentFolder, "MultiPumpControl.exe");
                    shortcut.WorkingDirectory = currentFolder;

                    shortcut.Save();
                }
                finally
                {
                    // The finally block releases the COM objects even when a property set or Save
                    // throws. The shortcut is still null if CreateShortcut itself failed.
                    if (shortcut != null)
                        Marshal.FinalReleaseComObject((object)shortcut);
                    Marshal.FinalReleaseComObject((object)shell);
                }
                return true;
            }
            catch (Exception e)
            {
                logger.Error(e, "Create shortcut error");
                MessageBox.Show(e.Message, Helper.TryFindTranslation("Error"));
                return false;
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
