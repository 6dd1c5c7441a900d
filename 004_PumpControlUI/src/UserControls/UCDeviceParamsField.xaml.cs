/*
 * Writes a given ID into the reference label. The ID has no getter, so the label is the only place
 * the value is kept.
 */
using PumpControl;
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCDeviceParamsField.xaml
    /// </summary>
    public partial class UCDeviceParamsField
    {
        public string ID
        {
            set
            {
                lbReferenceValue.Content = value;
            }
        }

        public void Save()
        {
            
        }
    }
}
