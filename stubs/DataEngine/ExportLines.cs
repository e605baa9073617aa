// Stand-in for the data engine's export (a server of this product, see DataEngineClient): the lines of each
// export type, computed from an experiment the engine holds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CalraLio.Client.Core.Domain.Importer;
using DataVectorInterfaces;
using Pegasus.Backend.Core.DataObjects;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;

namespace DataEngine
{
    internal static class ExportLines
    {
        /// <summary>
        /// The lines of one export type; for ExportAsIndividualScans one whole text per measurement, whose file names are added to individualFilenames.
        /// </summary>
        public static List<string> Compute(string exportType, ExperimentImportCommand cmd, List<string> individualFilenames)
        {
            var measurements = cmd.MeasurementCmds.Select(c => c.MeasurementTO).ToList();
            switch (exportType)
            {
                case "ExportAsSqlScript":
                    return Sql(cmd, measurements);
                case "ExportAsNed":
                    return Ned(cmd, measurements);
                case "ExportAsExcel":
                    return Table(measurements, ",", new[] { "Sample Name", "Measurement Type", "Date Time", "Concentration" },
                        m => new object[] { m.SampleName, m.MeasurementType, Time(m), m.Concentration });
                case "ExportAsRawScan":
                    return Table(measurements, "\t", new[] { "Sample Name", "Date Time" }.Concat(Wavelengths(measurements)),
                        m => new object[] { m.SampleName, Time(m) }.Concat(Values(m)));
                case "ExportAsRawScanTbl":
                    return Table(measurements, "\t", new[] { "Sample Name", "Measurement Type", "Date Time", "Baseline (nm)", "Pathlength (mm)" }.Concat(Wavelengths(measurements)),
                        m => new object[] { m.SampleName, m.MeasurementType, Time(m), Vector(m)?.GetBaseline(), Vector(m)?.GetPedestalPathlength() }.Concat(Values(m)));
                case "ExportAsResultData":
                    return EntryTable(measurements, "\t", m => Blob(m).Where(e => IsPlain(e.Value)).ToDictionary(e => e.Key, e => e.Value));
                case "ExportAsDnaRnaDecon":
                    return EntryTable(measurements, ",", Deconvolution);
                case "ExportAsIndividualScans":
                    individualFilenames.AddRange(measurements.Select((m, index) => $"{m.SampleName}_{index + 1}"));
                    return measurements.Select(m => string.Join("\r\n", Scan(m))).ToList();
                default:
                    return new List<string> { $"Export as {exportType} failed - no such export type." };
            }
        }

        /// <summary>
        /// The INSERT lines of an exported .sql file: one Measurement line per measurement (its blob holds what its groups held),
        /// and the experiment's tags on the first measurement.
        /// </summary>
        private static List<string> Sql(ExperimentImportCommand cmd, List<MeasurementTO> measurements)
        {
            var lines = measurements.Select(m => Insert("Measurement (_id,AppType,AppTypeSearchable,BlankId,Blob,Concentration,DateTime,ExperimentId,ExperimentSetupId,MeasurementType,WibStatus,WibTypes,ExperimentName,BenchSerialNumber)",
                m.Id, m.AppType + "^" + cmd.experiment.ApplicationSubType, m.AppTypeSearchable, m.BlankId, Blob(m).SerializeToString(), m.Concentration.ToString("R"),
                new DateTime(m.DateTime).ToUniversalTime().Ticks, m.ExperimentId, m.ExperimentSetupId, m.MeasurementType, m.WibStatus, m.WibTypes, m.ExperimentName, m.BenchSerialNumber)).ToList();
            if (cmd.tagCmd != null)
            {
                lines.Add(Insert("Tags (_id,Label,MeasurementId,Tags)", cmd.tagCmd.ExperimentId, "Tags", measurements[0].Id, string.Join("|", cmd.tagCmd.Tags)));
            }

            return lines;
        }

        /// <summary>
        /// Values in quotes; the importer drops bare quotes and unescapes backslashes, so both are escaped.
        /// </summary>
        private static string Insert(string table, params object[] values)
        {
            return $"INSERT OR REPLACE INTO {table} VALUES ('{string.Join("','", values.Select(v => Convert.ToString(v).Replace("\\", "\\\\").Replace("\"", "\\\"")))}');";
        }

        /// <summary>
        /// The plain text of a .ned file: the experiment, its tags and signatures, one line per measurement, and the hash of these lines.
        /// </summary>
        private static List<string> Ned(ExperimentImportCommand cmd, List<MeasurementTO> measurements)
        {
            var header = cmd.experiment;
            var id = Guid.Parse(header.ExperimentId);
            var experiment = new Experiment
            {
                Id = id,
                ExperimentName = header.ExperimentName,
                ApplicationType = header.ApplicationType,
                ApplicationSubType = header.ApplicationSubType,
                SerialNumber = header.SerialNumber,
                UserName = header.UserName,
                SoftwareVersion = header.SoftwareVersion,
                FirmwareVersion = header.FirmwareVersion,
                StartTime = header.StartTime,
                EndTime = header.EndTime,
                FirstMeasurementTime = header.FirstMeasurementTime,
                LastMeasurementTime = header.LastMeasurementTime,
                MeasurementCount = header.MeasurementCount
            };
            var tags = (cmd.tagCmd?.Tags ?? new List<string>()).Select(name => new Tag { Id = id, Name = name }).ToList();
            var signatures = cmd.SignatureImportCmds.Select(s => new DigitalSignature { Id = s.SignatureId, Signer = s.Signer, Reason = s.Reason, SignedTime = s.SignedTime, Signature = s.Signature }).ToList();

            var lines = new List<string> { "experiment:" + experiment.SerializeToString(), "tags:" + tags.SerializeToString(), "signatures:" + signatures.SerializeToString() };
            lines.AddRange(measurements.Select(m => "measurement:" + m.SerializeToString()));
            lines.Add("hash:" + Validater.GenFileDataHash(lines.ToArray()));
            return lines;
        }

        /// <summary>
        /// A header line and one line per measurement.
        /// </summary>
        private static List<string> Table(List<MeasurementTO> measurements, string separator, IEnumerable<string> header, Func<MeasurementTO, IEnumerable<object>> row)
        {
            var lines = new List<string> { string.Join(separator, header) };
            lines.AddRange(measurements.Select(m => string.Join(separator, row(m).Select(Invariant))));
            return lines;
        }

        /// <summary>
        /// A table of named entries of each measurement, one column per name that any measurement has.
        /// </summary>
        private static List<string> EntryTable(List<MeasurementTO> measurements, string separator, Func<MeasurementTO, Dictionary<string, object>> entries)
        {
            var entriesOf = measurements.ToDictionary(m => m, entries);
            var names = entriesOf.Values.SelectMany(e => e.Keys).Distinct().ToList();
            return Table(measurements, separator, new[] { "Sample Name", "Date Time" }.Concat(names),
                m => new object[] { m.SampleName, Time(m) }.Concat(names.Select(name => entriesOf[m].TryGetValue(name, out var value) ? value : null)));
        }

        private static Dictionary<string, object> Blob(MeasurementTO m)
        {
            return m.Blob.DeserializeDictionaryFromBytes();
        }

        /// <summary>
        /// A value that is neither a map, a list nor XML.
        /// </summary>
        private static bool IsPlain(object value)
        {
            var text = value as string;
            return string.IsNullOrEmpty(text) || "{[<".IndexOf(text[0]) < 0;
        }

        /// <summary>
        /// The results of the measurement's DNA/RNA deconvolution, if it has one.
        /// </summary>
        private static Dictionary<string, object> Deconvolution(MeasurementTO m)
        {
            object result;
            if (!Blob(m).TryGetValue("WibAnalysisResults_Deconvolution", out result))
            {
                return new Dictionary<string, object>();
            }

            return ((string)((string)result).DeserializeFromString<Dictionary<string, object>>()["WibResults"]).DeserializeFromString<Dictionary<string, object>>();
        }

        /// <summary>
        /// The measurement's spectrum: a header and one line per wavelength.
        /// </summary>
        private static IEnumerable<string> Scan(MeasurementTO m)
        {
            yield return "Wavelength (nm)\t" + m.SampleName;
            var vector = Vector(m);
            for (int index = 0; vector != null && index < vector.Wavelengths.Count; index++)
            {
                yield return Invariant(vector.Wavelengths[index]) + "\t" + Invariant(vector.Values[index]);
            }
        }

        private static IDataVector Vector(MeasurementTO m)
        {
            return Blob(m).TryGetValue("IDataVector", out var text) ? ((string)text).DeserializeDVFromString() : null;
        }

        /// <summary>
        /// The wavelengths of the first measurement that has a spectrum.
        /// </summary>
        private static IEnumerable<string> Wavelengths(List<MeasurementTO> measurements)
        {
            return (measurements.Select(Vector).FirstOrDefault(v => v != null)?.Wavelengths ?? new List<double>()).Select(wavelength => Invariant(wavelength));
        }

        private static IEnumerable<object> Values(MeasurementTO m)
        {
            return (Vector(m)?.Values ?? new List<double>()).Cast<object>();
        }

        private static string Time(MeasurementTO m)
        {
            return new DateTime(m.DateTime).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        private static string Invariant(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
