using System;
using System.Collections.Generic;
using Pegasus.Common.Contracts.Instrument.TransferObjects;

namespace Pegasus.Common.Contracts.Instrument.TransferObjects
{
    /// <summary>
    /// One measurement as the instrument reports it; Blob holds the JSON of its results dictionary.
    /// </summary>
    public class MeasurementTO
    {
        public Guid ExperimentId { get; set; }

        /// <summary>
        /// "Blank" or "Sample".
        /// </summary>
        public string MeasurementType { get; set; }

        /// <summary>
        /// Ticks of the time it was measured.
        /// </summary>
        public long DateTime { get; set; }

        public string BenchSerialNumber { get; set; }

        public string Location { get; set; }

        public byte[] Blob { get; set; }
    }
}

namespace Pegasus.Common.Contracts.MeasureEngine
{
    public interface IInstrumentArmStatusChangedEvent
    {
        bool IsArmDown { get; }
    }

    public interface ISerialNumberChanged
    {
        bool IsChanged { get; }
    }
}

namespace Pegasus.Common.Contracts.DataEngine
{
    /// <summary>
    /// The data engine's answer to a query for the measurements of one experiment, oldest first.
    /// </summary>
    public interface IMeasurementQueryEvent
    {
        Guid ExperimentId { get; }

        List<MeasurementTO> MeasurementTOs { get; }
    }
}
