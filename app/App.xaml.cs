using System;
using System.IO;
using System.Windows;
using Pegasus.Client.Core.Infrastructure;

namespace Pegasus.Client.App
{
    /// <summary>
    /// Joins the program, with the instrument's readings beside it, and shows the Shell.
    /// </summary>
    public partial class App
    {
        private void OnStartup(object sender, StartupEventArgs e)
        {
            Extensions.CaptureUIThread();
            var composition = new Composition(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Readings"));
            new Shell { DataContext = composition }.Show();
        }
    }
}
