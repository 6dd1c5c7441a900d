/*
 * Shows a single text value in a label. Text reads back the label content as a string, or null
 * when the content is not a string.
 */
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCDataField.xaml
    /// </summary>
    public partial class UCDataField
    {
        public string Text {
            get { return lbValue.Content as string; }
            set { lbValue.Content = value; }
        }
    }
}
