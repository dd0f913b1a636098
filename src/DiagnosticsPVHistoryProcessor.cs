/*
 * For each non-blank stored measurement, the blob is read into a string dictionary, whose
 * "WorkflowArgs" entry holds a second serialized dictionary. Both feed a
 * PerformanceResultsExtractor that returns the spectrum and its results. Spectra are gathered in a
 * list and paired with their results in a dictionary keyed by the spectrum object.
 * UpdateDataOnExperimentLoaded copies the pairs into the view model, skipping keys it already
 * holds, and copies the analysis and measurement count. CleanUp empties this state. After a
 * history query, the view selects the last sample spectrum.
 */
using System.Collections.Generic;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.ViewObjects;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using Pegasus.Client.Modules.AppBase;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Utilities;

namespace Pegasus.Client.Modules.Diagnostics
{
    /// <summary>
    /// Reloads a performance verification run: one spectrum and one result set per non-blank
    /// measurement, plus the cumulative analysis taken from the last non-blank measurement.
    /// </summary>
    internal class DiagnosticsPVHistoryProcessor :
        AppHistoryProcessorBase<PerformanceSpectralData,
            PerformanceVerificationRunViewModel>
    {
        /// <summary>
        /// Filled in MeasurementTOs order, blanks excluded.
        /// </summary>
        private readonly List<PerformanceSpectralData> _spectralDataList =
            new List<PerformanceSpectralData>();

        /// <summary>
        /// Keys are spectrum instances, so pairing depends on object identity.
        /// </summary>
        private readonly Dictionary<PerformanceSpectralData, PerformanceResultsInfo> _pvSpectraResultsList =
                    new Dictionary<PerformanceSpectralData, PerformanceResultsInfo>();

        /// <summary>
        /// Set through the ref argument of GetAnalysisResults, and stays 0 when there is no
        /// non-blank measurement.
        /// </summary>
        private int _numMeasurements;
        /// <summary>
        /// Stays null when every measurement is a blank.
        /// </summary>
        private Dictionary<int, float[]> _analysisResults;

        public DiagnosticsPVHistoryProcessor()
            : this(CommonServiceLocator.ServiceLocator.Current.GetInstance<IMeasureEngineClient>(),
                  CommonServiceLocator.ServiceLocator.Current.GetInstance<IRegionManager>(),
                  CommonServiceLocator.ServiceLocator.Current.GetInstance<IEventAggregator>(),
                  CommonServiceLocator.ServiceLocator.Current.GetInstance<IDialogService>(),
                  CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataEngineClient>(),
                  CommonServiceLocator.ServiceLocator.Current.GetInstance<ISignatureEngineClient>())
        {
        }

        public DiagnosticsPVHistoryProcessor(IMeasureEngineClient measureEngineClient,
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
            for (var i = 0; i < MeasurementTOs.Count; ++i)
            {
                var result = MeasurementTOs[i];
                if (result.MeasurementType != "Blank")
                {
                    var progressResult = result.Blob.DeserializeFromBytes<Dictionary<string, string>>();
                    // The indexer throws KeyNotFoundException when the blob has no "WorkflowArgs"
                    // entry.
                    var workflowArgs = progressResult["WorkflowArgs"].DeserializeFromString<Dictionary<string, string>>();
                    var extractor = new PerformanceResultsExtractor(progressResult);
                    var spectralData = extractor.GetSpectraData(workflowArgs);
                    // The stored DateTime value is used as a tick count.
                    spectralData.MeasurementTime = new System.DateTime(result.DateTime);
                    _spectralDataList.Add(spectralData);

                    var resultsInfo = extractor.GetResultsInfo();
                    _pvSpectraResultsList.Add(spectralData, resultsInfo);

                    // Analysis results are cumulative, so only the last non-blank entry is read.
                    if (i == MeasurementTOs.FindLastIndex(m => m.MeasurementType != "Blank"))
                    {
                        // Example: for types Blank, Sample, Sample, Blank the last non-blank index
                        // is 2, so only the third entry supplies the analysis.
                        _analysisResults = extractor.GetAnalysisResults(ref _numMeasurements);
                    }
                }
            }
        }

        protected override List<PerformanceSpectralData> GetSpectralDataList()
        {
            return _spectralDataList;
        }

        protected override void UpdateDataOnExperimentLoaded()
        {
            base.UpdateDataOnExperimentLoaded();
            foreach (var item in _pvSpectraResultsList)
            {
                // Keys already present in the view model are skipped, so Add cannot throw when the
                // load runs again over the same spectra.
                if (!ConcreteViewModel.PvSpectraResultsList.ContainsKey(item.Key))
                {
                    ConcreteViewModel.PvSpectraResultsList.Add(item.Key, item.Value);
                }
            }
            // Null when no non-blank measurement was loaded.
            ConcreteViewModel.AnalysisResults = _analysisResults;
            ConcreteViewModel.NumMeasurements = _numMeasurements;
        }


        public override void CleanUp()
        {
            base.CleanUp();
            _spectralDataList.Clear();
            // Both lists and the analysis have to be emptied so that reloading does not stack
            // spectra, hit duplicate keys or keep an earlier analysis.
            _pvSpectraResultsList.Clear();
            _analysisResults = null;
            _numMeasurements = 0;
        }

        public override void HandleHistoryQueryEvent(IMeasurementQueryEvent measurementQueryEvent)
        {
            base.HandleHistoryQueryEvent(measurementQueryEvent);
            // Runs after the base handler, which supplies LastSampleSpectralData.
            ConcreteViewModel.SelectedSpectralData = LastSampleSpectralData;
        }
    }
}
