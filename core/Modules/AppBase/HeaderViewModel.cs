/*
 * Holds the header state shared by the measurement views: the current processor, experiment name,
 * location, sample naming, pass and fail messages, pedestal image and which of the Blank and
 * Measure buttons show. The two commands read the processor only when asked to re-query, so
 * setting AppProcessor or calling UpdateCommands is what refreshes their enabled state.
 * SetHeaderStateForApp resets the header for a newly shown app from the processor's IsLive and
 * IsBlankRequired, so the processor should be assigned before it is called. NextSampleName is
 * derived from NameBase and SampleIndex, whose setters announce its change.
 */
using Pegasus.Client.Core.Infrastructure;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace Pegasus.Client.Modules.AppBase
{
    /// <summary>
    /// The header of the program, one for all views: its buttons act on the processor of the view
    /// on screen.
    /// </summary>
    public class HeaderViewModel : BindableBase
    {
        #region private fields

        /// <summary>
        /// Null until a processor is assigned; while null both commands report that they cannot
        /// execute.
        /// </summary>
        private AppProcessorBase _appProcessor;
        private string _experimentName;
        /// <summary>
        /// Also restored by SetHeaderStateForApp for every app except the intensity check.
        /// </summary>
        private string _location = "Pedestal";
        private string _nameBase = string.Empty;
        private int? _sampleIndex;
        private string _measurementInfo;
        private bool _showPassMessage;
        private bool _showFailMessage;
        private string _passFailMessage;
        private string _pedestalImage;
        private bool _isBlankVisible;
        private bool _isAutoBlankVisible;
        private bool _measureVisibility;
        private bool _isAutoMeasureVisible;
        #endregion

        public HeaderViewModel(IRegionManager regionManager)
        {
            // Execute dereferences AppProcessor directly; the can-execute test, false when the
            // processor is null or declines, is what keeps the button from running without one.
            MeasureCommand = new DelegateCommand(() => AppProcessor.MeasureSample(), () => AppProcessor?.CanMeasureSampleExecute() == true);
            // Ending leaves the view on screen, as navigating elsewhere does.
            EndCommand = new DelegateCommand(() => regionManager.RequestNavigate(Constants.ContentRegion, string.Empty),
                () => AppProcessor != null && !AppProcessor.IsMeasuring);
        }

        #region properties

        public DelegateCommand MeasureCommand { get; }

        public DelegateCommand EndCommand { get; }

        public AppProcessorBase AppProcessor
        {
            get => _appProcessor;
            set
            {
                // Assigned directly rather than through SetProperty, so no change notice is raised
                // for AppProcessor itself; the commands are re-queried so the buttons match the
                // new processor at once.
                _appProcessor = value;
                UpdateCommands();
            }
        }

        public string ExperimentName
        {
            get => _experimentName;
            set => SetProperty(ref _experimentName, value);
        }

        /// <summary>
        /// Cuvette or Pedestal.
        /// </summary>
        public string Location
        {
            get => _location;
            set => SetProperty(ref _location, value);
        }

        public string NameBase
        {
            get => _nameBase;
            set
            {
                // SetProperty notifies only on a real change, but NextSampleName is re-announced
                // on every set; with SampleIndex 2, setting "Run" gives "Run 2".
                SetProperty(ref _nameBase, value);
                RaisePropertyChanged(nameof(NextSampleName));
            }
        }

        public int? SampleIndex
        {
            get => _sampleIndex;
            set
            {
                // Setting null makes NextSampleName fall back to NameBase alone, e.g. "Run" rather
                // than "Run 2".
                SetProperty(ref _sampleIndex, value);
                RaisePropertyChanged(nameof(NextSampleName));
            }
        }

        /// <summary>
        /// The name base and the sample index; only the name base while either is missing.
        /// </summary>
        public string NextSampleName => SampleIndex == null || string.IsNullOrEmpty(NameBase) ? NameBase : $"{NameBase} {SampleIndex}";

        public string MeasurementInfo
        {
            get => _measurementInfo;
            set => SetProperty(ref _measurementInfo, value);
        }

        public bool ShowPassMessage
        {
            get => _showPassMessage;
            set => SetProperty(ref _showPassMessage, value);
        }

        public bool ShowFailMessage
        {
            get => _showFailMessage;
            set => SetProperty(ref _showFailMessage, value);
        }

        public string PassFailMessage
        {
            get => _passFailMessage;
            set => SetProperty(ref _passFailMessage, value);
        }

        /// <summary>
        /// Path of the pedestal image of the last camera check.
        /// </summary>
        public string PedestalImage
        {
            get => _pedestalImage;
            set => SetProperty(ref _pedestalImage, value);
        }

        public bool IsBlankVisible
        {
            get => _isBlankVisible;
            set => SetProperty(ref _isBlankVisible, value);
        }

        public bool IsAutoBlankVisible
        {
            get => _isAutoBlankVisible;
            set => SetProperty(ref _isAutoBlankVisible, value);
        }

        public bool MeasureVisibility
        {
            get => _measureVisibility;
            set => SetProperty(ref _measureVisibility, value);
        }

        public bool IsAutoMeasureVisible
        {
            get => _isAutoMeasureVisible;
            set => SetProperty(ref _isAutoMeasureVisible, value);
        }
        #endregion

        /// <summary>
        /// Shows Blank while the live processor owes one, else Measure, and starts the messages and
        /// sample names again. Only the intensity check measures at a chosen location; the others use the
        /// pedestal.
        /// </summary>
        public void SetHeaderStateForApp(string app)
        {
            var isLive = AppProcessor?.IsLive == true;
            // Blank and Measure are exclusive: a live processor owing a blank shows only the two
            // Blank buttons, a live one that does not shows only the two Measure buttons, and a
            // null or non-live processor shows none.
            IsBlankVisible = IsAutoBlankVisible = isLive && AppProcessor.IsBlankRequired;
            MeasureVisibility = IsAutoMeasureVisible = isLive && !AppProcessor.IsBlankRequired;
            ShowPassMessage = ShowFailMessage = false;
            PedestalImage = null;
            NameBase = string.Empty;
            // With NameBase emptied first, NextSampleName stays empty until a name base is
            // entered, then starts at "<base> 1".
            SampleIndex = 1;
            // The app string must equal "DiagnosticsIntensityCheck" exactly; for that app Location
            // keeps whatever value it had.
            if (app != nameof(Constants.App.DiagnosticsIntensityCheck))
            {
                Location = "Pedestal";
            }
        }

        /// <summary>
        /// The commands do not watch the processor, so this must be called whenever its measuring
        /// state changes for the buttons to enable or disable.
        /// </summary>
        public void UpdateCommands()
        {
            MeasureCommand.RaiseCanExecuteChanged();
            EndCommand.RaiseCanExecuteChanged();
        }
    }
}
