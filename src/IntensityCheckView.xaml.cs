/*
 * Code-behind for a measurement view whose only logic re-sizes the data grid columns once the grid
 * has loaded.
 */
namespace Pegasus.Client.Modules.Diagnostics
{
    using System.Windows;
    using System.Windows.Controls;

    using Pegasus.Client.Modules.AppBase;

    /// <summary>
    /// Interaction logic for IntensityCheckView.xaml
    /// </summary>
    public partial class IntensityCheckView : IMeasureView
    {
        public IntensityCheckView()
        {
            InitializeComponent();
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if(sender is DataGrid grid)
            {
                foreach (DataGridColumn orderGridColumn in grid.Columns)
                {
                    // Setting the column to zero and running layout before switching to Auto makes
                    // WPF measure the auto width again from the loaded rows, one column at a time.
                    orderGridColumn.Width = 0;
                    grid.UpdateLayout();
                    orderGridColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                }
            }
        }
    }
}
