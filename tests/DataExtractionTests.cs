/*
 * Tests how the result extractors read a dictionary of result strings keyed by ResultKeys. Values
 * that are not plain text are written with SerializeToString, as the instrument results would hold
 * them. Each test also reads a key that is absent, to pin down whether the extractor gives null,
 * false, zero or an empty collection.
 */
using System.Collections.Generic;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;
using Xunit;

namespace Pegasus.Client.Tests
{
    public class DataExtractionTests
    {
        [Fact]
        public void ImageCheckResultsReadPassOnlyFromPassAndTheListedFailures()
        {
            // A "Fail" completion code next to a serialized list of two check results. The list
            // must come back in the same order.
            var failed = new ImageCheckResults(new Dictionary<string, string>
            {
                { ResultKeys.CompletionCode, "Fail" },
                { ResultKeys.CheckResults, new[] { ImageCheckResultEnum.ImageCheckSharpnessFail, ImageCheckResultEnum.BeamsOff }.SerializeToString() }
            });
            // With no keys at all, the results read as not passed and as an empty list rather than
            // an error.
            var empty = new ImageCheckResults(new Dictionary<string, string>());

            Assert.False(failed.CompletionCodePass);
            Assert.Equal(new[] { ImageCheckResultEnum.ImageCheckSharpnessFail, ImageCheckResultEnum.BeamsOff }, failed.CheckResultsEnumList.ToArray());
            Assert.False(empty.CompletionCodePass);
            Assert.Empty(empty.CheckResultsEnumList);
            // A completion code of "Pass" alone is enough to read as passed, with no check-result
            // list present.
            Assert.True(new ImageCheckResults(new Dictionary<string, string> { { ResultKeys.CompletionCode, "Pass" } }).CompletionCodePass);
        }

        [Fact]
        public void ImageCheckExtractorReadsTheResultSetOfItsKey()
        {
            // Only the image recalibration key is filled, so the two extractors below differ only
            // in the key they are given.
            var results = new Dictionary<string, string>
            {
                { ResultKeys.ImageRecalibration, new PedestalImageCheckResultsInfo { NumberOfDetectedHorizontalEdges = 2 }.SerializeToString() }
            };

            // The extractor deserializes the value under its own key, so the edge count of 2 comes
            // straight through.
            Assert.Equal(2, new ImageCheckResultsExtractor(ResultKeys.ImageRecalibration, results).Process().NumberOfDetectedHorizontalEdges);
            // No value is stored under the image-check key here, so Process gives null.
            Assert.Null(new ImageCheckResultsExtractor(ResultKeys.ImageCheck, results).Process());
        }

        [Fact]
        public void IntensityExtractorReadsTheBandsOfItsLocationAndGivesNullForAMissingBand()
        {
            // One UV band with a single-point spectrum (250 nm, 900) and a narrow-failure status.
            var uv = new IntensityBandResult { Band = "UV", PassFailStatus = "narrowfailure", Spectrum = new DataVector { X = new[] { 250.0 }, Y = new[] { 900.0 } } };
            // The key comes from ResultKeys.IntensityBand with true, the same flag the cuvette
            // extractor gets below. The pedestal extractor, built with false, looks under a
            // different key.
            var results = new Dictionary<string, string> { { ResultKeys.IntensityBand(true, "UV"), uv.SerializeToString() } };
            // CurrentMeasurement.DateTime of 42 becomes a MeasurementTime of 42 ticks in the
            // extracted spectrum.
            var cuvette = new IntensityCheckResultsExtractor(true, results) { CurrentMeasurement = new MeasurementTO { DateTime = 42 } };
            var pedestal = new IntensityCheckResultsExtractor(false, results) { CurrentMeasurement = new MeasurementTO() };

            var spectrum = cuvette.ProcessUV();

            Assert.Equal("narrowfailure", spectrum.PassFailStatus);
            Assert.Equal(42, spectrum.MeasurementTime.Ticks);
            // The band's spectrum becomes the one and only spectrum vector, with its Y values
            // kept.
            Assert.Equal(new[] { 900.0 }, Assert.Single(spectrum.SpectrumVectors).Y);
            // Visible and bias bands were never stored, so they give null instead of empty
            // spectra.
            Assert.Null(cuvette.ProcessVisible());
            Assert.Null(cuvette.ProcessBias());
            // GetResultsInfo lists only the bands found, here just UV.
            Assert.Equal("UV", Assert.Single(cuvette.GetResultsInfo().Bands).Band);
            // Through the other location's key the same dictionary yields nothing: null for the
            // band and no bands in the results info.
            Assert.Null(pedestal.ProcessUV());
            Assert.Empty(pedestal.GetResultsInfo().Bands);
        }

        [Fact]
        public void PerformanceExtractorGivesTheCountDeviationsAndSpectraOfASample()
        {
            // A sample result: a count of 3, an empty pass/fail status, three deviations under
            // index 0 and two path-length spectra.
            var sample = new PerformanceResultsExtractor(new Dictionary<string, string>
            {
                { ResultKeys.NumMeasurementsComplete, "3" },
                { ResultKeys.PassFailStatus, "" },
                { ResultKeys.Deviations, new Dictionary<int, float[]> { { 0, new[] { 0.01f, -0.02f, 0.005f } } }.SerializeToString() },
                { ResultKeys.PathLengthSpectra, new List<DataVector> { new DataVector(), new DataVector() }.SerializeToString() }
            });
            var blank = new PerformanceResultsExtractor(new Dictionary<string, string>());
            // Both counts start at -1 so the asserts prove that GetAnalysisResults writes them
            // through ref, even when there is no data.
            var count = -1;
            var blankCount = -1;

            // Returns the deserialized deviations and sets count from the NumMeasurementsComplete
            // string "3".
            var deviations = sample.GetAnalysisResults(ref count);

            Assert.Equal(3, count);
            Assert.Equal(new[] { 0.01f, -0.02f, 0.005f }, deviations[0]);
            Assert.Equal(3, sample.GetResultsInfo().NumMeasurementsComplete);
            // The measurement type "Sample" sets IsSample, and the sample name is copied from this
            // second dictionary. The spectra come from the extractor's own results, giving two
            // vectors.
            var spectra = sample.GetSpectraData(new Dictionary<string, string> { { ResultKeys.MeasurementType, "Sample" }, { ResultKeys.SampleName, "PV Sample 3" } });
            Assert.True(spectra.IsSample);
            Assert.Equal("PV Sample 3", spectra.SampleName);
            Assert.Equal(2, spectra.SpectrumVectors.Count);
            // An empty result set gives an empty deviation dictionary and a count of 0, not -1.
            Assert.Empty(blank.GetAnalysisResults(ref blankCount));
            Assert.Equal(0, blankCount);
            // A blank with no stored path-length spectra gives an empty vector list rather than
            // null.
            Assert.Empty(blank.GetSpectraData(new Dictionary<string, string> { { ResultKeys.MeasurementType, "Blank" } }).SpectrumVectors);
        }
    }
}
