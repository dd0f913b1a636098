/*
 * Code-behind of the main window: its buttons forward to the Composition that must be its
 * DataContext, and each navigation button names its target view in its Tag.
 */
using System.Windows;

namespace Pegasus.Client.App
{
    /// <summary>
    /// The window: navigation, the header, and the view on screen.
    /// </summary>
    public partial class Shell
    {
        public Shell()
        {
            InitializeComponent();
        }

        private Composition Composition => (Composition)DataContext;

        private void Navigate_Click(object sender, RoutedEventArgs e) => Composition.Navigate((string)((FrameworkElement)sender).Tag);

        private void Reload_Click(object sender, RoutedEventArgs e) => Composition.Reload();

        private void LowerArm_Click(object sender, RoutedEventArgs e) => Composition.Instrument.LowerArm();
    }
}
