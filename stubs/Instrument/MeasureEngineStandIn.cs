// Stand-in for the instrument behind the measure engine (a device, not rebuilt here). Each workflow
// reads its readings from <readings folder>/<workflow>.json, computes from them what the instrument
// reports (pass or fail against the limits below; a performance verification run's deviations and
// count so far), files the measurement with the data engine stand-in and publishes it later, on
// the UI thread when the program has one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Pegasus.Common.Utilities;
using Prism.Events;

namespace Pegasus.Stubs.Instrument
{
    public class MeasureEngineStandIn : IMeasureEngineClient
    {
        /// <summary>
        /// The lowest and highest peak that passes, per intensity band; within a tenth outside
        /// them is a narrow failure.
        /// </summary>
        private static readonly Dictionary<string, double[]> BandLimits = new Dictionary<string, double[]>
        {
            { "UV", new[] { 1000.0, 60000.0 } },
            { "Visible", new[] { 2000.0, 60000.0 } },
            { "Bias", new[] { 0.0, 200.0 } }
        };

        private readonly string _readingsFolder;
        private readonly IEventAggregator _eventAggregator;
        private readonly DataEngineStandIn _dataEngine;

        /// <summary>
        /// The run that the next measurement belongs to.
        /// </summary>
        private Guid _experimentId;

        /// <summary>
        /// What the camera sees after a passing recalibration.
        /// </summary>
        private PedestalImageCheckResultsInfo _recalibratedImage;

        private List<DataVector> _pvBlank;
        private List<List<float>> _pvDeviations;

        public MeasureEngineStandIn(string readingsFolder, IEventAggregator eventAggregator, DataEngineStandIn dataEngine)
        {
            _readingsFolder = readingsFolder;
            _eventAggregator = eventAggregator;
            _dataEngine = dataEngine;
        }

        /// <summary>
        /// Reports the serial number of the instrument, as it does when it connects.
        /// </summary>
        public void Connect()
        {
            ConfigurationData.SerialNumber = Read<Dictionary<string, string>>("Instrument")["SerialNumber"];
            _eventAggregator.GetEvent<PubSubEvent<ISerialNumberChanged>>().Publish(new InstrumentEvent());
        }

        public void LowerArm() => _eventAggregator.GetEvent<PubSubEvent<IInstrumentArmStatusChangedEvent>>().Publish(new InstrumentEvent());

        #region camera image check

        public void StartImageCheckMeasurement(Guid experimentId)
        {
            _experimentId = experimentId;
            Report("Sample", "Pedestal", CheckImage(ResultKeys.ImageCheck, _recalibratedImage ?? Read<PedestalImageCheckResultsInfo>("ImageCheck")),
                new Dictionary<string, string>());
        }

        public void StartImageRecalibration()
        {
            var image = Read<PedestalImageCheckResultsInfo>("ImageRecalibration");
            var results = CheckImage(ResultKeys.ImageRecalibration, image);
            if (results[ResultKeys.CompletionCode] == "Pass")
            {
                _recalibratedImage = image;
            }
            Report("Sample", "Pedestal", results, new Dictionary<string, string>());
        }

        private static Dictionary<string, string> CheckImage(string resultSetKey, PedestalImageCheckResultsInfo image)
        {
            image.SharpnessLimits = ">= 0.60";
            image.ExposureLimits = "60 - 200";
            image.QualityLimits = "<= 5.00";
            image.EdgeLimits = "2";
            var failures = new List<ImageCheckResultEnum>();
            if (image.BrokenColumn != "None")
                failures.Add(ImageCheckResultEnum.ImageCheckEmptyColumnDetectionFail);
            if (image.NumberOfDetectedHorizontalEdges != 2)
                failures.Add(ImageCheckResultEnum.ImageCheckNumberEdgesFail);
            if (image.GrayscaleBackgroundAverage < 60)
                failures.Add(ImageCheckResultEnum.ImageCheckBackgroundUnderExposed);
            if (image.GrayscaleBackgroundAverage > 200)
                failures.Add(ImageCheckResultEnum.ImageCheckBackgroundOverExposed);
            if (image.GrayscaleBackgroundStdDev > 5)
                failures.Add(ImageCheckResultEnum.ImageCheckBackgroundQualityFail);
            if (image.Sharpness < 0.6)
                failures.Add(ImageCheckResultEnum.ImageCheckSharpnessFail);
            return new Dictionary<string, string>
            {
                { ResultKeys.CompletionCode, failures.Count == 0 ? "Pass" : "Fail" },
                { ResultKeys.CheckResults, failures.SerializeToString() },
                { resultSetKey, image.SerializeToString() }
            };
        }
        #endregion

        #region lamp intensity check

        public void StartIntensityCheckMeasurement(Guid experimentId, string location)
        {
            _experimentId = experimentId;
            var readings = Read<Dictionary<string, DataVector>>("IntensityCheck");
            var results = new Dictionary<string, string>();
            foreach (var limits in BandLimits)
            {
                var spectrum = readings[limits.Key];
                spectrum.Title = limits.Key;
                var peak = spectrum.Y.Max();
                var status = peak >= limits.Value[0] && peak <= limits.Value[1] ? "pass"
                    : peak >= limits.Value[0] * 0.9 && peak <= limits.Value[1] * 1.1 ? "narrowfailure" : "widefailure";
                results.Add(ResultKeys.IntensityBand(location == "Cuvette", limits.Key), new IntensityBandResult
                {
                    Band = limits.Key,
                    PeakIntensity = peak,
                    Limits = $"{limits.Value[0]} - {limits.Value[1]}",
                    PassFailStatus = status,
                    Spectrum = spectrum
                }.SerializeToString());
            }
            Report("Sample", location, results, new Dictionary<string, string>());
        }
        #endregion

        #region performance verification

        /// <summary>
        /// Opens a new run; its readings are the blank's absorbance at each of the five path lengths.
        /// </summary>
        public void StartPVBlankMeasurement(double target260, double target302)
        {
            _experimentId = Guid.NewGuid();
            _pvBlank = Read<List<DataVector>>("PVBlank");
            _pvDeviations = _pvBlank.Select(_ => new List<float>()).ToList();
            Report("Blank", "Pedestal", new Dictionary<string, string> { { ResultKeys.NumMeasurementsComplete, "0" } },
                new Dictionary<string, string>());
        }

        /// <summary>
        /// The readings are a list of samples, each with its absorbance at the five path lengths; the
        /// samples of a run take them in turn. A path length's deviation is that of 260 nm or of
        /// 302 nm from its target, whichever is larger; after ten samples the largest of all grades
        /// the run.
        /// </summary>
        public void StartPVSampleMeasurement(string sampleName, double target260, double target302)
        {
            var readings = Read<List<List<DataVector>>>("PVSample");
            var sample = readings[_pvDeviations[0].Count % readings.Count];
            var spectra = sample.Select((reading, p) => new DataVector
            {
                X = reading.X,
                Y = reading.Y.Select((y, i) => y - _pvBlank[p].Y[i]).ToArray()
            }).ToList();
            for (var p = 0; p < spectra.Count; p++)
            {
                var deviation260 = AbsorbanceAt(spectra[p], 260) - target260;
                var deviation302 = AbsorbanceAt(spectra[p], 302) - target302;
                _pvDeviations[p].Add((float)(Math.Abs(deviation260) >= Math.Abs(deviation302) ? deviation260 : deviation302));
            }
            var count = _pvDeviations[0].Count;
            var largest = _pvDeviations.SelectMany(d => d).Max(d => Math.Abs(d));
            var status = count < 10 ? string.Empty
                : largest <= 0.05 ? "pass" : largest <= 0.08 ? "narrowfailure" : largest <= 0.15 ? "widefailure" : "grossfailure";
            Report("Sample", "Pedestal", new Dictionary<string, string>
            {
                { ResultKeys.PathLengthSpectra, spectra.SerializeToString() },
                { ResultKeys.Deviations, Enumerable.Range(0, spectra.Count).ToDictionary(p => p, p => _pvDeviations[p].ToArray()).SerializeToString() },
                { ResultKeys.NumMeasurementsComplete, count.ToString() },
                { ResultKeys.PassFailStatus, status }
            }, new Dictionary<string, string> { { ResultKeys.SampleName, sampleName } });
        }

        private static double AbsorbanceAt(DataVector spectrum, double wavelength) =>
            spectrum.Y[Array.IndexOf(spectrum.X, spectrum.X.OrderBy(x => Math.Abs(x - wavelength)).First())];
        #endregion

        private T Read<T>(string workflow) => File.ReadAllText(Path.Combine(_readingsFolder, workflow + ".json")).DeserializeFromString<T>();

        /// <summary>
        /// Stamps the results as a measurement of the current run, files it and publishes it later.
        /// </summary>
        private void Report(string measurementType, string location, Dictionary<string, string> results, Dictionary<string, string> workflowArgs)
        {
            workflowArgs.Add(ResultKeys.MeasurementType, measurementType);
            results.Add(ResultKeys.WorkflowArgs, workflowArgs.SerializeToString());
            var measurementTo = new MeasurementTO
            {
                ExperimentId = _experimentId,
                MeasurementType = measurementType,
                DateTime = DateTime.Now.Ticks,
                BenchSerialNumber = ConfigurationData.SerialNumber,
                Location = location,
                Blob = results.SerializeToBytes()
            };
            _dataEngine.Store(measurementTo);
            DataEngineStandIn.PublishLater(_eventAggregator, measurementTo);
        }

        private class InstrumentEvent : IInstrumentArmStatusChangedEvent, ISerialNumberChanged
        {
            public bool IsArmDown => true;

            public bool IsChanged => true;
        }
    }
}
