// Stand-ins for the data engine (a server) and the signature engine (a sign-in service), which are
// not rebuilt here: the data engine keeps measurements in memory and answers a query later by
// publishing an IMeasurementQueryEvent; the signature engine does nothing, as nothing calls it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Messaging;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Prism.Events;

namespace Pegasus.Stubs.Instrument
{
    public class DataEngineStandIn : IDataEngineClient
    {
        private readonly List<MeasurementTO> _measurements = new List<MeasurementTO>();
        private readonly IEventAggregator _eventAggregator;

        public DataEngineStandIn(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void Store(MeasurementTO measurementTo)
        {
            lock (_measurements)
            {
                _measurements.Add(measurementTo);
            }
        }

        public void QueryMeasurements(Guid experimentId)
        {
            lock (_measurements)
            {
                PublishLater<IMeasurementQueryEvent>(_eventAggregator,
                    new MeasurementQueryEvent(experimentId, _measurements.Where(m => m.ExperimentId == experimentId).ToList()));
            }
        }

        /// <summary>
        /// Publishes after the caller has returned, on the UI thread when the program has one.
        /// </summary>
        internal static void PublishLater<T>(IEventAggregator eventAggregator, T payload) =>
            Task.Run(() => Extensions.RunOnUI(() => eventAggregator.GetEvent<PubSubEvent<T>>().Publish(payload)));

        private class MeasurementQueryEvent : IMeasurementQueryEvent
        {
            public MeasurementQueryEvent(Guid experimentId, List<MeasurementTO> measurementTos)
            {
                ExperimentId = experimentId;
                MeasurementTOs = measurementTos;
            }

            public Guid ExperimentId { get; }

            public List<MeasurementTO> MeasurementTOs { get; }
        }
    }

    public class SignatureEngineStandIn : ISignatureEngineClient
    {
    }
}
