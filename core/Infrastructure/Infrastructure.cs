using System;
using System.Threading;

namespace Pegasus.Client.Core.Infrastructure
{
    public static class Constants
    {
        public const string ContentRegion = "ContentRegion";

        /// <summary>
        /// Navigation key of the performance verification targets.
        /// </summary>
        public const string TargetAbsValues = "TargetAbsValues";

        /// <summary>
        /// Navigation key asking for a stored run instead of a live one.
        /// </summary>
        public const string ExperimentId = "ExperimentId";

        public enum ApplicationMajor
        {
            Diagnostics
        }

        /// <summary>
        /// Each processor is found by one of these names.
        /// </summary>
        public enum App
        {
            DiagnosticsCamera,
            DiagnosticsIntensityCheck,
            DiagnosticsPV
        }
    }

    public static class Extensions
    {
        private static SynchronizationContext _uiContext;
        private static int _uiThreadId;

        /// <summary>
        /// Called once on the UI thread at start; without it actions run where they are called.
        /// </summary>
        public static void CaptureUIThread()
        {
            _uiContext = SynchronizationContext.Current;
            _uiThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        public static void RunOnUI(Action action)
        {
            if (_uiContext == null || Thread.CurrentThread.ManagedThreadId == _uiThreadId)
            {
                action();
            }
            else
            {
                _uiContext.Send(_ => action(), null);
            }
        }
    }

    public static class GlobalSettings
    {
        public static bool ShowCleanAndSampleNotification { get; set; } = true;
    }

    public static class ConfigurationData
    {
        /// <summary>
        /// The serial number of the instrument, set when it connects.
        /// </summary>
        public static string SerialNumber { get; set; }
    }
}
