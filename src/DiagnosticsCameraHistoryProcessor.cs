/*
 * Reloads a stored camera image check into the image check view. The first stored measurement's
 * blob becomes a string dictionary, its timestamp becomes a single spectral entry, and both an
 * extracted results summary and an ImageCheckResults are built from that dictionary.
 * ProcessAnalysisResult has to run before UpdatePlotViewsOnDataLoaded, because the latter reads
 * _progressResult and _imageCheckResults, which only the former assigns. On load, the failure
 * category is the first enum value found among the recorded check results.
 */
using System.Collections.Generic;
using System.Linq;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.ViewObjects;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using Pegasus.Client.Modules.AppBase;
using Pegasus.Common.Utilities;

namespace Pegasus.Client.Modules.Diagnostics
{
    public class DiagnosticsCameraHistoryProcessor :
        AppHistoryProcessorBase<SpectralDataInfo, PedestalImageCheckViewModel>
    {
        /// <summary>
        /// Progress dictionary read from the stored blob and kept so that
        /// UpdatePlotViewsOnDataLoaded can build the results summary again.
        /// </summary>
        private Dictionary<string, string> _progressResult;
        private ImageCheckResults _imageCheckResults;

        /// <summary>
        /// Assigned only when a recorded result matches an enum value; otherwise it keeps its
        /// previous value.
        /// </summary>
        public ImageCheckResultEnum ImageCheckResultCategory { get; private set; }

        public PedestalImageCheckResultsInfo ResultsInfo { get; private set; }

        public DiagnosticsCameraHistoryProcessor()
            : this(CommonServiceLocator.ServiceLocator.Current.GetInstance<IMeasureEngineClient>(),
                   CommonServiceLocator.ServiceLocator.Current.GetInstance<IRegionManager>(),
                   CommonServiceLocator.ServiceLocator.Current.GetInstance<IEventAggregator>(),
                   CommonServiceLocator.ServiceLocator.Current.GetInstance<IDialogService>(),
                   CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataEngineClient>(),
                   CommonServiceLocator.ServiceLocator.Current.GetInstance<ISignatureEngineClient>())
        {
        }

        /// <summary>
        /// Starts true and becomes the check's completion-code outcome once a load finishes.
        /// </summary>
        public bool ImageCheckSuccess { get; private set; } = true;

        public DiagnosticsCameraHistoryProcessor(IMeasureEngineClient measureEngineClient,
                                        IRegionManager regionManager,
                                        IEventAggregator eventAggregator,
                                        IDialogService dialogService,
                                        IDataEngineClient dataEngineClient,
                                        ISignatureEngineClient signatureEngineClient)
            : base(measureEngineClient,
                regionManager,
                eventAggregator,
                dialogService,
                dataEngineClient,
                signatureEngineClient)
        {
        }

        protected override void ProcessAnalysisResult()
        {
            base.ProcessAnalysisResult();
            // First() throws InvalidOperationException when no measurement was loaded, and any
            // measurement after the first is ignored.
            var result = MeasurementTOs.First();
            _progressResult = result.Blob.DeserializeFromBytes<Dictionary<string, string>>();
            // The stored DateTime value is used as a tick count.
            ViewModel.SpectralDataList.Add(new SpectralDataInfo { MeasurementTime = new System.DateTime(result.DateTime) });
            var extractor = new ImageCheckResultsExtractor("PcModeDiagnosticsImageCheck", _progressResult);
            ResultsInfo = extractor.Process();
            _imageCheckResults = new ImageCheckResults(_progressResult);
        }

        protected override void UpdatePlotViewsOnDataLoaded()
        {
            base.UpdatePlotViewsOnDataLoaded();
            // Pass or fail comes from the completion code and not from the list of check results.
            ImageCheckSuccess = _imageCheckResults.CompletionCodePass;
            var extractor = new ImageCheckResultsExtractor("PcModeDiagnosticsImageCheck",
                _progressResult);
            ResultsInfo = extractor.Process();
            // Enum.GetValues returns values sorted by their binary value, so the lowest recorded
            // value wins: a list holding values 3 and 1 gives category 1.
            foreach (var enumElement in System.Enum.GetValues(typeof(ImageCheckResultEnum)))
            {
                if (_imageCheckResults.CheckResultsEnumList.Contains((ImageCheckResultEnum)enumElement))
                {
                    ImageCheckResultCategory = (ImageCheckResultEnum)enumElement;
                    break;
                }
            }
        }

        protected override List<SpectralDataInfo> GetSpectralDataList()
        {
            // Returns a new entry stamped with the current time, not the stored time set in
            // ProcessAnalysisResult.
            return new List<SpectralDataInfo> { new SpectralDataInfo { MeasurementTime = System.DateTime.Now } };
        }
    }
}
