using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DataEngine;
using NServiceKit.Text;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;
using SecurityService;
using SQLite;

namespace Pegasus.Client.Core.Domain.Tests
{
    /// <summary>
    /// The data-engine and audit stand-ins an importer test imports into, fresh for every test, and the data it reads.
    /// </summary>
    public abstract class ImporterTests : IDisposable
    {
        /// <summary>
        /// The experiment of Data/sample.sql (the example's sample export): a dsDNA blank at 638100000000000000 ticks,
        /// samples S1 and S2 one and two minutes later in one replicate group, S1 tagged "Lab 2|DNA".
        /// </summary>
        protected static readonly Guid SampleId = new Guid("aaaaaaaa-0000-0000-0000-000000000002");

        /// <summary>
        /// The workflow arguments of a custom protein with a molar extinction coefficient, numbers written with a decimal point.
        /// </summary>
        protected const string CustomProteinArgs = "{samplename:P1,customproteinname:Prot A,sampletype:OtherProteinEmw,e1000:43.8,mw:66.4}";

        protected readonly DataEngineClient _engine = new DataEngineClient();
        protected readonly AuditTrailSecurityService _audit = new AuditTrailSecurityService();
        private readonly List<string> _tempFiles = new List<string>();

        protected ImporterTests()
        {
            GlobalSettings.SecurityService = _audit;
        }

        public void Dispose()
        {
            _tempFiles.ForEach(File.Delete);
        }

        protected static string DataFile(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }

        /// <summary>
        /// An instrument database in memory, created from the shipped schema, holding the rows of Data/sample.sql.
        /// </summary>
        protected static SQLiteConnection InstrumentDatabase()
        {
            var conn = new SQLiteConnection(":memory:");
            SQLitePCL.raw.sqlite3_exec(conn.Handle, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstrumentDatabase.sql")));
            SQLitePCL.raw.sqlite3_exec(conn.Handle, string.Join("\n", File.ReadAllLines(DataFile("sample.sql")).Where(l => !l.StartsWith("#"))));
            return conn;
        }

        /// <summary>
        /// A temporary file holding the text, deleted after the test.
        /// </summary>
        protected string TempFile(string text)
        {
            var path = Path.GetTempFileName();
            _tempFiles.Add(path);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Runs the action in a culture that writes a decimal comma, as a client set to German does.
        /// </summary>
        protected static void OnCommaCulture(Action action)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                action();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        protected List<MeasurementTO> Measurements(Guid experimentId)
        {
            return _engine.Experiments[experimentId].MeasurementCmds.Select(c => c.MeasurementTO).ToList();
        }

        protected static List<AnalysisAlertMetaData> Alerts(MeasurementTO measurement)
        {
            return TypeSerializer.DeserializeFromString<List<AnalysisAlertMetaData>>((string)measurement.Blob.DeserializeDictionaryFromBytes()["AlertMetaDataList"]);
        }
    }
}
