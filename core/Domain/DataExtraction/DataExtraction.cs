using System;
using System.Collections.Generic;
using System.Linq;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;

namespace Pegasus.Client.Core.Domain.DataExtraction
{
    /// <summary>
    /// The keys of the results dictionary that the instrument reports for one measurement, and of
    /// its "WorkflowArgs" entry, the JSON of the measurement's inputs.
    /// </summary>
    public static class ResultKeys
    {
        public const string WorkflowArgs = "WorkflowArgs";
        public const string MeasurementType = "MeasurementType";
        public const string SampleName = "SampleName";

        /// <summary>
        /// "Pass" or "Fail".
        /// </summary>
        public const string CompletionCode = "CompletionCode";

        /// <summary>
        /// JSON list of the ImageCheckResultEnum failures.
        /// </summary>
        public const string CheckResults = "CheckResults";

        public const string ImageCheck = "PcModeDiagnosticsImageCheck";
        public const string ImageRecalibration = "PcModeDiagnosticsImageRecalibration";

        public const string PassFailStatus = "PassFailStatus";
        public const string NumMeasurementsComplete = "NumMeasurementsComplete";

        /// <summary>
        /// JSON list of the five path-length spectra of a performance verification sample.
        /// </summary>
        public const string PathLengthSpectra = "PathLengthSpectra";

        /// <summary>
        /// JSON of path-length index to the deviation of each sample of the run so far.
        /// </summary>
        public const string Deviations = "Deviations";

        /// <summary>
        /// Key of one intensity band (UV, Visible, Bias) measured at the cuvette or the pedestal.
        /// </summary>
        public static string IntensityBand(bool isCuvette, string band) => (isCuvette ? "Cuvette" : "Pedestal") + band;
    }

    public class ImageCheckResults
    {
        public ImageCheckResults(Dictionary<string, string> progressResults)
        {
            CompletionCodePass = progressResults.TryGetValue(ResultKeys.CompletionCode, out var code) && code == "Pass";
            CheckResultsEnumList = progressResults.TryGetValue(ResultKeys.CheckResults, out var checks)
                ? checks.DeserializeFromString<List<ImageCheckResultEnum>>()
                : new List<ImageCheckResultEnum>();
        }

        public bool CompletionCodePass { get; }

        public List<ImageCheckResultEnum> CheckResultsEnumList { get; }
    }

    public class ImageCheckResultsExtractor
    {
        private readonly string _resultSetKey;
        private readonly Dictionary<string, string> _progressResults;

        public ImageCheckResultsExtractor(string resultSetKey, Dictionary<string, string> progressResults)
        {
            _resultSetKey = resultSetKey;
            _progressResults = progressResults;
        }

        /// <summary>
        /// The result set under the key; null when the measurement has none.
        /// </summary>
        public PedestalImageCheckResultsInfo Process() =>
            _progressResults.TryGetValue(_resultSetKey, out var resultSet)
                ? resultSet.DeserializeFromString<PedestalImageCheckResultsInfo>()
                : null;
    }

    public class IntensityCheckResultsExtractor
    {
        private readonly bool _isCuvette;
        private readonly Dictionary<string, string> _progressResults;

        public IntensityCheckResultsExtractor(bool isCuvette, Dictionary<string, string> progressResults)
        {
            _isCuvette = isCuvette;
            _progressResults = progressResults;
        }

        public MeasurementTO CurrentMeasurement { get; set; }

        public IntensityCheckSpectralData ProcessUV() => Process("UV");

        public IntensityCheckSpectralData ProcessVisible() => Process("Visible");

        public IntensityCheckSpectralData ProcessBias() => Process("Bias");

        public PedestalIntensityCheckResultsInfo GetResultsInfo() => new PedestalIntensityCheckResultsInfo
        {
            Bands = new[] { "UV", "Visible", "Bias" }.Select(GetBand).Where(band => band != null).ToList()
        };

        private IntensityBandResult GetBand(string band) =>
            _progressResults.TryGetValue(ResultKeys.IntensityBand(_isCuvette, band), out var result)
                ? result.DeserializeFromString<IntensityBandResult>()
                : null;

        /// <summary>
        /// Null when the results lack the band at this location.
        /// </summary>
        private IntensityCheckSpectralData Process(string band)
        {
            var result = GetBand(band);
            if (result == null)
            {
                return null;
            }
            return new IntensityCheckSpectralData
            {
                MeasurementTime = new DateTime(CurrentMeasurement.DateTime),
                IsSample = true,
                SampleName = result.Band,
                PassFailStatus = result.PassFailStatus,
                SpectrumVectors = { result.Spectrum }
            };
        }
    }

    public class PerformanceResultsExtractor
    {
        private readonly Dictionary<string, string> _progressResults;

        public PerformanceResultsExtractor(Dictionary<string, string> progressResults)
        {
            _progressResults = progressResults;
        }

        /// <summary>
        /// The sample's five path-length spectra; a blank has none.
        /// </summary>
        public PerformanceSpectralData GetSpectraData(Dictionary<string, string> workflowArgs) => new PerformanceSpectralData
        {
            MeasurementTime = DateTime.Now,
            IsSample = workflowArgs[ResultKeys.MeasurementType] == "Sample",
            SampleName = workflowArgs.TryGetValue(ResultKeys.SampleName, out var name) ? name : null,
            SpectrumVectors = Read(ResultKeys.PathLengthSpectra, new List<DataVector>())
        };

        public PerformanceResultsInfo GetResultsInfo() => new PerformanceResultsInfo
        {
            PassFailStatus = _progressResults.TryGetValue(ResultKeys.PassFailStatus, out var status) ? status : string.Empty,
            NumMeasurementsComplete = Read(ResultKeys.NumMeasurementsComplete, 0)
        };

        /// <summary>
        /// Path-length index to the deviation of each sample of the run so far; count is how many
        /// samples that is.
        /// </summary>
        public Dictionary<int, float[]> GetAnalysisResults(ref int count)
        {
            count = Read(ResultKeys.NumMeasurementsComplete, 0);
            return Read(ResultKeys.Deviations, new Dictionary<int, float[]>());
        }

        private T Read<T>(string key, T missing) =>
            _progressResults.TryGetValue(key, out var value) ? value.DeserializeFromString<T>() : missing;
    }
}
