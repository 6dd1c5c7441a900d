/*
 * Hosts the main window of the multi-pump application and manages its lifetime and the windows it
 * owns. The constructor refuses a second running instance, reads an optional settings path from
 * the command line and builds the MultiPumpControl that serves as the shared DataContext. On load
 * it starts the control, rebuilds the secondary, single-pump and diagnostic windows from settings,
 * restores window geometry and begins polling location every ten seconds. Closing from any
 * MainWindow2 or from here asks for confirmation once. forceClose and restartApp then suppress
 * further prompts, the default settings file is saved and the control is stopped.
 */
using PumpControl;
using PumpControl_UI.UserControls;
using System;
using System.Collections.Generic;
using System.Reflection.Metadata.Ecma335;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Empty unless a SETTINGS: argument is given, and passed to MultiPumpControl as it stands.
        /// </summary>
        string settingsFilepath = "";
        /// <summary>
        /// True while ReloadView closes old MainWindow2 instances, so that their Closing handler
        /// neither prompts nor shuts down the application.
        /// </summary>
        bool reloadingView = false;
        bool restartApp = false;
        string mpcVersion = "";
        /// <summary>
        /// Set once the user has confirmed closing, so closing the owned windows and the main
        /// window afterwards needs no further prompts.
        /// </summary>
        bool forceClose = false;

        public MainWindow()
        {
            int mpcProcessCount = 0;
            string assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;

            // The current process is among the matches, so a second match means another instance
            // with the same assembly name is already running.
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();
            foreach (System.Diagnostics.Process proc in processes)
            {
                if (proc.ProcessName == assemblyName)
                {
                    mpcProcessCount++;
                    if (mpcProcessCount >= 2)
                    {
                        System.Windows.MessageBox.Show(Helper.TryFindTranslation("CannotStartMoreMPCInstances").ToString(), Helper.TryFindTranslation("Error").ToString());
                        System.Environment.Exit(0);
                        return;
                    }
                }
            }

            // Each argument starting with "SETTINGS:" is checked, so the last one wins;
            // "SETTINGS:C:\p.json" yields "C:\p.json", and a bare "SETTINGS:" is ignored.
            if(System.Environment.GetCommandLineArgs().Length > 0)
            {
                foreach (string arg in System.Environment.GetCommandLineArgs())
                {
                    if (arg.StartsWith("SETTINGS:"))
                    {
                        if (arg.Length > "SETTINGS:".Length)
                        {
                            string rest = arg.Remove(0, "SETTINGS:".Length);
                            this.settingsFilepath = rest;
                            logger.Info("Settings filepath: " + settingsFilepath);
                        }
                    }
                }
            }

            InitializeComponent();

            // The label stays as XAML defines it when no version can be read.
            if (SoftwareVersion.ReadVersion("MPC", out string version))
            {
                mpcVersion = version;
                lblMPCVersion.Content = version;
            }

            MultiPumpControl = new PumpControl.MultiPumpControl(settingsFilepath);
            DataContext = MultiPumpControl;
        }

        public PumpControl.MultiPumpControl MultiPumpControl { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Start runs before ReloadView, so the device settings are in place when the windows
            // are built from them.
            MultiPumpControl.Start();
            ReloadView();
            ResizeWindow();

            // Runs on the thread pool so the awaits do not hold the UI thread.
            Task.Run(async () =>
            {
                await ReadLocationTask();
            });
        }

        /// <summary>
        /// Loops until the process ends, saving coordinates into job properties about every ten
        /// seconds plus the lookup time; a null result skips only that round.
        /// </summary>
        private async Task ReadLocationTask()
        {
            if (MultiPumpControl == null) return;
            while (true)
            {
                Location.Coords coords = await Location.GetLocationAsync();
                if (coords != null)
                {
                    MultiPumpControl.SaveLocationInJobProperties(coords.Latitude, coords.Longitude, coords.Accuracy);
                }
                await Task.Delay(TimeSpan.FromSeconds(10));
            }
        }

        public void ResizeWindow()
        {
            if (MultiPumpControl.Settings.GetWindowSizeAndPosition(Helper.GetWindowIndex(this), out PumpControl.Models.WindowSettings windowSettings))
            {
                Helper.SetWindowSizeAndPosition(this, windowSettings, MultiPumpControl.Settings.FullScreenMode);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            CloseMPC(e);
        }

        /// <summary>
        /// Confirmation is skipped when a restart or an already confirmed close is in progress;
        /// answering No cancels the close and leaves everything running.
        /// </summary>
        private void CloseMPC(System.ComponentModel.CancelEventArgs e)
        {
            if (!forceClose)
            {
                if (!restartApp)
                {
                    if (System.Windows.MessageBox.Show(Helper.TryFindTranslation("AreYouSureYouWantToCloseWindow").ToString(), Helper.TryFindTranslation("MultiPumpControl").ToString(), MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            forceClose = true;
            // Settings are saved here only when the active file's base name is "default", so
            // "C:\x\default.json" is saved and "site1.json" is not.
            if (System.IO.Path.GetFileNameWithoutExtension(MultiPumpControl.GetSettingsFilepath()) == System.IO.Path.GetFileNameWithoutExtension("default.json"))
                Helper.SaveSettings(MultiPumpControl);
            MultiPumpControl.Stop();
        }

        internal void RefreshView()
        {
            UCContent.RefreshView();
        }

        /// <summary>
        /// Rebuilds every window from settings; reloadingView guards the closing of existing
        /// MainWindow2 instances.
        /// </summary>
        internal void ReloadView()
        {
            reloadingView = true;
            UCContent.ReloadView();

            if (Helper.GetWindowsByType<MainWindow2>(out List<MainWindow2> mainWindows))
            {
                foreach (MainWindow2 window in mainWindows)
                    window.Close();
            }

            // The highest window index among enabled devices sets how many secondary windows are
            // needed; enabled devices on indices 0 and 3 create windows 1, 2 and 3.
            int maxWindowIndex = 0;
            for (int i = 0; i < MultiPumpControl.Devices.Length; i++)
            {
                if (MultiPumpControl.Devices[i].DeviceSettings.Enabled && MultiPumpControl.Devices[i].DeviceSettings.WindowIndex > maxWindowIndex)
                    maxWindowIndex = MultiPumpControl.Devices[i].DeviceSettings.WindowIndex;
            }

            for (int i = 1; i <= maxWindowIndex; i++)
            {
                MainWindow2 mw2 = new MainWindow2(i);
                mw2.DataContext = MultiPumpControl;
                // Owned windows stay above this window and close with it.
                mw2.Owner = this;
                // Closing any secondary window (outside a reload) ends the whole application
                // through Mw2_Closing.
                mw2.Closing += Mw2_Closing;
                mw2.Show();
                mw2.UCContent.ReloadView();
            }

            if (MultiPumpControl.Settings.SinglePumpWindows.Count > 0)
            {
                // Single-pump windows are created only when none are open, which avoids duplicates
                // on a repeated reload; open ones are kept as they are.
                if (!Helper.GetWindowsByType<SinglePumpControlWindow>(out List<SinglePumpControlWindow> originalSinglePumpWindows))
                {
                    foreach (PumpControl.Models.WindowSettings singlePumpControlWindowModel in MultiPumpControl.Settings.SinglePumpWindows)
                    {
                        SinglePumpControlWindow singlePumpControlWindow = new SinglePumpControlWindow(MultiPumpControl, singlePumpControlWindowModel.DeviceIndex);
                        singlePumpControlWindow.Owner = this;
                        singlePumpControlWindow.Show();
                        singlePumpControlWindow.LoadWindowSizeAndPosition(singlePumpControlWindowModel);
                    }
                }
            }

            if (MultiPumpControl.Settings.DiagnosticWindows.Count > 0)
            {
                // Diagnostic windows follow the same rule: created only when none exist yet.
                if (!Helper.GetWindowsByType<DiagnosticWindow>(out List<DiagnosticWindow> originalDiagnosticWindows))
                {
                    foreach (PumpControl.Models.WindowSettings diagnosticWindowModel in MultiPumpControl.Settings.DiagnosticWindows)
                    {
                        DiagnosticWindow diagnosticWindow = new DiagnosticWindow(MultiPumpControl);
                        diagnosticWindow.Owner = this;
                        diagnosticWindow.Show();
                        diagnosticWindow.LoadWindowSizeAndPosition(diagnosticWindowModel);
                    }
                }
            }

            reloadingView = false;
        }

        /// <summary>
        /// After a confirmed close, forceClose makes this window's Close skip its own prompt and
        /// run the shutdown in CloseMPC.
        /// </summary>
        private void Mw2_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (reloadingView || forceClose) return;

            if (!restartApp)
            {
                if (System.Windows.MessageBox.Show(Helper.TryFindTranslation("AreYouSureYouWantToCloseWindow").ToString(), Helper.TryFindTranslation("MultiPumpControl").ToString(), MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }

            forceClose = true;
            Close();
        }

        /// <summary>
        /// restartApp is set first, so the Closing handlers that run during Shutdown do not ask for
        /// confirmation.
        /// </summary>
        public void RestartApplication()
        {
            restartApp = true;
            Helper.SaveSettings(MultiPumpControl);
            MultiPumpControl.Stop();
            string[] sArguments = System.Environment.GetCommandLineArgs();

            string executable = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(executable);
            // Index 0 of the command-line array is the executable itself, so only the real
            // arguments, including any SETTINGS: path, are passed on.
            for (int i = 1; i < sArguments.Length; i++)
                startInfo.ArgumentList.Add(sArguments[i]);

            System.Diagnostics.Process.Start(startInfo);
            System.Windows.Application.Current.Shutdown();
        }

        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
