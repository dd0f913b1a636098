/*
 * Reloads a stored intensity check. The first stored measurement's blob is read into a string
 * dictionary and passed to an IntensityCheckResultsExtractor, which yields up to three spectra
 * (UV, visible, bias) and a results summary. The extractor runs in cuvette mode only when the
 * header location is exactly "Cuvette". GetSpectralDataList returns the list that
 * ProcessAnalysisResult built, so it is null before that method has run. After the experiment
 * loads, the view model refreshes its header.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Client.Modules.AppBase;
using Pegasus.Common.Utilities;

namespace Pegasus.Client.Modules.Diagnostics
{
    public class DiagnosticsIntensityCheckHistoryProcessor :
        AppHistoryProcessorBase<IntensityCheckSpectralData, IntensityCheckViewModel>
    {
        private List<IntensityCheckSpectralData> _spectralDataList;

        public DiagnosticsIntensityCheckHistoryProcessor()
            : this(CommonServiceLocator.ServiceLocator.Current.GetInstance<IMeasureEngineClient>(),
                  CommonServiceLocator.ServiceLocator.Current.GetInstance<IRegionManager>(),
                  CommonServiceLocator.ServiceLocator.Current.GetInstance<IEventAggregator>(),
                  CommonServiceLocator.ServiceLocator.Current.GetInstance<IDialogService>(),
                  CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataEngineClient>(),
                  CommonServiceLocator.ServiceLocator.Current.GetInstance<ISignatureEngineClient>())
        {
        }

        public DiagnosticsIntensityCheckHistoryProcessor(IMeasureEngineClient measureEngineClient,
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
            // First() throws InvalidOperationException when no measurement was loaded, so
            // FirstOrDefault below always sees the same element.
            var progressResult = MeasurementTOs.First().Blob.DeserializeFromBytes<Dictionary<string, string>>();

            // Comparison is exact and case-sensitive: any other location string passes false.
            var extractor = new IntensityCheckResultsExtractor(HeaderViewModel.Location == "Cuvette", progressResult)
            {
                CurrentMeasurement = MeasurementTOs.FirstOrDefault()
            };

            _spectralDataList = new List<IntensityCheckSpectralData>();

            // The extractor may return null for any of the three spectra.
            var uv = extractor.ProcessUV();
            var visible = extractor.ProcessVisible();
            var bias = extractor.ProcessBias();

            // Null spectra are skipped, so the list holds zero to three entries, always in UV,
            // visible, bias order.
            if (uv != null)
            {
                _spectralDataList.Add(uv);
            }
            if (visible != null)
            {
                _spectralDataList.Add(visible);
            }
            if (bias != null)
            {
                _spectralDataList.Add(bias);
            }
            // The results summary goes straight to the view model rather than through the spectral
            // list.
            ConcreteViewModel.Results = extractor.GetResultsInfo();
        }

        protected override List<IntensityCheckSpectralData> GetSpectralDataList()
        {
            // Returns the same list instance that ProcessAnalysisResult replaces on each run.
            return _spectralDataList;
        }

        protected override void UpdateMenuStateOnExperimentLoaded()
        {
            base.UpdateMenuStateOnExperimentLoaded();
            // Runs after the base menu update, so the header reflects the reloaded results.
            ConcreteViewModel.UpdateHeaderAfterMeasure();
        }
    }
}
