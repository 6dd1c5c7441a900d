/*
 * Keeps the unit column and the DM1 column at one shared width across seven message sections, scs1
 * to scs7.
 */
using PumpControl;
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCDiagMessagesBox.xaml
    /// </summary>
    public partial class UCDiagMessagesBox
    {

        /// <summary>
        /// The getter reads the width from scs1 alone. That matches the other sections as long as
        /// widths are changed only through this setter.
        /// </summary>
        public double ColumnUnitWidth
        {
            get
            {
                return scs1.ColumnUnit.Width;
            }
            set
            {
                scs1.ColumnUnit.Width = value;
                scs2.ColumnUnit.Width = value;
                scs3.ColumnUnit.Width = value;
                scs4.ColumnUnit.Width = value;
                scs5.ColumnUnit.Width = value;
                scs6.ColumnUnit.Width = value;
                scs7.ColumnUnit.Width = value;
            }
        }

        /// <summary>
        /// The getter reads scs6 while the setter writes all seven sections. After a set, any one
        /// of them holds the shared width.
        /// </summary>
        public double ColumnsDM1Width
        {
            get
            {
                return scs6.ColumnDM1.Width;
            }
            set
            {
                scs1.ColumnDM1.Width = value;
                scs2.ColumnDM1.Width = value;
                scs3.ColumnDM1.Width = value;
                scs4.ColumnDM1.Width = value;
                scs5.ColumnDM1.Width = value;
                scs6.ColumnDM1.Width = value;
                scs7.ColumnDM1.Width = value;
            }
        }
    }
}
