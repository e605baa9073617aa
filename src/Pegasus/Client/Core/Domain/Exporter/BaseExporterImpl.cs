/*
 * Base class for exporters that ask the data engine for one export type and write the returned
 * lines to a file. The constructor resolves the engine client and the event aggregator, then
 * subscribes to IExportedEvent on a background thread. Export sends a request tagged with this
 * instance's CorrelationId. When the matching event arrives, the subclass's
 * HandleIExportedEventProcess writes the file and Completed is then set, which lets the polling
 * WaiteForResponse return. FilePath and Filename must be set before Export, and subclasses call
 * InitializeFile before WriteResultsToFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Extensions.Logging;
using NServiceKit.Text;
using Prism.Events;
using Pegasus.Backend.Engines.AnalysisEngine;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.Domain.DataShuffle;
using Pegasus.Common.Constants;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument;
using Pegasus.Common.Utilities;
using CommonServiceLocator;

namespace Pegasus.Client.Core.Domain.Exporter
{
    public abstract class BaseExporterImpl : IBaseExporter
    {
        /// <summary>
        /// Set on the event thread and polled by WaiteForResponse. It is never reset, so each
        /// instance handles exactly one export.
        /// </summary>
        protected bool Completed = false;
        /// <summary>
        /// Built by InitializeFile from FilePath and Filename. WriteResultsToFile writes to this
        /// path, so InitializeFile has to run first.
        /// </summary>
        protected string FullFilename;
        protected IDataEngineClient DataEngineClient;
        protected IEventAggregator EventAggregator;
        /// <summary>
        /// A new Guid for each instance. The handler ignores events carrying any other id, so
        /// several exporters can share one event stream.
        /// </summary>
        protected Guid CorrelationId;
        internal readonly ILogger Logger;

        /// <summary>
        /// Each subclass builds the stored name in its setter, for example by adding a timestamp
        /// and an extension.
        /// </summary>
        public abstract String Filename { protected get; set; }
        public abstract string ExportType { get; }
        public String FilePath { get; set; }
        public String ExperimentId { get; set; }
        public String ApplicationType { protected get; set; }
        public String ApplicationMajorType { protected get; set; }

        protected BaseExporterImpl()
        {
            Logger = CommonLogger.GetCurrent(GetType().Name);
            CorrelationId = Guid.NewGuid();
            // Both services are used directly by RegisterExportedEvent, called just below, and by
            // Export, so both must be registered.
            DataEngineClient = ServiceLocator.Current.TryResolve<IDataEngineClient>();
            EventAggregator = ServiceLocator.Current.TryResolve<IEventAggregator>();
            // Subscribing in the constructor means a handler is already listening before Export
            // sends the request.
            RegisterExportedEvent();
        }

        public virtual void Export()
        {
            // Both the folder and the file name are needed later by InitializeFile, so missing
            // values are rejected before any request goes out.
            if (FilePath == null)
            {
                throw new InvalidOperationException("FilePath not initialized.");
            }

            if (Filename == null)
            {
                throw new InvalidOperationException("FullFilename not initialized.");
            }

            // This call only sends the request. The result comes back later through
            // IExportedEvent, so callers follow it with WaiteForResponse.
            DataEngineClient.Export(new ExportDataParameter()
            {
                CorrelationId = CorrelationId,
                ExperimentId = ExperimentId,
                ExportTypes = new List<string> { ExportType },
                ApplicationMajorType = ApplicationMajorType,
                ApplicationType = ApplicationType
            });
        }

        protected abstract void HandleIExportedEventProcess(IExportedEvent exportedEvent);

        protected virtual void RegisterExportedEvent()
        {
            // BackgroundThread makes the handler run on a pool thread instead of the publisher's
            // thread.
            EventAggregator.GetEvent<PubSubEvent<IExportedEvent>>().Subscribe(HandleIExportedEvent, ThreadOption.BackgroundThread);
        }

        private void HandleIExportedEvent(IExportedEvent exportedEvent)
        {
            try
            {
                // This early return skips the Completed assignment below, so only the event that
                // matches this request ends the wait.
                if (exportedEvent.CorrelationId != CorrelationId)
                {
                    return;
                }

                HandleIExportedEventProcess(exportedEvent);
            }
            catch (Exception ex)
            {
                // Exceptions from the subclass are logged and swallowed. Completed is still set
                // below, so a failed write does not leave the waiter polling forever.
                Logger.LogError("[ExportMeasurement] Handle Exported Event failed. " + ex.Message);
            }

            Completed = true;
        }

        /// <summary>
        /// Checks every 100 ms until the matching event has been handled or the token is cancelled.
        /// It returns in either case and does not throw on cancellation.
        /// </summary>
        public virtual void WaiteForResponse(CancellationToken cancellationToken)
        {
            while (!Completed && !cancellationToken.IsCancellationRequested)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Writes the results to file.
        /// </summary>
        protected virtual void WriteResultsToFile(List<string> resultLines)
        {
            // only if there are any lines to export
            if (resultLines == null || !resultLines.Any())
            {
                return;
            }

            // if there is no scan to export
            if (resultLines.Count > 0 && resultLines[0] != null && resultLines[0].Contains("failed -"))
            {
                // A first line containing "failed -" marks a failed export, so no file is written.
                return;
            }

            try
            {
                // The extra empty entry makes Join end the text with CRLF, for example ["a","b"]
                // becomes "a\r\nb\r\n". This changes the caller's list.
                resultLines.Add("");

                var text = resultLines.Join("\r\n");

                // If the file name ends in .ned (in any case), the text is AES-encrypted with
                // GlobalSettings.AesKey and stored as Base64. Any other file is written as plain
                // text.
                if (FullFilename.ToLower().EndsWith(".ned"))
                {
                    string base64encdata = EncryptionDecryptionWithAes.EncryptString(GlobalSettings.AesKey, text);
                    // UnicodeEncoding(false, true) writes little-endian UTF-16 with a byte order
                    // mark.
                    File.WriteAllText(FullFilename, base64encdata, new UnicodeEncoding(false, true));
                }
                else
                {
                    File.WriteAllText(FullFilename, text, new UnicodeEncoding(false, true));
                }

                var info = new FileInfo(FullFilename);
                // The file is made read-only after it is written, so a later write to the same
                // path fails and is logged below.
                info.IsReadOnly = true;
            }
            catch (Exception ex)
            {
                // I/O and encryption errors are logged here and not rethrown to the caller.
                Logger.LogError("[ExportMeasurement] Handle Exported Event failed. " + ex.Message);
            }
        }

        /// <summary>
        /// CreateDirectory also creates any missing parent folders. This method must run before
        /// WriteResultsToFile, because it sets FullFilename.
        /// </summary>
        protected void InitializeFile()
        {
            if (!Directory.Exists(FilePath))
            {
                Directory.CreateDirectory(FilePath);
            }

            FullFilename = Path.Combine(FilePath, Filename);
        }
    }
}
