/*
 * Loads this control's XAML layout through InitializeComponent, and the code-behind adds no
 * behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCOptaParamsField.xaml
    /// </summary>
    public partial class UCOptaParamsField : UserControl
    {
        public UCOptaParamsField()
        {
            InitializeComponent();
        }
    }
}
