/*
 * Exports the sample experiment and checks the written files against the texts the engine
 * publishes. The class inherits the engine, SampleId and DataFile from ImporterTests. The
 * constructor registers the test's event aggregator and engine with a small service locator,
 * creates a unique temporary folder and imports sample.sql so there is an experiment to export.
 * Each test waits up to ten seconds on the completion callback. The SQL and NED files are then
 * re-imported into fresh engines and compared with the held experiment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using CalraLio.Client.Core.Domain.Importer;
using CommonServiceLocator;
using DataEngine;
using Pegasus.Client.Core.Domain.DataShuffle;
using Pegasus.Client.Core.Domain.Exporter;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Messaging;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Utilities;
using Prism.Events;
using Xunit;

namespace Pegasus.Client.Core.Domain.Tests
{
    public class ExporterTests : ImporterTests
    {
        private readonly IEventAggregator _eventAggregator = new EventAggregator();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        /// <summary>
        /// Dictionary-backed locator: DoGetInstance ignores the key, and an unregistered type fails
        /// at the dictionary indexer; DoGetAllInstances yields nothing.
        /// </summary>
        private class Locator : ServiceLocatorImplBase
        {
            public readonly Dictionary<Type, object> Services = new Dictionary<Type, object>();

            protected override object DoGetInstance(Type serviceType, string key)
            {
                return Services[serviceType];
            }

            protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
            {
                yield break;
            }
        }

        public ExporterTests()
        {
            var locator = new Locator();
            locator.Services[typeof(IEventAggregator)] = _eventAggregator;
            locator.Services[typeof(IDataEngineClient)] = _engine;
            // The locator provider is process-wide static state, so each test instance replaces it
            // with its own.
            ServiceLocator.SetLocatorProvider(() => locator);
            Directory.CreateDirectory(_folder);
            new SqlImporter(_engine).Import(DataFile("sample.sql"));
        }

        /// <summary>
        /// Every name gets the same SampleId, so two names export the same experiment twice under
        /// different file names.
        /// </summary>
        private DataExporter Exporter(params string[] experimentNames)
        {
            return new DataExporter
            {
                LocalPath = _folder,
                Experiments = experimentNames.Select(name => new ExperimentDetails { ExperimentId = SampleId, ExperimentName = name }).ToList()
            };
        }

        /// <summary>
        /// The held experiment without the import's correlation ids.
        /// </summary>
        private static string Held(DataEngineClient engine)
        {
            var cmd = engine.Experiments[SampleId];
            // A re-import assigns its own correlation id, so it is zeroed before the experiment,
            // its tags and its measurement records are serialised into one string for comparison.
            cmd.experiment.CorrelationId = Guid.Empty;
            return cmd.experiment.SerializeToString() + cmd.tagCmd.Tags.SerializeToString() + cmd.MeasurementCmds.Select(c => c.MeasurementTO).ToList().SerializeToString();
        }

        /// <summary>
        /// A written file's text, decrypted (.ned) and without its checksum line (.sql).
        /// </summary>
        private static string FileText(string path)
        {
            var text = File.ReadAllText(path);
            // Without RegexOptions.Multiline, ^ anchors at the start of the text, so only a
            // leading checksum line is removed.
            return Regex.Replace(path.EndsWith(".ned") ? EncryptionDecryptionWithAes.DecryptString(GlobalSettings.AesKey, text) : text, "^#Checksum:\\d+\r\n", "");
        }

        [Fact]
        public void ExperimentIsExportedInEveryFormat()
        {
            // The texts the engine sends: each export type's lines, and each individual scan on its own.
            var sent = new List<string>();
            // Individual scans are written one file per text, while every other export type joins
            // its lines with CRLF plus a trailing CRLF, so each sent text should equal one file's
            // text. PublisherThread makes the handler run synchronously on the publishing thread.
            _eventAggregator.GetEvent<PubSubEvent<IExportedEvent>>().Subscribe(e => sent.AddRange(e.ExportedData.SelectMany(d =>
                d.Key == "ExportAsIndividualScans" ? d.Value.Select(text => text + "\r\n") : new[] { string.Join("\r\n", d.Value) + "\r\n" })), ThreadOption.PublisherThread);
            var done = new ManualResetEventSlim();

            Exporter("Exp 2").Export(done.Set);

            Assert.True(done.Wait(10000));
            var files = Directory.GetFiles(_folder);
            Assert.Equal(7 + 3, files.Length);
            // Sorting both sides makes the comparison independent of the order in which files are
            // written.
            Assert.Equal(sent.OrderBy(t => t), files.Select(FileText).OrderBy(t => t));

            var sql = files.Single(f => f.EndsWith(".sql"));
            Assert.True(Validater.IsSQLChecksumValid(sql));
            var engine = new DataEngineClient();
            // Import returns the id of the experiment it read, which must be the original
            // SampleId.
            Assert.Equal(SampleId, new SqlImporter(engine).Import(sql));
            Assert.Equal(Held(_engine), Held(engine));

            var ned = files.Single(f => f.EndsWith(".ned"));
            Assert.True(Validater.ValidateDataHash(ned));
            engine = new DataEngineClient();
            Assert.Equal(SampleId, new NedImporter(engine).Import(ned));
            Assert.Equal(Held(_engine), Held(engine));
        }

        [Fact]
        public void EachExportIsAnnouncedOnce()
        {
            var announced = 0;
            _eventAggregator.GetEvent<PubSubEvent<IFileExportedEvent>>().Subscribe(e => announced++, ThreadOption.PublisherThread);
            var done = new ManualResetEventSlim();

            Exporter("Exp 2", "Exp 2 again").Export(done.Set);

            // Eight formats for each of the two experiments.
            Assert.True(done.Wait(10000));
            // Eight announcements for each experiment, times two experiments, gives 16.
            Assert.Equal(2 * 8, announced);
        }

        [Fact]
        public void CancelledExportStops()
        {
            var exporter = Exporter("Exp 2", "Exp 2 again");
            // Cancels on the first file announcement, before the second experiment starts writing.
            _eventAggregator.GetEvent<PubSubEvent<IFileExportedEvent>>().Subscribe(e => exporter.CancelExport(), ThreadOption.PublisherThread);
            var done = new ManualResetEventSlim();

            exporter.Export(done.Set);

            // The callback still tells the caller that the export has ended.
            Assert.True(done.Wait(10000));
            Assert.DoesNotContain(Directory.GetFiles(_folder), f => Path.GetFileName(f).StartsWith("Exp 2 again"));
        }

        [Fact]
        public void ExportWithoutFilePathOrFilenameThrows()
        {
            // Export throws InvalidOperationException when either FilePath or Filename is missing.
            Assert.Throws<InvalidOperationException>(() => new NedExporter { Filename = "Run 1" }.Export());
            Assert.Throws<InvalidOperationException>(() => new NedExporter { FilePath = "out" }.Export());
        }
    }
}
