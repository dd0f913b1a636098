using System;

namespace Pegasus.Client.Core.Messaging
{
    /// <summary>
    /// Starts the instrument's workflows; each measurement arrives later as a published MeasurementTO.
    /// </summary>
    public interface IMeasureEngineClient
    {
        void StartImageCheckMeasurement(Guid experimentId);

        void StartImageRecalibration();

        void StartIntensityCheckMeasurement(Guid experimentId, string location);

        /// <summary>
        /// Opens a new performance verification run.
        /// </summary>
        void StartPVBlankMeasurement(double target260, double target302);

        void StartPVSampleMeasurement(string sampleName, double target260, double target302);
    }

    /// <summary>
    /// Stored measurements; the answer to a query arrives as a published IMeasurementQueryEvent.
    /// </summary>
    public interface IDataEngineClient
    {
        void QueryMeasurements(Guid experimentId);
    }

    public interface ISignatureEngineClient
    {
    }
}
