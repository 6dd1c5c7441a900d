/*
 * Code-behind for a user control that only loads its XAML layout in the constructor and adds no
 * behaviour, properties or state of its own.
 */
using PumpControl;
using PumpControl.Models;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCTransmissionData.xaml
    /// </summary>
    public partial class UCTransmissionData : UserControl
    {
        public UCTransmissionData()
        {
            InitializeComponent();
        }

    }
}
