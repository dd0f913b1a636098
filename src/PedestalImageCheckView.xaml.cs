/*
 * Builds the pedestal image check view from its markup; IMeasureView tags it as a measurement
 * view.
 */
namespace Pegasus.Client.Modules.Diagnostics
{
    using Pegasus.Client.Modules.AppBase;

    /// <summary>
    /// Interaction logic for PedestalImageCheckView.xaml
    /// </summary>
    public partial class PedestalImageCheckView : IMeasureView
    {
        public PedestalImageCheckView()
        {
            InitializeComponent();
        }
    }
}
