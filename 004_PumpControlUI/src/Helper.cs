using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PumpControl;
using PumpControl.Models;
using PumpControl_UI.Views;

namespace PumpControl_UI
{
    public static class Helper
    {

        /// <summary>
        /// Saves the window sizes and positions of the main window and its childs into the pump settings and writes them to the settings file
        /// </summary>
        /// <param name="mpc">Multi pump control</param>
        public static void SaveSettings(MultiPumpControl mpc)
        {
            if (mpc == null) return;

            //=====================================
            // Main Window and Sub Windows
            //=====================================
            CopyWindowSizeAndPosition(Application.Current.MainWindow, mpc.Settings.GetWindowSettings(0));
            GetWindowsByType(out List<MainWindow2> subMainWindows);
            foreach (MainWindow2 subMainWindow in subMainWindows)
                CopyWindowSizeAndPosition(subMainWindow, mpc.Settings.GetWindowSettings(subMainWindow.WindowIndex));

            //====================================
            // Diagnostic Windows
            //====================================
            mpc.Settings.DiagnosticWindows.Clear();
            GetWindowsByType(out List<DiagnosticWindow> diagnosticWindows);
            foreach (DiagnosticWindow diagnosticWindow in diagnosticWindows)
                mpc.Settings.DiagnosticWindows.Add(GetWindowSizeAndPosition(diagnosticWindow));

            //========================================
            // PumpControl Windows
            //========================================
            mpc.Settings.SinglePumpWindows.Clear();
            foreach (SinglePumpControlWindow singlePumpControlWindow in GetSinglePumpControlWindows())
            {
                WindowSettings windowSettings = GetWindowSizeAndPosition(singlePumpControlWindow);
                windowSettings.DeviceIndex = singlePumpControlWindow.DeviceIndex;
                mpc.Settings.SinglePumpWindows.Add(windowSettings);
            }

            //=========================
            // Save Settings to file
            //=========================
            mpc.SaveSettings();
        }

        static void CopyWindowSizeAndPosition(Window window, WindowSettings windowSettings)
        {
            if (window == null) return;
            WindowSettings current = GetWindowSizeAndPosition(window);
            windowSettings.WindowWidth = current.WindowWidth;
            windowSettings.WindowHeight = current.WindowHeight;
            windowSettings.WindowLeft = current.WindowLeft;
            windowSettings.WindowTop = current.WindowTop;
            windowSettings.WindowMaximized = current.WindowMaximized;
        }

        /// <summary>
        /// Method that returns size and position for window as WindowSettings object.
        /// </summary>
        public static WindowSettings GetWindowSizeAndPosition(Window window)
        {
            return new WindowSettings
            {
                WindowWidth = window.Width,
                WindowHeight = window.Height,
                WindowLeft = window.Left,
                WindowTop = window.Top,
                WindowMaximized = window.WindowState == WindowState.Maximized
            };
        }

        /// <summary>
        /// Method that set size and position of specified window.
        /// </summary>
        /// <param name="window">Window, that will be set size and position.</param>
        /// <param name="windowSettings">Object that includes size and position of window.</param>
        /// <param name="fullScreen">Window fills the screen without frame.</param>
        public static void SetWindowSizeAndPosition(Window window, WindowSettings windowSettings, bool fullScreen)
        {
            // Cancel method execution if window settings was not found in the file
            if (windowSettings == null)
                return;

            window.WindowStyle = fullScreen ? WindowStyle.None : WindowStyle.SingleBorderWindow;
            window.WindowState = fullScreen || windowSettings.WindowMaximized ? WindowState.Maximized : WindowState.Normal;

            // A window never saved has no size yet
            if (windowSettings.WindowWidth <= 0 || windowSettings.WindowHeight <= 0)
                return;

            window.Width = windowSettings.WindowWidth;
            window.Height = windowSettings.WindowHeight;

            // Test if window is not outside the screen. If window is outside the screen, window get's opened inside the screen.
            // This can happen if window was opened on second screen but the second screen is now not available anymore or is at differnt position.
            if (windowSettings.WindowLeft < 0)
                windowSettings.WindowLeft = 0;

            double left=SystemParameters.VirtualScreenWidth;

            if (windowSettings.WindowLeft + window.Width > left && window.Width < left)
                windowSettings.WindowLeft = left - window.Width;

            double top=SystemParameters.VirtualScreenHeight;

            if (windowSettings.WindowTop < 0)
                windowSettings.WindowTop = 0;

            if (windowSettings.WindowTop + window.Height > top && window.Height < top)
                windowSettings.WindowTop = top - window.Height;



            window.Left = windowSettings.WindowLeft;
            window.Top = windowSettings.WindowTop;
        }


        public static int GetWindowIndex(object sender)
        {
            // A control counts for the window that holds it
            if (sender is DependencyObject dependencyObject && sender is not Window)
                sender = Window.GetWindow(dependencyObject);

            // Get main window index of specific device or general index below zero.
            if (sender is DiagnosticWindow)
                return -1;

            if (sender is Views.Settings)
                return -2;

            if (sender is DataLoggerWindow)
                return -3;

            if (sender is InputValueWindow)
                return -4;

            if (sender is SaveAsWindow)
                return -5;

            if (sender is CPumpControlWindow)
                return -6;

            else
            {
                if (sender == Application.Current.MainWindow as MainWindow)
                    return 0;
                else if (sender == Application.Current.MainWindow as MainWindow2)
                    return ((MainWindow2)sender).WindowIndex;
                else if (sender is MainWindow2)
                    return ((MainWindow2)sender).WindowIndex;
            }

            return int.MinValue;
        }

        public static bool IsWindowOpen<T>(string name = "") where T : Window
        {
            return string.IsNullOrEmpty(name)
               ? Application.Current.Windows.OfType<T>().Any()
               : Application.Current.Windows.OfType<T>().Any(w => w.Name.Equals(name));
        }

        /// <summary>
        /// Method that looks for a window based on name and return it.
        /// </summary>
        /// <param name="name">Name of view.</param>
        /// <returns>Window object or null if no window found.</returns>
        public static Window GetWindowByName(string name)
        {
            return Application.Current.Windows.OfType<Window>().Where(w => w.Name.Equals(name)).FirstOrDefault();
        }

        /// <summary>
        /// Method that returns all opened single control windows.
        /// </summary>
        /// <returns>List with single control window.</returns>
        public static List<SinglePumpControlWindow> GetSinglePumpControlWindows()
        {
            return Application.Current.Windows.OfType<SinglePumpControlWindow>().ToList();
        }

        public static bool GetWindowsByType<T>(out List<T> windows)
        {
            windows = new List<T>();
            windows.AddRange(Application.Current.Windows.OfType<T>().ToList());
            return windows.Count > 0;
        }

        /// <summary>
        /// Method checks if SinglePumpControl window is already opened in extended view.
        /// </summary>
        public static bool CheckIfDeviceOpenedInExtendedView(Device device, out Window window)
        {
            foreach(SinglePumpControlWindow extWindow in GetSinglePumpControlWindows())
            {
                if (device == extWindow.Device)
                {
                    window = extWindow;
                    return true;
                }
            }

            window = null;
            return false;
        }

        /// <summary>
        /// Methode checks if there is a translation for the given resource name and return translation. Returns input string (=resource name) if no translation was found.
        /// </summary>
        /// <param name="resourceName">Resource name which get's checked if a translation exists. f.x. /Language/Lang.Station_1_LS3000_1</param>
        /// <returns>Translation String or resource name.</returns>
        public static string TryFindTranslation(string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName)) return "";

            //Sets up string for name that will search in resources along with needed substrings.
            string res = resourceName;
            string inStr = Application.Current.TryFindResource(res) as string;

            if (inStr != null)
                return inStr;
            else
                return resourceName;
        }

        /// <summary>
        /// Asks for the UI password (application settings) and tells if the right one was entered.
        /// </summary>
        public static bool CheckUIPassword(Window owner)
        {
            EnterPassword enterPassword = new EnterPassword();
            enterPassword.Owner = owner;
            return enterPassword.ShowWindow() == ApplicationSettings.Read().Password;
        }

        /// <summary>
        /// Enum members as Key (value) and Description (translated) items for a combo box.
        /// </summary>
        public static IEnumerable<DataConverters.EnumConverters.EnumItem<T>> GetDescriptionList<T>() where T : Enum
        {
            return DataConverters.EnumConverters.GetEnumValuesWithDescription<T>();
        }

        /// <summary>
        /// Height of a pump field or group control bar: automatic, from its content.
        /// </summary>
        public static double GetItemHeight(MultiPumpControl mpc, bool externalWindow)
        {
            return double.NaN;
        }
    }
}
