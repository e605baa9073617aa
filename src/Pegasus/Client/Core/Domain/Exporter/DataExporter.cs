/*
 * Exports a batch of experiments on a background task. Export stores the callback and starts
 * DoExport, which passes each experiment to a single ExperimentExporter and waits for that
 * experiment's files before moving on. CancelExport signals the shared token, which stops the loop
 * between experiments and ends any wait in progress. The callback runs on the task once the loop
 * ends, whether the batch finished or was cancelled.
 */
using Pegasus.Common.Contracts.DataEngine;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Pegasus.Client.Core.Domain.Exporter
{
    public class DataExporter
    {
        private Task _exportTask;
        private CancellationTokenSource _cancellationTokenSource;
        private Action _callback;
        private string _localPath;

#region Properties
        public string LocalPath
        {
            get { return _localPath; }
            set { _localPath = value; }
        }

        public List<ExperimentDetails> Experiments { get; set; }

        public bool ExportMeasurementData { get; set; }

        public bool ExportSpectrumData { get; set; }

#endregion

#region Public Method
        // Export experiments.
        public void Export(Action callback)
        {
            _callback = callback;
            // With no experiment list, this returns without starting a task or running the
            // callback, and no token source is created, so CancelExport depends on an earlier call
            // having made one.
            if (Experiments == null)
            {
                return;
            }

            _cancellationTokenSource = new CancellationTokenSource();
            // Passing the token to StartNew only keeps the task from starting if it is already
            // cancelled. After that, DoExport checks the token itself.
            _exportTask = Task.Factory.StartNew(DoExport, _cancellationTokenSource.Token);
        }

        public void CancelExport()
        {
            _cancellationTokenSource.Cancel(false);
        }

        // Export experiments.
        private void DoExport()
        {
            // One exporter serves the whole batch, because WaitForComplete empties its list after
            // each experiment.
            ExperimentExporter exporter = new ExperimentExporter() { FilePath = _localPath };

            foreach (ExperimentDetails experiment in Experiments)
            {
                if (_cancellationTokenSource.IsCancellationRequested)
                {
                    break;
                }

                exporter.SaveExperiment(experiment);
                // Blocks until every format exporter started for this experiment has finished or
                // the token is cancelled.
                exporter.WaitForComplete(_cancellationTokenSource.Token);
            }

            // Runs after a cancel as well as after normal completion.
            _callback.Invoke();
        }
#endregion
    }
}
