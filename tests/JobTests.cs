/*
 * Runs the whole client through ProgramRun for the camera image check, the lamp intensity check
 * and performance verification. Each test writes the readings that the instrument answers with,
 * navigates to a view and presses Measure in the header. It then checks the banner, the result
 * rows, the charts and the dialogs. Answered waits for each measurement event, and Until polls for
 * up to five seconds wherever a Reload rebuilds the view from stored measurements. Measurements
 * are published on other threads, so a test that checks state before the expected answers arrive
 * would fail at random.
 */
using System.Linq;
using CommonServiceLocator;
using OxyPlot;
using OxyPlot.Series;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Modules.Diagnostics;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Stubs.Instrument;
using Xunit;

namespace Pegasus.Client.Tests
{
    /// <summary>
    /// Each job as the Shell and the header drive it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets a fresh program, its own
        /// temporary readings folder and the serial number SN-7.
        /// </summary>
        private readonly ProgramRun _run = new ProgramRun();

        /// <summary>
        /// Image-check readings, serialized into a workflow file. With the default sharpness of
        /// 0.8, 2 edges pass; a sharpness of 0.4 or 3 edges fail in the tests below.
        /// </summary>
        private static object Image(int edges, double sharpness = 0.8) => new
        {
            BrokenColumn = "None",
            Sharpness = sharpness,
            GrayscaleBackgroundAverage = 120,
            GrayscaleBackgroundStdDev = 2.0,
            NumberOfDetectedHorizontalEdges = edges,
            ImageSource = "pedestal.png"
        };

        /// <summary>
        /// A two-point spectrum: half the peak at 250 nm and the full peak at 260 nm.
        /// </summary>
        private static object Spectrum(double peak) => new { X = new[] { 250.0, 260.0 }, Y = new[] { peak / 2, peak } };

        #region camera image check

        [Fact]
        public void CameraCheckShowsTheFailureThenThePassWithFiveResultRows()
        {
            _run.Write("ImageCheck", Image(2, sharpness: 0.4));
            var camera = _run.Navigate<PedestalImageCheckViewModel>(nameof(PedestalImageCheckView));

            // Answered waits for one measurement to be published, so the asserts below see the
            // finished check.
            _run.Answered(() => _run.Program.Header.MeasureCommand.Execute());

            Assert.True(_run.Program.Header.ShowFailMessage);
            Assert.Equal(Strings.CameraSharpnessFailed, _run.Program.Header.PassFailMessage);
            Assert.False(camera.ShowImageCalibrationButton);
            // The five rows are the broken column, sharpness, background average, background
            // deviation and edge count; doubles appear with two decimals (0.4 gives "0.40").
            Assert.Equal(new[] { "None", "0.40", "120", "2.00", "2" }, camera.ResultsEntries.Select(row => row.Value));
            // Comes from the Instrument readings that the ProgramRun constructor writes.
            Assert.Equal("SN-7", camera.SerialNumber);

            // Rewriting the workflow file changes what the next measurement returns.
            _run.Write("ImageCheck", Image(2));
            _run.Answered(() => _run.Program.Header.MeasureCommand.Execute());

            Assert.True(_run.Program.Header.ShowPassMessage);
            Assert.False(_run.Program.Header.ShowFailMessage);
            Assert.Equal(Strings.CameraImageCheckPassed, _run.Program.Header.PassFailMessage);
            Assert.Equal("0.80", camera.ResultsEntries[1].Value);
            Assert.Equal("pedestal.png", _run.Program.Header.PedestalImage);
        }

        [Fact]
        public void PassingRecalibrationAfterAnEdgeFailureChecksAgainByItself()
        {
            _run.Write("ImageCheck", Image(3));
            _run.Write("ImageRecalibration", Image(2));
            var camera = _run.Navigate<PedestalImageCheckViewModel>(nameof(PedestalImageCheckView));
            _run.Answered(() => _run.Program.Header.MeasureCommand.Execute());
            Assert.Equal(Strings.CameraNumberEdgesFailed, _run.Program.Header.PassFailMessage);
            // Only the edge failure offers recalibration; the sharpness failure above hid the
            // button.
            Assert.True(camera.ShowImageCalibrationButton);
            Assert.True(camera.OptimizeImageCommand.CanExecute());

            // Two answers are awaited: the recalibration itself and the check that follows it
            // without another press.
            _run.Answered(() => camera.OptimizeImageCommand.Execute(), answers: 2);

            Assert.True(_run.Program.Header.ShowPassMessage);
            Assert.Equal(Strings.CameraImageCheckPassed, _run.Program.Header.PassFailMessage);
            // After this, the edge row shows the recalibration's 2 rather than the 3 in the
            // image-check readings, and optimizing is no longer offered.
            Assert.Equal("2", camera.ResultsEntries[4].Value);
            Assert.False(camera.OptimizeImageCommand.CanExecute());
        }

        [Fact]
        public void ReloadedCameraCheckShowsItsResultWithoutRecalibration()
        {
            _run.Write("ImageCheck", Image(3));
            _run.Navigate<PedestalImageCheckViewModel>(nameof(PedestalImageCheckView));
            _run.Answered(() => _run.Program.Header.MeasureCommand.Execute());

            _run.Program.Reload();
            var camera = (PedestalImageCheckViewModel)_run.Program.Content;

            // After Reload the results arrive asynchronously, so this polls until both the banner
            // and all five rows are shown.
            ProgramRun.Until(() => _run.Program.Header.PassFailMessage == Strings.CameraNumberEdgesFailed && camera.ResultsEntries.Count == 5);
            Assert.Equal("3", camera.ResultsEntries[4].Value);
            // A reloaded check shows its stored result but offers neither recalibration nor a new
            // measurement.
            Assert.False(camera.ShowImageCalibrationButton);
            Assert.False(_run.Program.Header.MeasureVisibility);
        }
        #endregion

        #region lamp intensity check

        [Fact]
        public void IntensityCheckShowsTheBandsItsChartAndANarrowFailure()
        {
            // With these peaks, UV at 950 reads as a narrow failure while visible at 3000 and bias
            // at 100 pass.
            _run.Write("IntensityCheck", new { UV = Spectrum(950), Visible = Spectrum(3000), Bias = Spectrum(100) });
            var intensity = _run.Navigate<IntensityCheckViewModel>(nameof(IntensityCheckView));
            _run.Program.Header.Location = "Cuvette";

            _run.Answered(() => _run.Program.Header.MeasureCommand.Execute());

            Assert.Equal(new[] { "narrowfailure", "pass", "pass" }, intensity.SpectralDataList.Select(band => band.PassFailStatus));
            Assert.Equal(Strings.PerformanceNarrowFailureMessage, _run.Program.Header.PassFailMessage);
            Assert.True(_run.Program.Header.ShowFailMessage);
            // Three bands are measured but only two lines are charted by default; bias is the one
            // left out, as the asserts below show.
            Assert.Equal(OxyColor.FromRgb(0, 158, 0), ((LineSeries)intensity.ChartViewModel.ViewModel.Series.Single(s => s.Title == "UV")).Color);
            Assert.Equal(2, intensity.ChartViewModel.ViewModel.Series.Count);

            // Bias is turned on and UV and visible off; the attempt to turn bias off is then
            // ignored, leaving Bias as the only charted line.
            intensity.IsBiasChecked = true;
            intensity.IsUvChecked = false;
            intensity.IsVisibleChecked = false;
            intensity.IsBiasChecked = false;
            Assert.True(intensity.IsBiasChecked);
            Assert.Equal("Bias", intensity.ChartViewModel.ViewModel.Series.Single().Title);

            // A new measurement puts the checkboxes back to UV and visible, with bias off.
            _run.Answered(() => _run.Program.Header.MeasureCommand.Execute());

            Assert.True(intensity.IsUvChecked && intensity.IsVisibleChecked);
            Assert.False(intensity.IsBiasChecked);
            Assert.Equal(2, intensity.ChartViewModel.ViewModel.Series.Count);
        }

        [Fact]
        public void ReloadedIntensityCheckRestoresItsLocationAndSpectra()
        {
            // A UV peak of 2000 passes, unlike the 950 above, so the banner below is the pass
            // message.
            _run.Write("IntensityCheck", new { UV = Spectrum(2000), Visible = Spectrum(3000), Bias = Spectrum(100) });
            _run.Navigate<IntensityCheckViewModel>(nameof(IntensityCheckView));
            _run.Program.Header.Location = "Cuvette";
            _run.Answered(() => _run.Program.Header.MeasureCommand.Execute());
            // The location is changed after the measurement so the reload can show that it comes
            // back from the stored result.
            _run.Program.Header.Location = "Pedestal";

            _run.Program.Reload();
            var intensity = (IntensityCheckViewModel)_run.Program.Content;

            // The checkboxes become enabled once the reloaded data is in place, which makes this a
            // signal that loading has finished.
            ProgramRun.Until(() => intensity.AllCheckboxesEnabled);
            Assert.Equal("Cuvette", _run.Program.Header.Location);
            Assert.Equal(3, intensity.SpectralDataList.Count);
            Assert.Equal(3, intensity.Results.Bands.Count);
            Assert.Equal(Strings.PerformancePassMessage, _run.Program.Header.PassFailMessage);
            Assert.Equal(2, intensity.ChartViewModel.ViewModel.Series.Count);
        }
        #endregion

        #region performance verification

        /// <summary>
        /// Writes five blank spectra and sample spectra, sets the targets 2.0 at 260 nm and 0.95 at
        /// 302 nm, and starts the run. A deviation of 0.01 gives a 260 nm reading of 2.02, which
        /// the run reports as a pass; 0.06 gives 2.07, which it reports as a narrow failure.
        /// </summary>
        private PerformanceVerificationRunViewModel StartPv(double deviation)
        {
            var blank = Enumerable.Repeat(new { X = new[] { 260.0, 302.0 }, Y = new[] { 0.01, 0.01 } }, 5);
            var sample = Enumerable.Repeat(new { X = new[] { 260.0, 302.0 }, Y = new[] { 2.01 + deviation, 0.96 } }, 5);
            _run.Write("PVBlank", blank);
            _run.Write("PVSample", new[] { sample });
            var home = _run.Navigate<PerformanceVerificationHomeViewModel>(nameof(PerformanceVerificationHomeView));
            home.Target260Str = "2.0";
            home.Target302Str = "0.95";
            home.StartToRunCommand.Execute();
            return (PerformanceVerificationRunViewModel)_run.Program.Content;
        }

        /// <summary>
        /// Eleven measurements: the blank first, then ten samples.
        /// </summary>
        private void MeasureTen()
        {
            for (var i = 0; i < 11; i++)
            {
                _run.Answered(() => _run.Program.Header.MeasureCommand.Execute());
            }
        }

        [Fact]
        public void TargetsEnableTheRunOnlyWhenBothAreInRangeAndReachTheRun()
        {
            var home = _run.Navigate<PerformanceVerificationHomeViewModel>(nameof(PerformanceVerificationHomeView));
            home.Target260Str = "2.0";
            // One target alone is not enough; 5 at 302 nm is refused while 0.95 is accepted, and
            // clearing the 260 nm text disables the run again.
            Assert.False(home.StartToRunCommand.CanExecute());
            home.Target302Str = "5";
            Assert.False(home.StartToRunCommand.CanExecute());
            home.Target302Str = "0.95";
            Assert.True(home.StartToRunCommand.CanExecute());
            home.Target260Str = "";
            Assert.False(home.StartToRunCommand.CanExecute());
            home.Target260Str = "2.0";

            home.StartToRunCommand.Execute();

            var pv = (PerformanceVerificationRunViewModel)_run.Program.Content;
            // The target strings reach the run as doubles, and the header then asks for a blank.
            Assert.Equal(2.0, pv.TargetValues.Target260);
            Assert.Equal(0.95, pv.TargetValues.Target302);
            Assert.True(_run.Program.Header.IsBlankVisible);
        }

        [Fact]
        public void RunTakesABlankAndTenSamplesThenRefusesMore()
        {
            var pv = StartPv(0.01);

            // The first measurement is the blank, after which the header names the first sample.
            _run.Answered(() => _run.Program.Header.MeasureCommand.Execute());
            Assert.Equal("PV Sample 1", _run.Program.Header.NextSampleName);
            Assert.True(_run.Program.Header.MeasureVisibility);
            // Lowering the arm also starts a measurement, which takes sample 1.
            _run.Answered(() => _run.Program.Instrument.LowerArm());
            Assert.Equal("PV Sample 2", _run.Program.Header.NextSampleName);
            Assert.Equal(5, pv.SpectrogramPlotModel.ViewModel.Series.Count);
            // Nine more samples bring the run to ten.
            for (var i = 0; i < 9; i++)
            {
                _run.Answered(() => _run.Program.Header.MeasureCommand.Execute());
            }

            Assert.Equal(10, pv.PvSpectraResultsList.Count);
            Assert.Equal("pass", pv.ResultsInfo.PassFailStatus);
            Assert.Equal(Strings.PerformancePassMessage, _run.Program.Header.PassFailMessage);
            Assert.Equal(5, pv.PerformanceCurveModel.Series.Count);
            Assert.Equal(10, ((ScatterSeries)pv.PerformanceCurveModel.Series[0]).Points.Count);
            // One dialog per sample; ProgramRun turns these notifications on and answers each with
            // OK.
            Assert.Equal(10, _run.Dialogs.Count);
            Assert.Contains("PV Sample 10", _run.Dialogs.Last());
            Assert.False(_run.Program.Header.MeasureVisibility);

            // No answer is awaited here: the command can still execute, but an eleventh sample is
            // not added.
            _run.Program.Header.MeasureCommand.Execute();
            _run.Program.Instrument.LowerArm();
            Assert.True(_run.Program.Header.MeasureCommand.CanExecute());
            Assert.Equal(10, pv.PvSpectraResultsList.Count);
        }

        [Fact]
        public void ReloadedRunShowsItsSamplesDeviationsAndBanner()
        {
            // A deviation of 0.06 makes the reloaded banner the narrow-failure message.
            StartPv(0.06);
            MeasureTen();

            _run.Program.Reload();
            var pv = (PerformanceVerificationRunViewModel)_run.Program.Content;

            // The last sample becomes selected once the reload has finished.
            ProgramRun.Until(() => pv.SelectedSpectralData != null);
            Assert.Equal(10, pv.PvSpectraResultsList.Count);
            Assert.Equal("PV Sample 10", pv.SelectedSpectralData.SampleName);
            Assert.Equal(10, pv.ResultsInfo.NumMeasurementsComplete);
            Assert.Equal(Strings.PerformanceNarrowFailureMessage, _run.Program.Header.PassFailMessage);
            Assert.Equal(5, pv.PerformanceCurveModel.Series.Count);
            Assert.Equal(5, pv.SpectrogramPlotModel.ViewModel.Series.Count);
        }

        [Fact]
        public void ReloadedRunEndingInABlankShowsTheDeviationsOfItsLastSample()
        {
            StartPv(0.01);
            for (var i = 0; i < 3; i++)
            {
                _run.Answered(() => _run.Program.Header.MeasureCommand.Execute());
            }
            // Stores a trailing blank in the current experiment directly in the data engine,
            // without going through the instrument.
            ServiceLocator.Current.GetInstance<DataEngineStandIn>().Store(new MeasurementTO
            {
                ExperimentId = _run.Program.Header.AppProcessor.ExperimentId,
                MeasurementType = "Blank",
                Location = "Pedestal"
            });

            _run.Program.Reload();
            var pv = (PerformanceVerificationRunViewModel)_run.Program.Content;

            ProgramRun.Until(() => pv.SelectedSpectralData != null);
            // The three measurements were a blank and two samples, so the run counts 2 samples,
            // and the trailing blank does not clear their deviation points.
            Assert.Equal(2, pv.NumMeasurements);
            Assert.Equal(2, ((ScatterSeries)pv.PerformanceCurveModel.Series[0]).Points.Count);
        }
        #endregion
    }
}
