namespace Pegasus.Client.Modules.Diagnostics
{
    /// <summary>
    /// Interaction logic for PerformanceVerificationHomeView.xaml
    /// </summary>
    public partial class PerformanceVerificationHomeView
    {
        public PerformanceVerificationHomeView()
        {
            InitializeComponent();
        }
    }
}
