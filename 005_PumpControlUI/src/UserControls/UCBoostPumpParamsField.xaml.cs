/*
 * Edits one unit's parameters through bindings and writes them back to the model only when Save is
 * called.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PumpControl_UI.UserControls
{
    public partial class UCBoostPumpParamsField : UserControl
    {
        public UCBoostPumpParamsField()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Write-only; the text is shown in the pump-number run.
        /// </summary>
        public string ID
        {
            set
            {
                tbPumpNumber.Text = value; 
            }
        }

        /// <summary>
        /// Pushes every pending binding value in this control's element tree to its source, so
        /// edits reach the model only at this point.
        /// </summary>
        public void Save()
        {
            foreach (BindingExpressionBase bindingExpression in BindingOperations.GetSourceUpdatingBindings(this))
            {
                bindingExpression.UpdateSource();
            }
        }

        private void TbPumpId_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void TbPumpId_TextChanged_1(object sender, TextChangedEventArgs e)
        {
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
