using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CommonServiceLocator;
using Pegasus.Client.App;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;
using Prism.Events;
using Prism.Services.Dialogs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pegasus.Client.Tests
{
    /// <summary>
    /// The program as App joins it, over readings that the test writes, with dialogs recorded.
    /// </summary>
    internal class ProgramRun : IDialogService
    {
        private readonly OneAtATime _uiThread = new OneAtATime();
        private readonly string _readingsFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public ProgramRun()
        {
            Directory.CreateDirectory(_readingsFolder);
            Write("Instrument", new { SerialNumber = "SN-7" });
            GlobalSettings.ShowCleanAndSampleNotification = true;
            SynchronizationContext.SetSynchronizationContext(_uiThread);
            Extensions.CaptureUIThread();
            Program = new Composition(_readingsFolder, this);
        }

        public Composition Program { get; }

        public List<string> Dialogs { get; } = new List<string>();

        public void Write(string workflow, object readings) =>
            File.WriteAllText(Path.Combine(_readingsFolder, workflow + ".json"), readings.SerializeToString());

        public T Navigate<T>(string view)
        {
            Program.Navigate(view);
            return (T)Program.Content;
        }

        /// <summary>
        /// Acts as the UI thread does, then waits until the view on screen has taken the
        /// measurements that the instrument answers.
        /// </summary>
        public void Answered(Action act, int answers = 1)
        {
            var answered = new CountdownEvent(answers);
            Action<MeasurementTO> onAnswer = _ => answered.Signal();
            var measurementEvent = ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<PubSubEvent<MeasurementTO>>();
            measurementEvent.Subscribe(onAnswer);
            lock (_uiThread)
            {
                act();
            }
            Assert.True(answered.Wait(5000), "the instrument did not answer");
            measurementEvent.Unsubscribe(onAnswer);
        }

        public static void Until(Func<bool> shown)
        {
            var waited = Stopwatch.StartNew();
            while (!shown() && waited.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(10);
            }
            Assert.True(shown());
        }

        public void ShowDialog(string name, DialogParameters parameters, Action<IDialogResult> callback)
        {
            Dialogs.Add(parameters.GetValue<string>("message"));
            callback(new DialogResult(ButtonResult.OK));
        }

        /// <summary>
        /// Stands for the UI thread: what the instrument answers runs one at a time, and not while
        /// the test acts.
        /// </summary>
        private class OneAtATime : SynchronizationContext
        {
            public override void Send(SendOrPostCallback d, object state)
            {
                lock (this)
                {
                    d(state);
                }
            }
        }
    }
}
