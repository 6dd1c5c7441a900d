/*
 * Editor for one device's DeviceSettings, shown as an item in a settings list. Save commits
 * pending bindings and clears PumpID unless the comm type is RolligonCAN. The pump id is capped at
 * five characters and can be filled from a search window that gets the ids already used by sibling
 * rows. For MELVARIA units the first drop-down creates the controller's TelnoRel service, the unit
 * list fills from its pumps and new-pump events, and the settings button shows only for a known
 * unit. The controller comes from the owning Settings window.
 */
using PumpControl;
using PumpControl.Models;
using PumpControl_UI.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using static PumpControl.Models.DeviceSettings;

namespace PumpControl_UI.UserControls
{
    public partial class UCDeviceParamsField : UserControl
    {
        /// <summary>
        /// Write-only: it only sets the pump number label and stores nothing.
        /// </summary>
        public string ID
        {
            set
            {
                this.tbPumpNumber.Text = value;
            }
        }

        /// <summary>
        /// Gets the selected pump id, even before Save() is called.
        /// </summary>
        public string SelectedPumpId => this.TbPumpId.Text;

        public UCDeviceParamsField()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Commits the pending source updates found under this control, so edited values reach the
        /// DeviceSettings when Save runs.
        /// </summary>
        public void Save()
        {
            foreach (var be in BindingOperations.GetSourceUpdatingBindings(this))
            {
                be.UpdateSource();
            }

            // The pump id is only used for pumps of the Rolligon type,
            // when another type is selected, the pump id is cleared.
            if ((CommTypes)cbCommType.SelectedValue != CommTypes.RolligonCAN)
            {
                // DataContext must be a DeviceSettings here, or the cast throws.
                var settings = (DeviceSettings)this.DataContext;
                settings.PumpID = "";
            }
        }

        private void TbPumpId_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Example: pasting 123456 leaves 12345. Setting Text raises this handler again, which
            // then sees length 5 and stops. The caret is moved to the end because replacing Text
            // resets it.
            if (this.TbPumpId.Text.Length > 5)
            {
                this.TbPumpId.Text = this.TbPumpId.Text.Remove(5);
                this.TbPumpId.CaretIndex = this.TbPumpId.Text.Length;
            }
        }

        #region "Search for Rolligon pumps"

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            var mpc = GetMpcObject();

            if (mpc != null)
            {
                // The search window gets the ids already used by other Rolligon rows; the box is
                // filled only when ShowWindow returns true with an id.
                var w = new SearchRolligonPumps(mpc, GetListOfSelectedPumps());
                w.Owner = Window.GetWindow(this);

                if (w.ShowWindow(out string selectedPumpId))
                {
                    this.TbPumpId.Text = selectedPumpId;
                }
            }
        }

        /// <summary>
        /// Walks up to the nearest ListView ancestor, then collects SelectedPumpId from each item
        /// that is a UCDeviceParamsField set to RolligonCAN, skipping empty ids. This control's own
        /// id is included too when it is one of those items.
        /// </summary>
        private List<string> GetListOfSelectedPumps()
        {
            List<string> selectedPumps = new();

            // get pump id of all other pumps that are set to the rolligon communication type.
            try
            {
                // get ListView from visual tree
                DependencyObject dep = System.Windows.Media.VisualTreeHelper
                                              .GetParent(this);
                while (dep != null && !(dep is ListView))
                {
                    dep = VisualTreeHelper.GetParent(dep); // move up the visual tree
                }

                // If no ListView ancestor exists, dep is null, the cast yields null and the list
                // stays empty.
                ListView listView = (ListView)dep;

                if (listView != null)
                {
                    foreach (var item in listView.Items)
                    {
                        if (item is UCDeviceParamsField)
                        {
                            var deviceControl = (UCDeviceParamsField)item;

                            if ((CommTypes)deviceControl.cbCommType.SelectedValue == CommTypes.RolligonCAN)
                            {
                                var pumpId = deviceControl.SelectedPumpId;

                                if (!String.IsNullOrEmpty(pumpId))
                                    selectedPumps.Add(pumpId);
                            }
                        }
                    }
                }
            }
            catch { }

            // Any exception, such as a null SelectedValue being unboxed, ends the scan, and the
            // ids gathered up to then are returned.
            return selectedPumps;
        }

        #endregion

        #region "MELVARIA Controller"
        /// <summary>
        /// Returns the Settings window's mpc field, or null when the control is in another kind of
        /// window or in no window yet.
        /// </summary>
        private MultiPumpControl GetMpcObject()
        {
            Window w = Window.GetWindow(this);

            if (w != null)
            {
                if (w is Settings)
                    return ((Settings)w).mpc;
            }

            return null;
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            var mpc = GetMpcObject();

            if (mpc != null)
            {
                // The first open creates the service, subscribes before starting it and starts it
                // on a pool thread without awaiting; pumps then arrive through the event. Only the
                // row that creates the service subscribes, so other rows see pumps only by
                // re-adding from the Pumps list on later opens.
                if (mpc.telnoRel == null)
                {
                    mpc.telnoRel = new telnorel.TelnoRel(ApplicationSettings.DataFolder);
                    mpc.telnoRel.NewPumpAdded += TelnoRel_NewPumpAdded;
                    _ = System.Threading.Tasks.Task.Run(async () =>
                    {
                        _ = await mpc.telnoRel.StartAsync();
                    });
                }
                else
                {
                    // Update pump list
                    foreach (var item in mpc.telnoRel.Pumps)
                    {
                        AddPump(item.Value.PumpId);
                    }
                }
            }
        }

        private void TelnoRel_NewPumpAdded(object sender, telnorel.MelvariaPump e)
        {
            AddPump(e.PumpId);
        }

        /// <summary>
        /// NewPumpAdded can fire off the UI thread; in that case the call re-enters itself through
        /// Dispatcher.Invoke, which blocks the caller until the pump is added. Ids already in the
        /// list are skipped.
        /// </summary>
        private void AddPump(string pumpId)
        {
            if (CbMelvariaPumps.Dispatcher.CheckAccess())
            {
                //Adding pump
                if (!this.CbMelvariaPumps.Items.Contains(pumpId))
                {
                    CbMelvariaPumps.Items.Add(pumpId);
                }
            }
            else
            {
                CbMelvariaPumps.Dispatcher.Invoke(() => AddPump(pumpId));
            }
        }

        private void CbMelvariaPumps_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection leaves UnitId unchanged.
            if (this.CbMelvariaPumps.SelectedItem != null)
            {
                ((DeviceSettings)this.DataContext).UnitId = this.CbMelvariaPumps.SelectedItem as string;
            }
        }

        /// <summary>
        /// Does nothing until the service exists and UnitId names a pump it knows; the settings
        /// window opens modeless.
        /// </summary>
        private void BtnMELVARIASettings_Click(object sender, RoutedEventArgs e)
        {
            var mpc = GetMpcObject();

            if (mpc != null)
            {
                if (mpc.telnoRel != null)
                {
                    string id = ((DeviceSettings)this.DataContext).UnitId;

                    if (String.IsNullOrEmpty(id))
                        return;

                    var melvaria = mpc.telnoRel.GetPumpByName(id);

                    if (melvaria != null)
                    {
                        var w = new MelvariaSettings(melvaria);
                        w.Owner = Window.GetWindow(this);
                        w.Show();
                    }
                }
            }
        }

        /// <summary>
        /// The button shows only when the service exists and the text names a known pump. Empty
        /// text returns early and leaves the current visibility unchanged.
        /// </summary>
        private void TbUnitId_TextChanged(object sender, TextChangedEventArgs e)
        {
            var mpc = GetMpcObject();

            if (mpc != null)
            {
                if (mpc.telnoRel != null)
                {
                    string id = TbUnitId.Text;

                    if (String.IsNullOrEmpty(id))
                        return;

                    var melvaria = mpc.telnoRel.GetPumpByName(id);

                    if (melvaria != null)
                    {
                        this.BtnMELVARIASettings.Visibility = Visibility.Visible;
                        return;
                    }
                }
            }

            this.BtnMELVARIASettings.Visibility = Visibility.Hidden;
        }

        #endregion
    }
}
