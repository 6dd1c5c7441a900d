/*
 * A modal WPF dialog that lists Rolligon CAN units the user can pick from. The constructor starts
 * any stopped CAN handlers and records which were already running. On load, one search object per
 * handler reports found units, which are posted to the UI thread and added to LvUnits unless
 * already listed. Pumps passed in as selected go to LvConnected instead. Picking a unit stores its
 * id and closes the window, and ShowWindow blocks until then.
 */
using PumpControl;
using PumpControl.Models;
using rollcan;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using static rollcan.RolligonSearchUnits;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Логика взаимодействия для SearchRolligonPumps.xaml
    /// </summary>
    public partial class SearchRolligonPumps : Window
    {
        MultiPumpControl mpc = null;
        List<string> selectedPumps = null;
        List<RolligonSearchUnits> rss = new List<RolligonSearchUnits>();
        /// <summary>
        /// Index-aligned with mpc.handleCANs, so Window_Closing assumes that list keeps its order
        /// and count while the window is open.
        /// </summary>
        List<bool> CANwasStarted = new List<bool>();
        string selectedUnitId = "";
        /// <summary>
        /// Captured when the field initializer runs, on the thread that creates the window, so
        /// found units can later be posted back to it.
        /// </summary>
        SynchronizationContext syncContext = SynchronizationContext.Current;
        public SearchRolligonPumps(MultiPumpControl mpc, List<string> selectedPumps)
        {
            this.mpc = mpc;
            this.selectedPumps = selectedPumps;

            // The prior state is recorded before starting. For example, handlers [running,
            // stopped] give [true, false], so only the second is stopped on close.
            foreach (HandleCAN mpcHandleCAN in this.mpc.handleCANs)
            {
                CANwasStarted.Add(mpcHandleCAN.IsStarted);
                if (!mpcHandleCAN.IsStarted)
                {
                    mpcHandleCAN.Start();
                }
            }

            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (HandleCAN handleCAN in mpc.handleCANs)
            {
                RolligonSearchUnits rs = new RolligonSearchUnits(handleCAN);
                rss.Add(rs);
                rs.NewUnitFound += Rs_NewUnitFound;
                rs.Start();
            }

            foreach (var selectedPump in selectedPumps)
            {
                LvConnected.Items.Add(selectedPump ?? "");
            }

            // Already connected Rolligon CAN devices not in selectedPumps are offered at once,
            // without waiting for the search to find them.
            foreach (Device device in mpc.Devices) 
            {
                if (device.DeviceData.Connected && device.DeviceSettings.CommType == DeviceSettings.CommTypes.RolligonCAN)
                {
                    if (!selectedPumps.Contains(device.DeviceSettings.PumpID))
                    LvUnits.Items.Add(device.DeviceSettings.PumpID ?? "");
                }
            }
        }

        /// <summary>
        /// Вывод диалогового окна для выбора прибора
        /// </summary>
        /// <param name="selectedUnitId">Выбранный пользователем прибор</param>
        /// <returns>true - пользователь закрыл диалговое окно путем выбора прибора. false - закрытие диалогового окна без выбора прибора</returns>
        public bool ShowWindow(out string selectedUnitId)
        {
            ShowDialog();
            selectedUnitId = this.selectedUnitId;
            // Closing through BtnClose leaves selectedUnitId at "", so the result is false.
            return !string.IsNullOrWhiteSpace(selectedUnitId);
        }

        private void Rs_NewUnitFound(HandleCAN handleCAN, string unitID)
        {
            // The event may arrive on another thread, so the list is updated through syncContext.
            // The Contains checks drop ids already shown in either list.
            syncContext.Post(delegate (object? state) 
            {
                if (!string.IsNullOrEmpty(unitID))
                {
                    if (!LvConnected.Items.Contains(unitID) && !LvUnits.Items.Contains(unitID))
                    LvUnits.Items.Add(unitID ?? "");
                }
            }, null);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only handlers that this window started are stopped, which restores their state from
            // before the dialog opened.
            for (int i = 0; i < mpc.handleCANs.Count; i++)
            {
                if (!CANwasStarted[i])
                    mpc.handleCANs[i].Stop();
            }

            // Every search is stopped, whether or not its handler keeps running.
            foreach (RolligonSearchUnits rs in rss)
                rs?.Stop();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void LvUnits_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first selection both records the id and ends the dialog.
            string unitId = LvUnits.SelectedItem.ToString();
            if (!string.IsNullOrEmpty(unitId))
            {
                selectedUnitId = unitId;
                Close();
            } 
        }
    }
}
