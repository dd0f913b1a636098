using System;
using System.Collections.Generic;

namespace Pegasus.Client.Core.ViewObjects
{
    /// <summary>
    /// One spectrum: wavelengths and the values read at them.
    /// </summary>
    public class DataVector
    {
        public string Title { get; set; }

        public double[] X { get; set; }

        public double[] Y { get; set; }
    }

    /// <summary>
    /// One row of a measurement list and the spectra that the chart plots for it.
    /// </summary>
    public class SpectralDataInfo
    {
        public Guid Id { get; } = Guid.NewGuid();

        public DateTime MeasurementTime { get; set; }

        public bool IsSample { get; set; }

        public string SampleName { get; set; }

        public List<DataVector> SpectrumVectors { get; set; } = new List<DataVector>();
    }

    /// <summary>
    /// One band of a lamp intensity check: a single spectrum and its status.
    /// </summary>
    public class IntensityCheckSpectralData : SpectralDataInfo
    {
        public string PassFailStatus { get; set; }
    }

    /// <summary>
    /// One performance verification sample: a spectrum per path length. Used as a dictionary key,
    /// so it compares by reference.
    /// </summary>
    public class PerformanceSpectralData : SpectralDataInfo
    {
    }

    public class PedestalImageCheckResultsInfo
    {
        public string BrokenColumn { get; set; }

        public double Sharpness { get; set; }

        public string SharpnessLimits { get; set; }

        public double GrayscaleBackgroundAverage { get; set; }

        public string ExposureLimits { get; set; }

        public double GrayscaleBackgroundStdDev { get; set; }

        public string QualityLimits { get; set; }

        public int NumberOfDetectedHorizontalEdges { get; set; }

        public string EdgeLimits { get; set; }

        /// <summary>
        /// Path of the pedestal image.
        /// </summary>
        public string ImageSource { get; set; }
    }

    /// <summary>
    /// One band of a lamp intensity check as the instrument reports it.
    /// </summary>
    public class IntensityBandResult
    {
        public string Band { get; set; }

        public double PeakIntensity { get; set; }

        public string Limits { get; set; }

        public string PassFailStatus { get; set; }

        public DataVector Spectrum { get; set; }
    }

    public class PedestalIntensityCheckResultsInfo
    {
        public List<IntensityBandResult> Bands { get; set; } = new List<IntensityBandResult>();
    }

    public class PerformanceResultsInfo
    {
        /// <summary>
        /// Empty until the tenth sample; then pass, narrowfailure, widefailure or grossfailure.
        /// </summary>
        public string PassFailStatus { get; set; }

        public int NumMeasurementsComplete { get; set; }
    }

    public class PerformanceTargets
    {
        public PerformanceTargets(double target260, double target302)
        {
            Target260 = target260;
            Target302 = target302;
        }

        public double Target260 { get; }

        public double Target302 { get; }
    }

    /// <summary>
    /// The failures a camera image check reports; a lower value is shown first.
    /// </summary>
    public enum ImageCheckResultEnum
    {
        ImageCheckEmptyColumnDetectionFail,
        ImageCheckNumberEdgesFail,
        ImageCheckBackgroundUnderExposed,
        ImageCheckBackgroundOverExposed,
        ImageCheckBackgroundQualityFail,
        ImageCheckSharpnessFail,
        BeamsOff,
        LightArchPeak,
        AbsPeakOOR,
        SpanOOR,
        BkgOOR,
        PixelCountOOR
    }
}
