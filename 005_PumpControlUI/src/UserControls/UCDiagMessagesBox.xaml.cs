using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    public partial class UCDiagMessagesBox : UserControl
    {
        #region Dependency Properties

        // Using a DependencyProperty as the backing store for ColumnUnitWidth.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty ColumnUnitWidthProperty =
            DependencyProperty.Register("ColumnUnitWidth", typeof(double), typeof(UCDiagMessagesBox));

        public double ColumnUnitWidth
        {
            get { return (double)GetValue(ColumnUnitWidthProperty); }
            set { SetValue(ColumnUnitWidthProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ColumnsDM1Width.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty ColumnsDM1WitdthProperty =
            DependencyProperty.Register("ColumnsDM1Width", typeof(double), typeof(UCDiagMessagesBox));

        public double ColumnsDM1Width
        {
            get { return (double)GetValue(ColumnsDM1WitdthProperty); }
            set { SetValue(ColumnsDM1WitdthProperty, value); }
        }

        #endregion

        #region Constructor

        public UCDiagMessagesBox()
        {
            InitializeComponent();
        }

        #endregion
    }
}
