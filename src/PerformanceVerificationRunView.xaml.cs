/*
 * Code-behind for the performance verification run view. It measures the data grid column widths
 * again on load and keeps PcDataGrid scrolled to its latest selection.
 */
namespace Pegasus.Client.Modules.Diagnostics
{
    using System.Windows;
    using System.Windows.Controls;

    using Pegasus.Client.Modules.AppBase;

    /// <summary>
    /// Interaction logic for PerformanceVerificationRunView.xaml
    /// </summary>
    public partial class PerformanceVerificationRunView : IMeasureView
    {
        public PerformanceVerificationRunView()
        {
            InitializeComponent();
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if(sender is DataGrid grid)
            {
                foreach (DataGridColumn orderGridColumn in grid.Columns)
                {
                    // Setting zero width and running a layout pass before switching to Auto makes
                    // each column's auto width be measured again from the loaded rows.
                    orderGridColumn.Width = 0;
                    grid.UpdateLayout();
                    orderGridColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                }
            }
        }

        private void PcDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Scrolls to the last entry in SelectedItems, so when a selection is extended its
            // newest row stays visible.
            if (PcDataGrid.SelectedItem != null)
                PcDataGrid.ScrollIntoView(PcDataGrid.SelectedItems[PcDataGrid.SelectedItems.Count - 1]);
        }
    }
}
