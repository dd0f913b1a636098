using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Pegasus.Client.Core.CommonUI.PlotHelper;
using Pegasus.Client.Core.CommonUI.PlotView;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Core.ViewObjects;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Core.CommonUI.PlotView
{
    /// <summary>
    /// A spectrum plot: wavelength on Axes[0], value on Axes[1].
    /// </summary>
    public class SpectralView : BindableBase
    {
        private bool _crossHairsEnabled;

        public SpectralView()
        {
            ViewModel.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, Key = "x" });
            ViewModel.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Key = "y" });
        }

        public PlotModel ViewModel { get; } = new PlotModel();

        public bool CrossHairsEnabled
        {
            get => _crossHairsEnabled;
            set => SetProperty(ref _crossHairsEnabled, value);
        }

        public void AddSeries(Series series, OxyColor colour)
        {
            if (series is LineSeries lineSeries)
            {
                lineSeries.Color = colour;
            }
            ViewModel.Series.Add(series);
        }
    }
}

namespace Pegasus.Client.Core.CommonUI.ViewModel
{
    /// <summary>
    /// Plots the spectra of the selected rows of a measurement list.
    /// </summary>
    public class ChartViewModel : BindableBase
    {
        private readonly Func<IEnumerable<SpectralDataInfo>> _spectralDataList;
        private readonly SpectralView _spectralView = new SpectralView();
        private IList<Guid> _selectedSpectralRowIds = new List<Guid>();

        public ChartViewModel(Func<IEnumerable<SpectralDataInfo>> spectralDataList)
        {
            _spectralDataList = spectralDataList;
        }

        /// <summary>
        /// In diagnostic mode the caller colours the series; otherwise they take the chart colours
        /// in turn.
        /// </summary>
        public bool IsDiagnosticMode { get; set; }

        public PlotModel ViewModel => _spectralView.ViewModel;

        /// <summary>
        /// Setting it redraws one line series per spectrum of each selected row, in the order of
        /// the ids.
        /// </summary>
        public IList<Guid> SelectedSpectralRowIds
        {
            get => _selectedSpectralRowIds;
            set
            {
                SetProperty(ref _selectedSpectralRowIds, value);
                ViewModel.Series.Clear();
                var vectors = value.Select(id => _spectralDataList().FirstOrDefault(data => data?.Id == id))
                    .Where(data => data != null)
                    .SelectMany(data => data.SpectrumVectors)
                    .ToList();
                for (var k = 0; k < vectors.Count; k++)
                {
                    var colour = IsDiagnosticMode ? OxyColors.Automatic : ChartConstants.SeriesOxyColors[k % ChartConstants.SeriesOxyColors.Length];
                    _spectralView.AddSeries(PlotModelHelper.GetLineSeriesFromDataVector(colour, vectors[k], ViewModel.Axes[0], ViewModel.Axes[1]), colour);
                }
                ViewModel.InvalidatePlot(true);
            }
        }
    }
}

namespace Pegasus.Client.Core.CommonUI.PlotHelper
{
    public static class ChartConstants
    {
        public static readonly OxyColor[] SeriesOxyColors =
        {
            OxyColors.RoyalBlue,
            OxyColors.OrangeRed,
            OxyColors.ForestGreen,
            OxyColors.DarkViolet,
            OxyColors.Goldenrod,
            OxyColors.Teal
        };
    }

    public static class PlotModelHelper
    {
        public static LineSeries GetLineSeriesFromDataVector(OxyColor colour, ViewObjects.DataVector vector, Axis xAxis, Axis yAxis)
        {
            var series = new LineSeries { Color = colour, Title = vector.Title, XAxisKey = xAxis.Key, YAxisKey = yAxis.Key };
            series.Points.AddRange(vector.X.Zip(vector.Y, (x, y) => new DataPoint(x, y)));
            return series;
        }

        /// <summary>
        /// The deviations of the first count samples at one path length, against the sample number
        /// from 1.
        /// </summary>
        public static ScatterSeries GetDeviationScatterSeries(int pathLength, float[] deviations, int count)
        {
            var series = new ScatterSeries
            {
                MarkerType = MarkerType.Circle,
                MarkerFill = ChartConstants.SeriesOxyColors[pathLength % ChartConstants.SeriesOxyColors.Length]
            };
            series.Points.AddRange(deviations.Take(count).Select((deviation, i) => new ScatterPoint(i + 1, deviation)));
            return series;
        }
    }

    public static class ChartObjectFactory
    {
        /// <summary>
        /// Makes each axis of the model redraw the plot when it is zoomed or panned; attached once.
        /// </summary>
        public static void AxisChangedDelegate(PlotModel model)
        {
#pragma warning disable CS0618
            foreach (var axis in model.Axes)
            {
                axis.AxisChanged -= OnAxisChanged;
                axis.AxisChanged += OnAxisChanged;
            }
#pragma warning restore CS0618
        }

        private static void OnAxisChanged(object sender, AxisChangedEventArgs e) => ((Axis)sender).PlotModel?.InvalidatePlot(false);
    }
}

namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    public static class DialogServiceExtensions
    {
        /// <summary>
        /// Asks the user to clean the pedestal and load the next sample, unless the notification is
        /// switched off; completes when the dialog closes.
        /// </summary>
        public static Task ShowCleanAndSampleDialogAsync(this IDialogService dialogService, string nextSampleName)
        {
            var closed = new TaskCompletionSource<bool>();
            if (!GlobalSettings.ShowCleanAndSampleNotification)
            {
                closed.SetResult(false);
                return closed.Task;
            }
            var parameters = new DialogParameters { { "message", string.Format(Strings.CleanAndSampleMessage, nextSampleName) } };
            dialogService.ShowDialog("CleanAndSample", parameters, result => closed.TrySetResult(result.Result == ButtonResult.OK));
            return closed.Task;
        }
    }
}
