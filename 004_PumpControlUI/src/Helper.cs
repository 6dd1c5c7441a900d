using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PumpControl;
using PumpControl.Models;
using PumpControl_UI.Views;
using Settings = PumpControl.Settings;

namespace PumpControl_UI
{
    public static class Helper
    {

        /// <summary>
        /// Saves the window sizes and position from main window and it's childs to a json file with the help of PumpControl.Settings.SaveSettings
        /// </summary>
        /// <param name="mpc">Multi pump control</param>
        public static void SaveSettings(MultiPumpControl mpc)
        {
            //=========================
            // Allgemein
            //=========================
            Settings.MonoMode = mpc.MonoMode;

            //=========================
            // Status Page
            //=========================
            Settings.StatusPage_ShowChart1 = mpc.StatusPage.ShowChart1;
            Settings.StatusPage_ShowChart2 = mpc.StatusPage.ShowChart2;

            //================
            // Chart 1
            //================
            Settings.Chart1_Channel1_Red = mpc.StatusPage.pumpControlChart1.Channel1_Red;
            Settings.Chart1_Channel1_Green = mpc.StatusPage.pumpControlChart1.Channel1_Green;
            Settings.Chart1_Channel1_Blue = mpc.StatusPage.pumpControlChart1.Channel1_Blue;

            Settings.Chart1_Channel2_Red = mpc.StatusPage.pumpControlChart1.Channel2_Red;
            Settings.Chart1_Channel2_Green = mpc.StatusPage.pumpControlChart1.Channel2_Green;
            Settings.Chart1_Channel2_Blue = mpc.StatusPage.pumpControlChart1.Channel2_Blue;

            Settings.Chart1_AutoScale = mpc.StatusPage.pumpControlChart1.AutoScale;

            //================
            // Chart 2
            //================
            Settings.Chart2_Channel1_Red = mpc.StatusPage.pumpControlChart2.Channel1_Red;
            Settings.Chart2_Channel1_Green = mpc.StatusPage.pumpControlChart2.Channel1_Green;
            Settings.Chart2_Channel1_Blue = mpc.StatusPage.pumpControlChart2.Channel1_Blue;

            Settings.Chart2_Channel2_Red = mpc.StatusPage.pumpControlChart2.Channel2_Red;
            Settings.Chart2_Channel2_Green = mpc.StatusPage.pumpControlChart2.Channel2_Green;
            Settings.Chart2_Channel2_Blue = mpc.StatusPage.pumpControlChart2.Channel2_Blue;

            Settings.Chart2_AutoScale = mpc.StatusPage.pumpControlChart2.AutoScale;


            //=====================================
            // Main Window
            //=====================================
            Settings.MainWindow = GetWindowSizeAndPosition(Application.Current.MainWindow);

            //=====================================
            // Sub Windows
            //=====================================
            GetWindowsByType(out List<MainWindow2> subMainWindows);
            foreach (MainWindow2 subMainWindow in subMainWindows)
            {
                switch(subMainWindow.WindowIndex)
                {
                    case 1:
                        Settings.MainWindow_Sub1 = GetWindowSizeAndPosition(subMainWindow);
                        break;
                    case 2:
                        Settings.MainWindow_Sub2 = GetWindowSizeAndPosition(subMainWindow);
                        break;
                    case 3:
                        Settings.MainWindow_Sub3 = GetWindowSizeAndPosition(subMainWindow);
                        break;
                }
            }

            //====================================
            // Diagnostic Window
            //====================================
            GetWindowsByType(out List<DiagnosticWindow> diagnosticWindows);
            foreach (DiagnosticWindow diagnosticWindow in diagnosticWindows)
            {
                switch (GetWindowIndex(diagnosticWindow))
                {
                    case 1:
                        Settings.DiagnosticWindow_Sub1 = GetWindowSizeAndPosition(diagnosticWindow);
                        break;
                    case 2:
                        Settings.DiagnosticWindow_Sub2 = GetWindowSizeAndPosition(diagnosticWindow);
                        break;
                    case 3:
                        Settings.DiagnosticWindow_Sub3 = GetWindowSizeAndPosition(diagnosticWindow);
                        break;
                    default:
                        Settings.DiagnosticWindow = GetWindowSizeAndPosition(diagnosticWindow);
                        break;
                }
            } 
                        
            //========================================
            // PumpControl Windows
            //========================================      
            List<SinglePumpControlWindow> singlePumpControlWindows = GetSinglePumpControlWindows();

            var pumpControlWindow = GetWindowByName("PumpControlWindow") as CPumpControlWindow;
            if (pumpControlWindow != null)
            {
                Settings.PumpControlWindow = GetWindowSizeAndPosition(pumpControlWindow);
            }
            else if(mpc.MonoMode)
            {
                // Remember size and position in next start
                // If mono mode is enabled
                if (mpc.NumberOfDevicesOpened == 1 && singlePumpControlWindows.Count == 1)
                {
                    // If currently only one device (extended device) is opened and a PumpControl window exists
                    Settings.SinglePumpControlWindow = GetWindowSizeAndPosition(singlePumpControlWindows[0]);
                }
                else if (Settings.SinglePumpControlWindow != null && singlePumpControlWindows.Count == 0)
                {
                    // If PumpControl window doesn't exist anymore and data is not deleted we don't want to delete the data.
                    // We don't want to delete the window sizes and position, because the user could open a single device window by accident
                    // and we want to remember the window position.
                }
                else
                {
                    Settings.SinglePumpControlWindow = null;
                }                          
            }

            foreach (SinglePumpControlWindow singlePumpControlWindow in singlePumpControlWindows)
            {
                switch(singlePumpControlWindow.DeviceIndex)
                {
                    case 0:
                        Settings.SinglePumpControlWindow = GetWindowSizeAndPosition(singlePumpControlWindow);
                        break;
                    case 1:
                        Settings.SinglePumpControlWindow_Sub1 = GetWindowSizeAndPosition(singlePumpControlWindow);
                        break;
                    case 2:
                        Settings.SinglePumpControlWindow_Sub2 = GetWindowSizeAndPosition(singlePumpControlWindow);
                        break;
                    case 3:
                        Settings.SinglePumpControlWindow_Sub3 = GetWindowSizeAndPosition(singlePumpControlWindow);
                        break;
                }
            }

            //=========================
            // Save Settings to file
            //=========================
            Settings.SaveSettings();
        }

        /// <summary>
        /// Method that returns size and position for window as WindowSettings object.
        /// </summary>
        public static WindowSettings GetWindowSizeAndPosition(Window window)
        {
            return new WindowSettings
            {
                Width = window.Width,
                Height = window.Height,
                Left = window.Left,
                Top = window.Top
            };
        }

        /// <summary>
        /// Method that set size and position of specified window.
        /// </summary>
        /// <param name="window">Window, that will be set size and position.</param>
        /// <param name="windowSettings">Object that includes size and position of window.</param>
        public static void SetWindowSizeAndPosition(Window window, WindowSettings windowSettings)
        {
            // Cancel method execution if window settings was not found in the file
            if (windowSettings == null)
                return;

            window.Width = windowSettings.Width;
            window.Height = windowSettings.Height;

            // Test if window is not outside the screen. If window is outside the screen, window get's opened inside the screen.
            // This can happen if window was opened on second screen but the second screen is now not available anymore or is at differnt position.
            if (windowSettings.Left < 0)
                windowSettings.Left = 0;

            double left=Settings.GetVirtualScreenWidth();

            if (windowSettings.Left + window.Width > left && window.Width < left)
                windowSettings.Left = left - window.Width;

            double top=Settings.GetVirtualScreenHeight();

            if (windowSettings.Top < 0)
                windowSettings.Top = 0;

            if (windowSettings.Top + window.Height > top && window.Height < top)
                windowSettings.Top = top - window.Height;



            window.Left = windowSettings.Left;
            window.Top = windowSettings.Top;
        }


        public static int GetWindowIndex(object sender)
        {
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
            foreach(Device extDevice in Settings.MultiPumpControl.GetExtendedDevices())
            {
                if (device.Address == extDevice.Address)
                {
                    window = GetWindowByName(extDevice.WindowName);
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
            string res = "PumpControl_UI" + resourceName.Replace('-', '_');
            string inStr = Application.Current.TryFindResource(res) as string;

            if (inStr != null)
                return inStr;
            else
                return resourceName;
        }
    }
}
