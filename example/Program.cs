/*
 * Runs one import and export from the command line. After checking the arguments, the file and,
 * for .sql and .ned files, its checksum or hash, Main registers an EventAggregator and a single
 * DataEngineClient in a dictionary-backed locator, then sets the security service and export
 * switches. This setup has to come before importing, since the importers record an audit event
 * through GlobalSettings.SecurityService. The chosen importer fills the engine. Its Experiments
 * are then printed, turned into ExperimentDetails and handed to DataExporter, and Main blocks
 * until the exporter's callback fires. Exit codes are 2 for bad usage, 1 for a missing, refused or
 * unknown file, and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CalraLio.Client.Core.Domain.Importer;
using CalraLio.Client.Core.Domain.Importer.Model;
using CommonServiceLocator;
using DataEngine;
using Pegasus.Client.Core.Domain.Exporter;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Messaging;
using Pegasus.Common.Contracts.DataEngine;
using Prism.Events;
using SecurityService;
using SQLite;

namespace Example
{
    /// <summary>
    /// Does the host's part: wires the stand-ins, imports one file, prints what the engine received and exports it.
    /// Usage: Example.exe FILE(.sql|.ned|.db) OUTPUT_FOLDER
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Resolves services by type alone and ignores the key. A type not in Services fails the
        /// dictionary lookup, and every GetAllInstances request yields an empty sequence.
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

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: Example.exe FILE(.sql|.ned|.db) OUTPUT_FOLDER");
                return 2;
            }
            if (!File.Exists(args[0]))
            {
                Console.Error.WriteLine($"No such file: {args[0]}");
                return 1;
            }

            var extension = Path.GetExtension(args[0]).ToLowerInvariant();
            // Short-circuiting calls only the validator that matches the extension, so .db files
            // get no check here.
            if ((extension == ".sql" && !Validater.IsSQLChecksumValid(args[0])) || (extension == ".ned" && !Validater.ValidateDataHash(args[0])))
            {
                Console.Error.WriteLine($"Refused: {args[0]} was changed after it was exported (its checksum or hash does not match)");
                return 1;
            }

            // The same engine instance is registered in the locator, passed to every importer and
            // read back below, so all imported experiments land in one Experiments map.
            var engine = new DataEngineClient();
            var locator = new Locator();
            locator.Services[typeof(IEventAggregator)] = new EventAggregator();
            locator.Services[typeof(IDataEngineClient)] = engine;
            ServiceLocator.SetLocatorProvider(() => locator);
            GlobalSettings.SecurityService = new AuditTrailSecurityService();
            GlobalSettings.ExportExcel = GlobalSettings.ExportTsv = GlobalSettings.ExportIndividualTsv = GlobalSettings.ExportTblTsv = true;
            GlobalSettings.ExportResTsv = GlobalSettings.ExportNed = GlobalSettings.ExportDnaRnaDecon = GlobalSettings.ExportSql = true;

            switch (extension)
            {
                case ".sql":
                    new SqlImporter(engine).Import(args[0]);
                    break;
                case ".ned":
                    new NedImporter(engine).Import(args[0]);
                    break;
                case ".db":
                    // Each experiment of the database is imported on its own through a new
                    // SqlImporter. The connection stays open for the whole loop and is disposed
                    // after it.
                    using (var conn = new SQLiteConnection(args[0]))
                    {
                        foreach (var experimentId in SqliteHelper.GetExpIdList(conn))
                        {
                            new SqlImporter(engine).Import(SqliteHelper.GetSqlExperimentDetailsByExperimentId(conn, experimentId));
                        }
                    }
                    break;
                default:
                    Console.Error.WriteLine($"Unknown file type: {args[0]} (expected .sql, .ned or .db)");
                    return 1;
            }

            var experiments = new List<ExperimentDetails>();
            foreach (var command in engine.Experiments.Values)
            {
                var experiment = command.experiment;
                // A missing tag command prints an empty tag list instead of failing.
                var tags = command.tagCmd?.Tags ?? new List<string>();
                Console.WriteLine($"Experiment \"{experiment.ExperimentName}\": application {experiment.ApplicationSubType}, {command.MeasurementCmds.Count} measurements, tags: {string.Join(", ", tags)}");
                // Guid.Parse throws if the stored id is not a GUID. ApplicationType receives the
                // sub-type and ApplicationMajorType receives the type.
                experiments.Add(new ExperimentDetails
                {
                    ExperimentId = Guid.Parse(experiment.ExperimentId),
                    ExperimentName = experiment.ExperimentName,
                    ApplicationType = experiment.ApplicationSubType,
                    ApplicationMajorType = experiment.ApplicationType
                });
            }

            // Export reports completion through the callback, so Wait holds Main until done.Set
            // has been called.
            var done = new ManualResetEventSlim();
            var exporter = new DataExporter { LocalPath = args[1], Experiments = experiments };
            exporter.Export(done.Set);
            done.Wait();
            // Lists every file in the output folder, including any that were there before, sorted
            // by path.
            foreach (var file in Directory.GetFiles(args[1]).OrderBy(f => f))
            {
                Console.WriteLine($"Written: {file}");
            }
            return 0;
        }
    }
}
