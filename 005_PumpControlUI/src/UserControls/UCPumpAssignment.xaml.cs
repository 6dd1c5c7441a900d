/*
 * Loads the pump assignment control's XAML layout through InitializeComponent, with no added
 * code-behind logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCPumpAssignment.xaml
    /// </summary>
    public partial class UCPumpAssignment : UserControl
    {
        public UCPumpAssignment()
        {
            InitializeComponent();
        }

    }
}
