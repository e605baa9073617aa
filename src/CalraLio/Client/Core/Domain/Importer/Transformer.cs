/*
 * Turns rows from exported experiment and custom-method files into the objects used for import.
 * "INSERT ... VALUES ('...')" lines are cut into column strings and parsed into SqlMeasurement,
 * SqlGroups, SqlGroupData and SqlTags records, and GetCustomMethod and GetMeasurementsFromFile
 * drive that parsing line by line. The Get...Experiment methods take already loaded
 * SqlExperimentDetails lists and build an Experiment through SqlExperiment. They enrich each
 * record's BlobDictionary with keys from group data, workflow arguments, data vectors or analysis
 * results, then pass records through MeasurementTOFromSqlMeasurement, which merges once more and
 * serializes the dictionary into the transfer object's Blob. Most merges add a key only when it is
 * missing, so the first value written for a key is kept. Input records are changed in place.
 */
using CalraLio.Client.Core.Domain.Importer.Model;
using NServiceKit.Text;
using Pegasus.Backend.Core.DataObjects;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.Domain.DataShuffle;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CalraLio.Client.Core.Domain.Importer
{
    /// <summary>
    /// Converts SQL entries to an object format ready for import into the database.
    /// </summary>
    public static class Transformer
    {
        /// <summary>
        /// Creates an experiment from experiment details
        /// </summary>
        /// <param name="experimentDetails">experiment details</param>
        /// <returns>if success, an experiment</returns>
        public static Pegasus.Client.Core.ViewObjects.Experiment CreateExperimentFrom(ExperimentDetails experimentDetails)
        {
            // The details' major type becomes the experiment's ApplicationType, and the details'
            // ApplicationType becomes its ApplicationSubType. The two branches below may then
            // replace that sub type.
            var exp = new Pegasus.Client.Core.ViewObjects.Experiment
            {
                Id = experimentDetails.ExperimentId,
                Name = experimentDetails.ExperimentName,
                StartTime = experimentDetails.StartTime,
                EndTime = experimentDetails.EndTime,
                FirstMeasurementTime = experimentDetails.FirstMeasurementTime,
                LastMeasurementTime = experimentDetails.LastMeasurementTime,
                SerialNumber = experimentDetails.SerialNumber,
                ApplicationType = experimentDetails.ApplicationMajorType,
                ApplicationSubType = experimentDetails.ApplicationType,
                MeasurementCount = experimentDetails.MeasurementCount,
                UserName = experimentDetails.UserName
            };

            // For these two major types the sub type is not taken from the details. It is set to a
            // fixed GlobalSettings constant, so any finer type the details carried is replaced.
            if (exp.ApplicationType == GlobalSettings.ApplicationType_ProteinsAndLabels)
            {
                // Protein-and-label experiments use the major type constant itself as their sub
                // type.
                exp.ApplicationSubType = GlobalSettings.ApplicationType_ProteinsAndLabels;
            }
            else if (exp.ApplicationType == GlobalSettings.ApplicationType_MicroArray)
            {
                exp.ApplicationSubType = GlobalSettings.ApplicationType_Microarray;
            }

            // This test reads the details' ApplicationType, which above became the sub type, not
            // exp.ApplicationType. An intensity-check experiment is reported with MeasurementCount
            // 1, whatever count the details held.
            if (experimentDetails.ApplicationType == GlobalSettings.ApplicationType_DiagnosticsIntensityCheck)
            {
                exp.MeasurementCount = 1;
            }

            // The tags are copied into a new ObservableCollection, so later changes to the
            // details' list do not reach the experiment. With null tags, exp.Tags keeps whatever
            // the Experiment object was created with.
            if (experimentDetails.Tags != null)
            {
                exp.Tags = new System.Collections.ObjectModel.ObservableCollection<string>(experimentDetails.Tags);
            }
            return exp;
        }

        /// <summary>
        /// Creates a measurement TO from a SQL measurement
        /// </summary>
        /// <param name="sqlMeasurement">sql measurement</param>
        /// <returns>if success, a measurement TO object from a SQL measurement</returns>
        public static MeasurementTO MeasurementTOFromSqlMeasurement(SqlMeasurement sqlMeasurement)
        {
            // Builds the transfer object from a row parsed by SQLtoSQLMeasurement. The Datetime
            // ticks are wrapped in a DateTime of unspecified kind, and ToLocalTime treats such a
            // value as UTC. In a UTC+2 zone, ticks for 10:00 therefore become ticks for 12:00.
            // Concentration is narrowed from double to float. LongestPedestalPathlength starts at
            // -1 and is replaced below only when the row carries a value.
            var m = new MeasurementTO
            {
                Id = sqlMeasurement.ID,
                ExperimentId = sqlMeasurement.ExperimentId,
                BlankId = sqlMeasurement.BlankId,
                AppType = sqlMeasurement.AppType,
                AppTypeSearchable = sqlMeasurement.AppTypeSearchable,
                DateTime = new DateTime(sqlMeasurement.Datetime).ToLocalTime().Ticks,    //Convert SQL time to local time      
                MeasurementType = sqlMeasurement.MeasurementType,
                WibStatus = sqlMeasurement.WibStatus,
                ExperimentSetupId = sqlMeasurement.ExperimentSetupId,
                Concentration = (float)sqlMeasurement.Concentration,
                ExperimentName = sqlMeasurement.ExperimentName,
                SampleName = sqlMeasurement.SampleName,
                BenchSerialNumber = sqlMeasurement.BenchSerialNumber,
                LongestPedestalPathlength = -1
            };

            long wibTypes = 0;
            // long.TryParse leaves wibTypes at 0 when the text is null, empty or not an integer,
            // so an unreadable WibTypes column imports as 0 instead of failing.
            long.TryParse(sqlMeasurement.WibTypes, out wibTypes);
            m.WibTypes = wibTypes;

            //Merge all blob data for this measurement
            foreach (var group in sqlMeasurement.SqlGroupsList)
            {
                // A group whose blob dictionary was never parsed adds nothing.
                if (group.BlobDataDic != null)
                {
                    foreach (var key in group.BlobDataDic.Keys)
                    {
                        if (!sqlMeasurement.BlobDictionary.ContainsKey(key))
                        {
                            sqlMeasurement.BlobDictionary.Add(key, group.BlobDataDic[key]);
                        }
                    }
                }   
            }

            // Serialization comes after the merge so the bytes include the group keys as well as
            // the measurement's own.
            m.Blob = sqlMeasurement.BlobDictionary.SerializeToBytes();

            // Null or empty text keeps -1. Any other text must be an integer, since int.Parse
            // throws FormatException on text such as "1.5".
            if (!string.IsNullOrEmpty(sqlMeasurement.LongestPedestalPathlength))
            {
                m.LongestPedestalPathlength = int.Parse(sqlMeasurement.LongestPedestalPathlength);
            }

            return m;
        }

        /// <summary>
        /// Creates a measurement TO from a measurement domain object
        /// </summary>
        /// <param name="measurement">measurement</param>
        /// <returns>if success, a measurement TO object</returns>
        public static MeasurementTO MeasurementTOFromMeasurement(Measurement measurement)
        {
            // Unlike the SQL overloads, DateTime is copied as is with no local-time conversion,
            // and WibTypes is already numeric, so nothing is parsed here except the path length.
            MeasurementTO m = new MeasurementTO
            {
                Id = measurement.Id,
                ExperimentId = measurement.ExperimentId,
                BlankId = measurement.BlankId,
                AppType = measurement.AppType,
                AppTypeSearchable = measurement.AppTypeSearchable,
                DateTime = measurement.DateTime,
                MeasurementType = measurement.MeasurementType,
                WibStatus = measurement.WibStatus,
                ExperimentSetupId = measurement.ExperimentSetupId,
                Concentration = (float)measurement.Concentration,
                ExperimentName = measurement.ExperimentName,
                SampleName = measurement.SampleName,
                BenchSerialNumber = measurement.BenchSerialNumber,
                LongestPedestalPathlength = -1,
                WibTypes = measurement.WibTypes
            };

            // Without a blob dictionary the Blob is left unset and LongestPedestalPathlength stays
            // -1.
            if (measurement.BlobDictionary != null)
            {
                m.Blob = measurement.BlobDictionary.SerializeToBytes();
                object value;
                // Here the path length comes from the blob itself. The stored value's ToString
                // text must parse as an integer: "5" gives 5, while "5.0" makes int.Parse throw.
                if (measurement.BlobDictionary.TryGetValue("LongestPedestalPathlength", out value))
                {
                    m.LongestPedestalPathlength = int.Parse(value.ToString());
                }
            }

            return m;
        }

        /// <summary>
        /// Creates a measurement TO from a SQL measurement
        /// </summary>
        /// <param name="sqlMeasurement">sql measurement</param>
        /// <returns>if success, a measurement TO object from a SQL measurement</returns>

        public static MeasurementTO MeasurementTOFromSqlMeasurement(SqlExperimentDetails sqlMeasurement)
        {
            //if experimentname is empty, then grab it from blobdictionary
            if ((string.IsNullOrEmpty(sqlMeasurement.ExperimentName)) &&
                    sqlMeasurement.BlobDictionary.TryGetValue("experimentname", out object value) && (value != null))
            {
                // The fallback applies only when the column is empty and the blob entry is
                // non-null. A non-string entry is turned into text with ToString. The name is
                // written back onto the record, not only into the transfer object.
                sqlMeasurement.ExperimentName = value.ToString();
            }

            //if apptypesearchable is Customs, then use the app sub type
            if (sqlMeasurement.AppTypeSearchable == GlobalSettings.ApplicationType_Customs)
            {
                // This rewrites the record itself, so the transfer object built below and any
                // later reader of the same record see the sub type as the searchable type.
                sqlMeasurement.AppTypeSearchable = sqlMeasurement.AppSubType;
            }

            // Reading the sub type splits a combined "Type^Sub" AppType, as the .sql rows are split.
            _ = sqlMeasurement.AppSubType;

            // Datetime is copied as stored, without the local-time conversion the SqlMeasurement
            // overload applies, and LongestPedestalPathlength again starts at -1 as the "no value"
            // marker.
            MeasurementTO m = new MeasurementTO
            {
                Id = sqlMeasurement.MeasurementId,
                ExperimentId = sqlMeasurement.ExperimentId,
                BlankId = sqlMeasurement.BlankId,
                AppType = sqlMeasurement.AppType,
                AppTypeSearchable = sqlMeasurement.AppTypeSearchable,
                DateTime = sqlMeasurement.Datetime,
                MeasurementType = sqlMeasurement.MeasurementType,
                WibStatus = sqlMeasurement.WibStatus,
                ExperimentSetupId = sqlMeasurement.ExperimentSetupId,
                Concentration = (float)sqlMeasurement.Concentration,
                ExperimentName = sqlMeasurement.ExperimentName,
                SampleName = sqlMeasurement.SampleName,
                BenchSerialNumber = sqlMeasurement.BenchSerialNumber,
                LongestPedestalPathlength = -1
            };

            long wibTypes = 0;
            // As in the other overload, a missing or non-numeric WibTypes text becomes 0.
            long.TryParse(sqlMeasurement.WibTypes, out wibTypes);
            m.WibTypes = wibTypes;

            // When group data exists, the text is cleaned with RemoveUnescapedQuotes and
            // Regex.Unescape, which turns escapes such as \" into plain characters. It must then
            // deserialize as a string-to-string dictionary. The whole unescaped text is stored
            // under GroupKey, and each inner key is added after it. For GroupKey G and group
            // {k:v}, the blob gains G holding the full text and k holding v. Keys the record
            // already has are never overwritten.
            if (sqlMeasurement.GroupDataBlobStr != null)
            {
                var strunescapedgrpblob = System.Text.RegularExpressions.Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(sqlMeasurement.GroupDataBlobStr));
                Dictionary<string, string> dicBlobGrpData = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(strunescapedgrpblob);
                if (!sqlMeasurement.BlobDictionary.ContainsKey(sqlMeasurement.GroupKey))
                {
                    sqlMeasurement.BlobDictionary.Add(sqlMeasurement.GroupKey, strunescapedgrpblob);
                }

                foreach (var key in dicBlobGrpData.Keys)
                {
                    if (!sqlMeasurement.BlobDictionary.ContainsKey(key))
                    {
                        sqlMeasurement.BlobDictionary.Add(key, dicBlobGrpData[key]);
                    }
                }
                // The unescaped text is written back onto the record, so after conversion
                // GroupDataBlobStr no longer holds its original escaped form.
                sqlMeasurement.GroupDataBlobStr = strunescapedgrpblob;
            }

            // Serializing last makes the Blob bytes carry the experiment name fallback's source
            // data and every group key merged above.
            m.Blob = sqlMeasurement.BlobDictionary.SerializeToBytes();

            if (!string.IsNullOrEmpty(sqlMeasurement.LongestPedestalPathlength))
            {
                m.LongestPedestalPathlength = int.Parse(sqlMeasurement.LongestPedestalPathlength);
            }

            return m;
        }

        /// <summary>
        /// Converts a SQL entry from an exported experiment into a SqlMeasurement format
        /// </summary>
        /// <param name="strEntry">the entry</param>
        /// <returns>if success, a sql measurement object from a SQL entry</returns>
        public static SqlMeasurement SQLtoSQLMeasurement(string strEntry)
        {
            // Expects fourteen columns in this order: id, AppType, AppTypeSearchable, BlankId,
            // blob, concentration, datetime, experiment id, setup id, measurement type, WIB
            // status, WIB types, experiment name and bench serial number. An entry with fewer
            // columns throws IndexOutOfRangeException when a missing index is read.
            var sqlMeasurement = new SqlMeasurement();
            string strValues = "VALUES ('";
            int valuesIdx = strEntry.IndexOf(strValues);
            string strValuesData = strEntry.Substring(valuesIdx + strValues.Length);
            // The column text runs from just after the first VALUES (' marker to three characters
            // before the end. For an entry ending VALUES ('a','b'); the text after the marker is
            // a','b'); and dropping the last three characters leaves a','b.
            strValuesData = strValuesData.Substring(0, strValuesData.Length - 2 - 1);
            // Splitting on the three-character separator with StringSplitOptions.None keeps empty
            // columns. The inner text x','','y gives ["x","","y"], so every column keeps its fixed
            // position.
            string[] values = strValuesData.Split(new string[] { "','" }, StringSplitOptions.None);

            // Guid.Parse throws FormatException on a malformed id, which ends parsing of the whole
            // entry. The same holds for the blank, experiment and setup ids below.
            sqlMeasurement.ID = Guid.Parse(values[0]);

            sqlMeasurement.AppType = values[1];
            // A combined "Type^Sub" AppType is split in two. "X^Custom" gives AppType "X" and the
            // CustomMethodWithStandards sub type. With more than one caret, as in "A^B^C", AppType
            // stays the whole text and AppSubType is set to the whole text too. Without a caret,
            // AppSubType is not set here.
            if (values[1].Contains("^"))
            {
                var s = values[1].Split(new string[] { "^" }, StringSplitOptions.None);
                if (s.Length == 2)
                {
                    sqlMeasurement.AppType = s[0];
                    // Three sub-type names are mapped to GlobalSettings constants, and any other
                    // name is kept as written. "X^Diag" gives AppSubType "Diag".
                    switch (s[1])
                    {
                        case "Chemometrics":
                            sqlMeasurement.AppSubType = GlobalSettings.ApplicationType_ChemometricMethod;
                            break;
                        case "Custom":
                            sqlMeasurement.AppSubType = GlobalSettings.ApplicationType_CustomMethodWithStandards;
                            break;
                        case "Customs":
                            sqlMeasurement.AppSubType = GlobalSettings.ApplicationType_CustomMethodWithFormula;
                            break;
                        default:
                            sqlMeasurement.AppSubType = s[1];
                            break;

                    }
                }
                else
                {
                    sqlMeasurement.AppSubType = values[1];
                }
            }

            sqlMeasurement.SQL = strEntry;
            sqlMeasurement.AppTypeSearchable = values[2];
            sqlMeasurement.BlankId = Guid.Parse(values[3]);
            string blobStr = values[4];
            sqlMeasurement.BlobStr = blobStr;
            // BlobStr keeps the raw column text, while BlobDictionary holds its TypeSerializer
            // parse as an object dictionary. The checks below read and edit the dictionary only.
            var blobDictionary = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(blobStr);
            sqlMeasurement.BlobDictionary = blobDictionary;

            // WorkflowArgs is itself serialized text inside the blob. It is cleaned with
            // RemoveUnescapedQuotes and parsed, and the cleaned text replaces the stored entry.
            // Its non-empty applicationtype and sampletype values override the AppType and
            // AppSubType taken from the column above, so the workflow values win.
            if (sqlMeasurement.BlobDictionary.ContainsKey("WorkflowArgs"))
            {
                var workFlowBlob = sqlMeasurement.BlobDictionary["WorkflowArgs"] as string;
                if (!string.IsNullOrEmpty(workFlowBlob))
                {
                    workFlowBlob = SpectralDataHelper.RemoveUnescapedQuotes(workFlowBlob);
                    var workFlowBlobDictionary = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(workFlowBlob);
                    sqlMeasurement.BlobDictionary["WorkflowArgs"] = workFlowBlob;
                    if (workFlowBlobDictionary.ContainsKey("isstandard"))
                    {
                        // Convert.ToBoolean accepts bool values and the text "True" or "False" in
                        // any letter case. Any other text throws FormatException.
                        sqlMeasurement.IsStandard = Convert.ToBoolean(workFlowBlobDictionary["isstandard"]);
                    }
                    if (workFlowBlobDictionary.ContainsKey("softwareversion"))
                    {
                        // Versions are filled only while still empty. A null entry falls back to
                        // the given default text, and a non-string entry yields null through the
                        // as cast.
                        if (string.IsNullOrEmpty(sqlMeasurement.SoftwareVersion))
                        {
                            sqlMeasurement.SoftwareVersion = (workFlowBlobDictionary["softwareversion"] ?? "1.0") as string;
                        }
                    }
                    if (workFlowBlobDictionary.ContainsKey("firmwareversion"))
                    {
                        if (string.IsNullOrEmpty(sqlMeasurement.FirmwareVersion))
                        {
                            sqlMeasurement.FirmwareVersion = (workFlowBlobDictionary["firmwareversion"] ?? "144") as string;
                        }
                    }
                    if (workFlowBlobDictionary.ContainsKey("applicationtype"))
                    {
                        string applicationtype = workFlowBlobDictionary["applicationtype"] as string;
                        if (!string.IsNullOrEmpty(applicationtype))
                        {
                            sqlMeasurement.AppType = applicationtype;
                        }
                    }
                    if (workFlowBlobDictionary.ContainsKey("sampletype"))
                    {
                        string sampletype = workFlowBlobDictionary["sampletype"] as string;
                        if (!string.IsNullOrEmpty(sampletype))
                        {
                            sqlMeasurement.AppSubType = sampletype;
                        }
                    }
                }

            }

            // The path length stays text here, and a non-string entry yields null. It is parsed to
            // an integer only when the record is turned into a transfer object.
            if (sqlMeasurement.BlobDictionary.ContainsKey("LongestPedestalPathlength"))
            {
                var longestPedValue = sqlMeasurement.BlobDictionary["LongestPedestalPathlength"] as string;
                sqlMeasurement.LongestPedestalPathlength = longestPedValue;
            }

            // concentration
            double conc = 0;
            // The concentration is parsed with the current culture, and text it cannot read leaves
            // 0.
            double.TryParse(values[5], out conc);
            sqlMeasurement.Concentration = conc;

            // datetime
            long dt = 0;
            // Datetime holds ticks. Text that is not an integer leaves 0, which the conversion to
            // a transfer object later treats as a UTC time.
            long.TryParse(values[6], out dt);
            sqlMeasurement.Datetime = dt;

            // experiment
            sqlMeasurement.ExperimentId = Guid.Parse(values[7]);
            // The remaining columns are copied as text. WIB types stay a string until the transfer
            // object parses them.
            sqlMeasurement.ExperimentSetupId = Guid.Parse(values[8]);
            sqlMeasurement.MeasurementType = values[9];
            sqlMeasurement.WibStatus = values[10];
            sqlMeasurement.WibTypes = values[11];
            sqlMeasurement.ExperimentName = values[12];
            sqlMeasurement.BenchSerialNumber = values[13];

            // Validation runs last, after WorkflowArgs was replaced with its cleaned text, so it
            // receives the dictionary in its final form.
            Validater.ValidateBlobData(sqlMeasurement.BlobDictionary);

            return sqlMeasurement;
        }

        /// <summary>
        /// Converts a SQL entry from an exported experiment into a SqlGroupData format
        /// </summary>
        /// <param name="strEntry">the entry</param>
        /// <returns>if success, a sql group data object from a SQL entry</returns>
        public static SqlGroupData MethodToGroupData(string strEntry)
        {
            // Method-file group data rows have two columns with the blob first and the id second,
            // the reverse of SQLToGroupData. Here the blob is also cleaned with
            // RemoveUnescapedQuotes before parsing.
            var sqlGroupData = new SqlGroupData();
            sqlGroupData.IsStandardCurve = false;
            string strValues = "VALUES ('";
            int valuesIdx = strEntry.IndexOf(strValues);
            string strValuesData = strEntry.Substring(valuesIdx + strValues.Length);
            strValuesData = strValuesData.Substring(0, strValuesData.Length - 2 - 1);
            string[] values = strValuesData.Split(new string[] { "','" }, StringSplitOptions.None);
            // Any column count other than two returns null, and GetCustomMethod skips null
            // results.
            if (values.Count() != 2)
            {
                return null;
            }

            sqlGroupData._id = Guid.Parse(values[1]);

            // BlobData keeps the cleaned text, and BlobDataDic its parse into an object
            // dictionary.
            var blobdata = SpectralDataHelper.RemoveUnescapedQuotes(values[0]);
            sqlGroupData.BlobData = blobdata;

            var blobDataDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(blobdata);
            sqlGroupData.BlobDataDic = blobDataDic;

            sqlGroupData.SQL = strEntry;

            // A StandardCurve entry marks the group as a standard curve. The parsed curve is not
            // kept; the call runs the curve text through DeserializeDVFromString before the group
            // is returned.
            if (sqlGroupData.BlobDataDic.ContainsKey("StandardCurve"))
            {
                var standardCurve = sqlGroupData.BlobDataDic["StandardCurve"] as string;
                standardCurve.DeserializeDVFromString();
                sqlGroupData.IsStandardCurve = true;
            }
            // The XY pairs and Diagnostics_Pv text are likewise run through parsing, and their
            // results are not stored.
            if (sqlGroupData.BlobDataDic.ContainsKey("ConcentrationXYPairs"))
            {
                var standardCurveXY = sqlGroupData.BlobDataDic["ConcentrationXYPairs"] as string;
                standardCurveXY.DeserializeDVFromString();
            }
            if (sqlGroupData.BlobDataDic.ContainsKey("Diagnostics_Pv"))
            {
                var diagPvBlob = sqlGroupData.BlobDataDic["Diagnostics_Pv"] as string;
                TypeSerializer.DeserializeFromString<Dictionary<string, string>>(diagPvBlob);
            }

            // As with measurements, validation sees the dictionary only after all the checks
            // above.
            Validater.ValidateBlobData(sqlGroupData.BlobDataDic);

            return sqlGroupData;
        }

        /// <summary>
        /// Converts a SQL entry from an exported experiment into a SqlGroupData format
        /// </summary>
        /// <param name="strEntry">the entry</param>
        /// <returns>if success, a sql group data object from a SQL entry</returns>
        public static SqlGroupData SQLToGroupData(string strEntry)
        {
            // Exported-experiment group data rows carry the id first and the blob second. The blob
            // text is parsed exactly as stored, with no quote cleaning.
            var sqlGroupData = new SqlGroupData();
            sqlGroupData.IsStandardCurve = false;
            string strValues = "VALUES ('";
            int valuesIdx = strEntry.IndexOf(strValues);
            string strValuesData = strEntry.Substring(valuesIdx + strValues.Length);
            strValuesData = strValuesData.Substring(0, strValuesData.Length - 2 - 1);
            string[] values = strValuesData.Split(new string[] { "','" }, StringSplitOptions.None);
            // A row that does not split into exactly two columns returns null.
            if (values.Count() != 2)
            {
                return null;
            }

            sqlGroupData._id = Guid.Parse(values[0]);

            var blobdata = values[1];
            sqlGroupData.BlobData = blobdata;

            var blobDataDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(blobdata);
            sqlGroupData.BlobDataDic = blobDataDic;

            sqlGroupData.SQL = strEntry;

            if (sqlGroupData.BlobDataDic.ContainsKey("StandardCurve"))
            {
                var standardCurve = sqlGroupData.BlobDataDic["StandardCurve"] as string;
                standardCurve.DeserializeDVFromString();
                sqlGroupData.IsStandardCurve = true;
            }
            if (sqlGroupData.BlobDataDic.ContainsKey("ConcentrationXYPairs"))
            {
                var standardCurveXY = sqlGroupData.BlobDataDic["ConcentrationXYPairs"] as string;
                standardCurveXY.DeserializeDVFromString();
            }
            if (sqlGroupData.BlobDataDic.ContainsKey("Diagnostics_Pv"))
            {
                var diagPvBlob = sqlGroupData.BlobDataDic["Diagnostics_Pv"] as string;
                TypeSerializer.DeserializeFromString<Dictionary<string, string>>(diagPvBlob);
            }

            Validater.ValidateBlobData(sqlGroupData.BlobDataDic);

            return sqlGroupData;
        }

        /// <summary>
        /// Converts a tag SQL entry into a tag model
        /// </summary>
        /// <param name="strEntry">the entry</param>
        /// <returns>if success, convert a sql entry into a sql tag object</returns>
        public static SqlTags SQLToTags(string strEntry)
        {
            // Tag rows have four columns: id, label, measurement id and tags. The tags text is
            // kept as one string.
            string strValues = "VALUES ('";
            int valuesIdx = strEntry.IndexOf(strValues);
            string strValuesData = strEntry.Substring(valuesIdx + strValues.Length);
            strValuesData = strValuesData.Substring(0, strValuesData.Length - 2 - 1);
            string[] values = strValuesData.Split(new string[] { "','" }, StringSplitOptions.None);

            // A row that does not split into exactly four columns returns null.
            if (values.Count() != 4)
            {
                return null;
            }

            string label = values[1];
            string tags = values[3];
            // A row is dropped only when both label and tags are empty. A row with only one of
            // them filled is kept.
            if (string.IsNullOrEmpty(label) && string.IsNullOrEmpty(tags))
            {
                return null;
            }

            return new SqlTags()
            {
                _id = Guid.Parse(values[0]),
                Label = label,
                MeasurementId = Guid.Parse(values[2]),
                SQL = strEntry,
                Tags = tags
            };
        }

        /// <summary>
        /// Reads the measurements of a custom method file
        /// </summary>
        /// <param name="strMethodFilePath">the method file path</param>
        /// <returns>null; the parsed measurements are not kept</returns>
        public static CustomMethodData GetCustomMethod(string strMethodFilePath)
        {
            // All lines are parsed into four lists first and linked afterwards. A group or tag
            // line can come after or before its measurement, so linking must wait until the whole
            // file is read.
            var lstSqlMeasurements = new List<SqlMeasurement>();
            var lstSqlGroups = new List<SqlGroups>();
            var lstSqlTags = new List<SqlTags>();
            var lstSqlGroupData = new List<SqlGroupData>();

            // The file is read whole as UTF-8 and handled line by line.
            var strLines = File.ReadAllLines(strMethodFilePath, System.Text.UTF8Encoding.UTF8);
            foreach (var strEntry in strLines)
            {
                // Each line is cleaned and unescaped once. The parsers receive this unescaped
                // line, so the SQL text they keep is the unescaped form.
                var unescapedLine = System.Text.RegularExpressions.Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(strEntry));

                // Empty lines are skipped. The checksum test uses the raw line and the version
                // test uses the unescaped line. Both tests ignore case because both sides are
                // upper-cased with the invariant culture.
                if (!string.IsNullOrEmpty(strEntry) && !strEntry.ToUpperInvariant().StartsWith("#Checksum:".ToUpperInvariant())
                    && !unescapedLine.ToUpperInvariant().StartsWith("#Version:".ToUpperInvariant()))
                {
                    // Lines are routed by table-name prefix, compared case-insensitively. "Groups"
                    // cannot match a "GroupData" line because the letter after "Group" differs, so
                    // the branches never take each other's lines.
                    if (unescapedLine.ToUpperInvariant().StartsWith("INSERT OR REPLACE INTO Measurement".ToUpperInvariant()))
                    {
                        // SQLtoSQLMeasurement returns a record or throws, so its result is added
                        // without a null check, and a malformed measurement line ends the read.
                        // The other parsers can return null, and those lines are dropped.
                        lstSqlMeasurements.Add(Transformer.SQLtoSQLMeasurement(unescapedLine));
                    }
                    else if (unescapedLine.ToUpperInvariant().StartsWith("INSERT OR REPLACE INTO Tags".ToUpperInvariant()))
                    {
                        var tags = Transformer.SQLToTags(unescapedLine);
                        if (tags != null)
                        {
                            lstSqlTags.Add(tags);
                        }
                    }
                    else if (unescapedLine.ToUpperInvariant().StartsWith("INSERT OR REPLACE INTO Groups".ToUpperInvariant()))
                    {
                        // Method-file group rows use the column order of MethodToSQLGroups, not
                        // SQLToSQLGroups.
                        var sqlGroup = Transformer.MethodToSQLGroups(unescapedLine);
                        if (sqlGroup != null)
                        {
                            lstSqlGroups.Add(sqlGroup);
                        }
                    }
                    else if (unescapedLine.ToUpperInvariant().StartsWith("INSERT OR REPLACE INTO GroupData".ToUpperInvariant()))
                    {
                        var sqlGroupData = Transformer.MethodToGroupData(unescapedLine);
                        if (sqlGroupData != null)
                        {
                            lstSqlGroupData.Add(sqlGroupData);
                        }
                    }
                }
            }

            // A file without a single measurement line returns null before any linking.
            if (lstSqlMeasurements.Count < 1)
            {
                return null;
            }

            List<MeasurementTO> lstMeasurements = new List<MeasurementTO>();
            // Each measurement is linked to the groups whose MeasurementId equals its ID. Each of
            // those groups first receives the group data whose _id equals the group's GroupId,
            // then the group and measurement are linked both ways, and tags are attached by
            // MeasurementId. Only then is the measurement converted, so the conversion sees its
            // groups.
            foreach (var measurement in lstSqlMeasurements.Distinct())
            {
                foreach (var group in lstSqlGroups.Where(x => x.MeasurementId == measurement.ID).ToList())
                {
                    foreach (var groupdata in lstSqlGroupData.Where(x => x._id == group.GroupId).ToList())
                    {
                        group.AddGroupData(groupdata);
                    }
                    group.AddMeasurement(measurement);
                    measurement.AddGroups(group);
                }

                foreach (var tags in lstSqlTags.Where(x => x.MeasurementId == measurement.ID).ToList())
                {
                    measurement.AddTags(tags);
                }

                // do conversion of measurement
                var m = MeasurementTOFromSqlMeasurement(measurement);

                lstMeasurements.Add(m);
            }
            lstMeasurements.Clear();

            lstSqlMeasurements.Clear();
            lstSqlGroups.Clear();
            lstSqlGroupData.Clear();
            lstSqlTags.Clear();

            return null;
        }

        /// <summary>
        /// Retrieves a sql group from a sql entry
        /// </summary>
        /// <param name="strEntry">the entry</param>
        /// <returns>if success, return a sql group object</returns>
        public static SqlGroups SQLToSQLGroups(string strEntry)
        {
            // Exported group rows have six columns: id, group data id, group id, group key,
            // item-specific data and measurement id. Any other count returns null, and a malformed
            // id makes Guid.Parse throw.
            string strValues = "VALUES ('";
            int valuesIdx = strEntry.IndexOf(strValues);
            string strValuesData = strEntry.Substring(valuesIdx + strValues.Length);
            strValuesData = strValuesData.Substring(0, strValuesData.Length - 2 - 1);
            string[] values = strValuesData.Split(new string[] { "','" }, StringSplitOptions.None);
            if (values.Count() != 6)
            {
                return null;
            }

            return new SqlGroups()
            {
                _id = Guid.Parse(values[0]),
                GroupDataId = Guid.Parse(values[1]),
                GroupId = Guid.Parse(values[2]),
                GroupKey = values[3],
                ItemSpecificData = values[4],
                MeasurementId = Guid.Parse(values[5]),
                SQL = strEntry
            };
        }

        /// <summary>
        /// Retrieves a sql group from a method file entry
        /// </summary>
        /// <param name="strEntry">the entry</param>
        /// <returns>if success, the sql group</returns>
        public static SqlGroups MethodToSQLGroups(string strEntry)
        {
            // Method-file group rows hold the same six fields in another order: column 0 is
            // GroupDataId, 1 GroupKey, 2 MeasurementId, 3 GroupId, 4 ItemSpecificData and 5 _id.
            // Any other column count returns null.
            string strValues = "VALUES ('";
            int valuesIdx = strEntry.IndexOf(strValues);
            string strValuesData = strEntry.Substring(valuesIdx + strValues.Length);
            strValuesData = strValuesData.Substring(0, strValuesData.Length - 2 - 1);
            string[] values = strValuesData.Split(new string[] { "','" }, StringSplitOptions.None);
            if (values.Count() != 6)
            {
                return null;
            }

            return new SqlGroups()
            {
                _id = Guid.Parse(values[5]),
                GroupDataId = Guid.Parse(values[0]),
                GroupId = Guid.Parse(values[3]),
                GroupKey = values[1],
                ItemSpecificData = values[4],
                MeasurementId = Guid.Parse(values[2]),
                SQL = strEntry
            };
        }

        /// <summary>
        /// Retrieves all measurements from a file
        /// </summary>
        /// <param name="strFileName">the file path</param>
        /// <returns>if success, a list of measurements</returns>
        public static List<MeasurementTO> GetMeasurementsFromFile(string strFileName)
        {
            // The export file is one AES-encrypted text, decrypted in full with
            // GlobalSettings.AesKey before any line is examined.
            var lstMeasurements = new List<MeasurementTO>();
            // read encrypted export text file
            var encryptedstring = File.ReadAllText(strFileName);
            // decrypt
            var strData = EncryptionDecryptionWithAes.DecryptString(GlobalSettings.AesKey, encryptedstring);
            // Splitting on both CR and LF with RemoveEmptyEntries means CRLF endings and blank
            // lines produce no empty entries.
            var strLines = strData.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var lineprefix = "measurement:".ToUpperInvariant();
            foreach (var strEntry in strLines)
            {
                // The prefix test ignores case. Cutting by the upper-cased prefix's length works
                // on the original line because upper-casing these ASCII letters keeps the length.
                // "Measurement:{...}" yields "{...}", which is deserialized as a MeasurementTO.
                // Other lines are ignored, so a file without such lines gives an empty list.
                if ((strEntry.ToUpperInvariant().StartsWith(lineprefix)))
                {
                    MeasurementTO measurement = TypeSerializer.DeserializeFromString<MeasurementTO>(strEntry.Substring(lineprefix.Length));
                    lstMeasurements.Add(measurement);
                }
            }
            return lstMeasurements;
        }

        public static string RemoveIllegalCharFromFileName(string fileName)
        {

            // Both platform sets of invalid file-name and path characters go into one character
            // class. The set depends on the platform, and characters listed twice do no harm.
            string illegal = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            // Regex.Escape makes characters such as |, * and \ literal inside the brackets.
            Regex r = new Regex(String.Format("[{0}]", Regex.Escape(illegal)));
            // Each illegal character is replaced by one underscore. On Windows, "a:b?.txt" becomes
            // "a_b_.txt".
            string fixedFilename = r.Replace(fileName, "_");
            return CheckForEmoji(fixedFilename);
        }

        public static string CheckForEmoji(string filenamein)
        {
            // \p{Cs} matches each UTF-16 surrogate, so every character outside the Basic
            // Multilingual Plane, which includes most emoji, is removed without a replacement:
            // "run😀1" becomes "run1". Emoji inside that plane are kept.
            return Regex.Replace(filenamein, @"\p{Cs}", "");
        }

        // Removes all lines starting with '#' or 'quantmethod:' from the file data
        public static string StripComments(string filedata)
        {
            // Lines to strip are collected first and removed afterwards. Matching is
            // case-sensitive and must start at the first character of the line.
            StringReader sr = new StringReader(filedata);
            List<string> tobestripped = new List<string>();

            // collect the comment and quant method lines
            string str;
            str = sr.ReadLine();
            while (str != null)
            {
                if (str.StartsWith("#"))
                {
                    tobestripped.Add(str);
                }
                else if (str.StartsWith("quantmethod:"))
                {
                    tobestripped.Add(str);
                }
                str = sr.ReadLine();
            }

            // Replace removes the line's text but not its line break, so each stripped line leaves
            // an empty line: "#a\nx" becomes "\nx".
            foreach (string strip in tobestripped)
            {
                filedata = filedata.Replace(strip, "");
            }

            return filedata;
        }

        public static Experiment GetDiagnosticsPVExperiment(List<SqlExperimentDetails> sqlExperimentDetailList)
        {
            var lstMeasurements = new List<MeasurementTO>();
            var exp = SqlExperiment.CreateExperimentFromSqlMeasurements(sqlExperimentDetailList);

            SqlExperimentDetails combinedDiagnosticsPvSQLMeasurement = null;
            var diagnosticsPrefix = "PcMeasureDiagnosticsPV.MeasurePV.PcMeasureDiagnosticsPV.";
            string sampleName = null;

            // Measurements are ordered newest first, and GroupBy keeps that order inside each
            // group, so First picks the newest measurement of each sample name. That record
            // becomes the combined record collecting the others' data. For sample S measured at
            // times 1, 2 and 3, the record from time 3 absorbs all three.
            foreach (var measurementSample in sqlExperimentDetailList.OrderByDescending(x => x.Datetime).GroupBy(a => a.SampleName).Select(it => it.First()).ToList())
            {
                combinedDiagnosticsPvSQLMeasurement = measurementSample;
                // The combined record's own measurement type is kept under the start key, unless
                // that key already exists.
                if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.start.MeasurementType"))
                {
                    combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.start.MeasurementType", combinedDiagnosticsPvSQLMeasurement.MeasurementType);
                }
                // The sample's measurements, including the combined record itself, are visited
                // oldest first. Because the prefixed keys are added only when absent, the earliest
                // measurement carrying a value supplies it: a heatertemp recorded at time 1 wins
                // over one at time 3.
                foreach (var measurement in sqlExperimentDetailList.Where(x => x.SampleName == combinedDiagnosticsPvSQLMeasurement.SampleName).OrderBy(x => x.Datetime))
                {
                    if (measurement.BlobDictionary.ContainsKey("heatertemp"))
                    {
                        var heaterTemp = measurement.BlobDictionary["heatertemp"] as string;
                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey(diagnosticsPrefix + "heatertemp"))
                        {
                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add(diagnosticsPrefix + "heatertemp", heaterTemp);
                        }
                    }

                    if (measurement.BlobDictionary.ContainsKey("heatertarget"))
                    {
                        var heaterTarget = measurement.BlobDictionary["heatertarget"] as string;
                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey(diagnosticsPrefix + "heatertarget"))
                        {
                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add(diagnosticsPrefix + "heatertarget", heaterTarget);
                        }
                    }

                    // Each non-empty data vector is sorted into one of five keys by a substring of
                    // its text. The first vector found for each key is kept. Two spellings lead to
                    // each key: ",5:1 mm," and ",5:1000d,6" both fill the 1000d key. A vector
                    // matching none of the substrings adds no key here.
                    if (measurement.BlobDictionary.ContainsKey(GlobalSettings.IDataVector))
                    {
                        var dataVectorText = measurement.BlobDictionary[GlobalSettings.IDataVector] as string;
                        if (!string.IsNullOrEmpty(dataVectorText))
                        {
                            if (dataVectorText.Contains(",5:1 mm,"))
                            {
                                if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.1000d"))
                                {
                                    combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.1000d", dataVectorText);
                                }
                            }
                            else if (dataVectorText.Contains(",5:.2 mm,"))
                            {
                                if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.200d"))
                                {
                                    combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.200d", dataVectorText);
                                }
                            }
                            else if (dataVectorText.Contains(",5:.1 mm,"))
                            {
                                if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.100d"))
                                {
                                    combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.100d", dataVectorText);
                                }
                            }
                            else if (dataVectorText.Contains(",5:.05 mm,"))
                            {
                                if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.50d"))
                                {
                                    combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.50d", dataVectorText);
                                }
                            }
                            else if (dataVectorText.Contains(",5:.03 mm,"))
                            {
                                if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.30d"))
                                {
                                    combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.30d", dataVectorText);
                                }
                            }

                            else if (dataVectorText.Contains(",5:1000d,6"))
                            {
                                if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.1000d"))
                                {
                                    combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.1000d", dataVectorText);
                                }
                            }
                            else if (dataVectorText.Contains(",5:200d,6"))
                            {
                                if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.200d"))
                                {
                                    combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.200d", dataVectorText);
                                }
                            }
                            else if (dataVectorText.Contains(",5:100d,6"))
                            {
                                if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.100d"))
                                {
                                    combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.100d", dataVectorText);
                                }
                            }
                            else if (dataVectorText.Contains(",5:50d,6"))
                            {
                                if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.50d"))
                                {
                                    combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.50d", dataVectorText);
                                }
                            }
                            else if (dataVectorText.Contains(",5:30d,6"))
                            {
                                if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.30d"))
                                {
                                    combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.30d", dataVectorText);
                                }
                            }
                        }                        
                    }

                    // Unlike the prefixed keys, the combined record's WorkflowArgs text and
                    // IsStandard flag are overwritten by every measurement that has non-empty
                    // WorkflowArgs, so the newest such measurement's values remain. Versions,
                    // experiment name and sample name are filled only while still empty.
                    if (measurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                    {
                        var workFlowBlob = measurement.BlobDictionary["WorkflowArgs"] as string;
                        if (!string.IsNullOrEmpty(workFlowBlob))
                        {
                            workFlowBlob = SpectralDataHelper.RemoveUnescapedQuotes(workFlowBlob);
                            var workFlowBlobDictionary = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(workFlowBlob);
                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary["WorkflowArgs"] = workFlowBlob;
                            if (workFlowBlobDictionary.ContainsKey("isstandard"))
                            {
                                combinedDiagnosticsPvSQLMeasurement.IsStandard = Convert.ToBoolean(workFlowBlobDictionary["isstandard"]);
                            }
                            if (workFlowBlobDictionary.ContainsKey("softwareversion"))
                            {
                                if (string.IsNullOrEmpty(combinedDiagnosticsPvSQLMeasurement.SoftwareVersion))
                                {
                                    combinedDiagnosticsPvSQLMeasurement.SoftwareVersion = (workFlowBlobDictionary["softwareversion"] ?? "1.0") as string;
                                }
                            }
                            if (workFlowBlobDictionary.ContainsKey("firmwareversion"))
                            {
                                if (string.IsNullOrEmpty(combinedDiagnosticsPvSQLMeasurement.FirmwareVersion))
                                {
                                    combinedDiagnosticsPvSQLMeasurement.FirmwareVersion = (workFlowBlobDictionary["firmwareversion"] ?? "144") as string;
                                }
                            }
                            if (workFlowBlobDictionary.ContainsKey("experimentname"))
                            {
                                string sqlExpName = workFlowBlobDictionary["experimentname"] as string;
                                if (string.IsNullOrEmpty(combinedDiagnosticsPvSQLMeasurement.ExperimentName))
                                {
                                    combinedDiagnosticsPvSQLMeasurement.ExperimentName = sqlExpName;
                                }
                            }
                            if (workFlowBlobDictionary.ContainsKey("samplename"))
                            {
                                sampleName = workFlowBlobDictionary["samplename"] as string;
                                if (string.IsNullOrEmpty(combinedDiagnosticsPvSQLMeasurement.SampleName))
                                {
                                    combinedDiagnosticsPvSQLMeasurement.SampleName = sampleName;
                                }
                            }

                        }

                        // The path length is read only from measurements whose blob has a
                        // WorkflowArgs key, empty or not. Each such measurement overwrites the
                        // previous value.
                        if (measurement.BlobDictionary.ContainsKey("LongestPedestalPathlength"))
                        {
                            var longestPedValue = measurement.BlobDictionary["LongestPedestalPathlength"] as string;
                            combinedDiagnosticsPvSQLMeasurement.LongestPedestalPathlength = longestPedValue;
                        }

                    }

                    if (measurement.GroupDataBlobStr != null)
                    {
                        // Here the group text is cleaned with RemoveUnescapedQuotes and by turning
                        // \" into a plain quote, not with Regex.Unescape, so other escapes stay as
                        // written. The parse result is not kept.
                        var strunescapedgrpblob = SpectralDataHelper.RemoveUnescapedQuotes(measurement.GroupDataBlobStr).Replace("\\\"", "\"");
                        TypeSerializer.DeserializeFromString<Dictionary<string, string>>(strunescapedgrpblob);
                        // The first group text seen for a GroupKey is stored under that key. When
                        // the key already exists, its stored text has \" turned into quotes. If
                        // AnalysisResult is still missing and Diagnostics_Pv is present,
                        // AnalysisResult is filled from the Diagnostics_Pv text.
                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey(measurement.GroupKey))
                        {
                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add(measurement.GroupKey, strunescapedgrpblob.Replace("\\\"", "\""));
                        }
                        else
                        {
                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary[measurement.GroupKey] = combinedDiagnosticsPvSQLMeasurement.BlobDictionary[measurement.GroupKey].ToString().Replace("\\\"", "\"");
                            if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey(GlobalSettings.ApplicationType_AnalysisResult) && combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("Diagnostics_Pv"))
                            {
                                combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add(GlobalSettings.ApplicationType_AnalysisResult, combinedDiagnosticsPvSQLMeasurement.BlobDictionary["Diagnostics_Pv"].ToString().Replace("\\\"", "\""));
                            }
                        }
                        // merge other blob values
                        foreach (var key in measurement.BlobDictionary.Keys)
                        {
                            // Only measurements with group data contribute their remaining blob
                            // keys. When the measurement is the combined record itself, every key
                            // is already present, so nothing is added to the dictionary being
                            // enumerated.
                            if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey(key))
                            {
                                combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add(key, measurement.BlobDictionary[key]);
                            }
                        }
                    }
                }

                // One transfer object is made per sample name, from its combined record.
                var m = MeasurementTOFromSqlMeasurement(combinedDiagnosticsPvSQLMeasurement);
                lstMeasurements.Add(m);
            }

            // The count covers only those combined records whose type is "Sample", so several runs
            // of one sample count once.
            exp.MeasurementCount = lstMeasurements.Where(x => x.MeasurementType == "Sample").Count();

            return exp;
        }

        public static Experiment GetDiagnosticsCameraExperiment(List<SqlExperimentDetails> sqlExperimentDetailList)
        {
            var lstMeasurements = new List<MeasurementTO>();
            var exp = SqlExperiment.CreateExperimentFromSqlMeasurements(sqlExperimentDetailList);

            // Unlike the PV method, each measurement is enriched and converted on its own. Nothing
            // is combined across measurements.
            var diagnosticsPrefix = "PcModeDiagnosticsImageCheck.MeasureDiagCamera.PcModeDiagnosticsImageCheck.";

            foreach (var measurement in sqlExperimentDetailList)
            {
                if (measurement.BlobDictionary.ContainsKey("DiagnosticsImageData"))
                {
                    // we need to extract the key names from the diagnostics data
                    // and add it as an independent key/value in the blobdictionary
                    var diagJson = measurement.BlobDictionary["DiagnosticsImageData"] as string;
                    // The diagnostics image data is stored as text and must parse as a
                    // string-to-string dictionary.
                    var diagDic = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(diagJson);
                    {
                        // The ImageCaptureResult key acts as a done marker. Once it exists, a
                        // later run over the same record skips the expansion. Each image-data
                        // entry is then added twice, under its own name and under the ImageCapture
                        // prefix; {"focus":"ok"} yields both "focus" and
                        // "PcModeDiagnosticsImageCheck.ImageCapture.focus". Keys already present
                        // keep their values.
                        if (!measurement.BlobDictionary.ContainsKey("PcModeDiagnosticsImageCheck.ImageCapture.ImageCaptureResult"))
                        {
                            measurement.BlobDictionary.Add("PcModeDiagnosticsImageCheck.ImageCapture.ImageCaptureResult", diagJson);
                            foreach (var diag in diagDic)
                            {
                                if (!measurement.BlobDictionary.ContainsKey(diag.Key))
                                {
                                    measurement.BlobDictionary.Add(diag.Key, diag.Value);
                                }

                                if (!measurement.BlobDictionary.ContainsKey($"PcModeDiagnosticsImageCheck.ImageCapture.{diag.Key}"))
                                {
                                    measurement.BlobDictionary.Add($"PcModeDiagnosticsImageCheck.ImageCapture.{diag.Key}", diag.Value);
                                }
                            }
                        }
                    }

                }

                // The heater target is copied under the prefixed key unless that key is already
                // filled.
                if (measurement.BlobDictionary.ContainsKey("heatertarget"))
                {
                    var heaterTarget = measurement.BlobDictionary["heatertarget"] as string;
                    if (!measurement.BlobDictionary.ContainsKey(diagnosticsPrefix + "heatertarget"))
                    {
                        measurement.BlobDictionary.Add(diagnosticsPrefix + "heatertarget", heaterTarget);
                    }
                }

                // The cleaned WorkflowArgs text replaces the stored one. IsStandard is taken from
                // it, and versions are filled only while empty.
                if (measurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                {
                    var workFlowBlob = measurement.BlobDictionary["WorkflowArgs"] as string;
                    Dictionary<string, object> workFlowBlobDictionary = null;
                    if (!string.IsNullOrEmpty(workFlowBlob))
                    {
                        workFlowBlob = SpectralDataHelper.RemoveUnescapedQuotes(workFlowBlob);
                        workFlowBlobDictionary = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(workFlowBlob);
                        measurement.BlobDictionary["WorkflowArgs"] = workFlowBlob;
                        if (workFlowBlobDictionary.ContainsKey("isstandard"))
                        {
                            measurement.IsStandard = Convert.ToBoolean(workFlowBlobDictionary["isstandard"]);
                        }
                        if (workFlowBlobDictionary.ContainsKey("softwareversion"))
                        {
                            if (string.IsNullOrEmpty(measurement.SoftwareVersion))
                            {
                                measurement.SoftwareVersion = (workFlowBlobDictionary["softwareversion"] ?? "1.0") as string;
                            }
                        }
                        if (workFlowBlobDictionary.ContainsKey("firmwareversion"))
                        {
                            if (string.IsNullOrEmpty(measurement.FirmwareVersion))
                            {
                                measurement.FirmwareVersion = (workFlowBlobDictionary["firmwareversion"] ?? "144") as string;
                            }
                        }
                    }
                }

                // A non-string path length value yields null through the as cast.
                if (measurement.BlobDictionary.ContainsKey("LongestPedestalPathlength"))
                {
                    var longestPedValue = measurement.BlobDictionary["LongestPedestalPathlength"] as string;
                    measurement.LongestPedestalPathlength = longestPedValue;
                }

                // This is the same group merge the conversion below performs. Because every key is
                // guarded by ContainsKey, the conversion's second pass adds nothing new.
                if (measurement.GroupDataBlobStr != null)
                {
                    var strunescapedgrpblob = System.Text.RegularExpressions.Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(measurement.GroupDataBlobStr));
                    Dictionary<string, string> dicGroupData = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(strunescapedgrpblob);
                    if (!measurement.BlobDictionary.ContainsKey(measurement.GroupKey))
                    {
                        measurement.BlobDictionary.Add(measurement.GroupKey, strunescapedgrpblob);
                    }

                    foreach (var key in dicGroupData.Keys)
                    {
                        if (!measurement.BlobDictionary.ContainsKey(key))
                        {
                            measurement.BlobDictionary.Add(key, dicGroupData[key]);
                        }
                    }
                }

                var m = MeasurementTOFromSqlMeasurement(measurement);
                lstMeasurements.Add(m);
            }

            // Every record becomes one transfer object, and only those typed "Sample" are counted.
            exp.MeasurementCount = lstMeasurements.Where(x => x.MeasurementType == "Sample").Count();

            return exp;
        }

        public static Experiment GetDiagnosticsIntensityCheckExperiment(List<SqlExperimentDetails> sqlExperimentDetailList)
        {
            var lstMeasurements = new List<MeasurementTO>();
            var exp = SqlExperiment.CreateExperimentFromSqlMeasurements(sqlExperimentDetailList);

            SqlExperimentDetails combiDiagnosticsIntensitySqlMeasurement = null;
            var diagnosticsPrefix = "PcMeasureDiagnosticsIntensityCheck.MeasurePV.PcMeasureDiagnosticsPV.";

            // Without an ordering, First takes the earliest record of each sample name in list
            // order as the combined record, not the newest as in the PV method.
            foreach (var measurementSample in sqlExperimentDetailList.GroupBy(a => a.SampleName).Select(it => it.First()).ToList())
            {
                combiDiagnosticsIntensitySqlMeasurement = measurementSample;
                if (!combiDiagnosticsIntensitySqlMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsIntensityCheck.start.MeasurementType"))
                {
                    combiDiagnosticsIntensitySqlMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.start.MeasurementType", combiDiagnosticsIntensitySqlMeasurement.MeasurementType);
                }
                // As in the PV method, visiting oldest first makes the earliest available heater
                // values win for the prefixed keys.
                foreach (var measurement in sqlExperimentDetailList.Where(x => x.SampleName == measurementSample.SampleName).OrderBy(x => x.Datetime))
                {
                    if (measurement.BlobDictionary.ContainsKey("heatertemp"))
                    {
                        var heaterTemp = measurement.BlobDictionary["heatertemp"] as string;
                        if (!combiDiagnosticsIntensitySqlMeasurement.BlobDictionary.ContainsKey(diagnosticsPrefix + "heatertemp"))
                        {
                            combiDiagnosticsIntensitySqlMeasurement.BlobDictionary.Add(diagnosticsPrefix + "heatertemp", heaterTemp);
                        }
                    }

                    if (measurement.BlobDictionary.ContainsKey("heatertarget"))
                    {
                        var heaterTarget = measurement.BlobDictionary["heatertarget"] as string;
                        if (!combiDiagnosticsIntensitySqlMeasurement.BlobDictionary.ContainsKey(diagnosticsPrefix + "heatertarget"))
                        {
                            combiDiagnosticsIntensitySqlMeasurement.BlobDictionary.Add(diagnosticsPrefix + "heatertarget", heaterTarget);
                        }
                    }

                    if (measurement.BlobDictionary.ContainsKey(GlobalSettings.IDataVector))
                    {
                        var dataVectorText = measurement.BlobDictionary[GlobalSettings.IDataVector] as string;
                        if (!string.IsNullOrEmpty(dataVectorText))
                        {
                            // The vector text is run through parsing, and the result is not kept.
                            // The substring tests below decide which intensity key receives the
                            // text, and the first vector per key wins.
                            dataVectorText.DeserializeDVFromString();
                            {
                                if (dataVectorText.Contains(",5:UV,"))
                                {
                                    if (!combiDiagnosticsIntensitySqlMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleUV"))
                                    {
                                        combiDiagnosticsIntensitySqlMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleUV", dataVectorText);
                                    }
                                }
                                else if (dataVectorText.Contains(",5:Vis,"))
                                {
                                    if (!combiDiagnosticsIntensitySqlMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleVis"))
                                    {
                                        combiDiagnosticsIntensitySqlMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleVis", dataVectorText);
                                    }
                                }
                                else if (dataVectorText.Contains(",5:Bias,"))
                                {
                                    if (!combiDiagnosticsIntensitySqlMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleBias"))
                                    {
                                        combiDiagnosticsIntensitySqlMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleBias", dataVectorText);
                                    }
                                }
                            }
                        }
                    }

                    // WorkflowArgs is cleaned in place on each measurement. Nothing from it is
                    // copied into the combined record.
                    if (measurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                    {
                        var workFlowBlob = measurement.BlobDictionary["WorkflowArgs"] as string;

                        if (!(string.IsNullOrEmpty(workFlowBlob)))
                        {
                            workFlowBlob = SpectralDataHelper.RemoveUnescapedQuotes(workFlowBlob);
                            measurement.BlobDictionary["WorkflowArgs"] = workFlowBlob;
                        }
                    }

                    if (measurement.BlobDictionary.ContainsKey("LongestPedestalPathlength"))
                    {
                        var longestPedValue = measurement.BlobDictionary["LongestPedestalPathlength"] as string;
                        measurement.LongestPedestalPathlength = longestPedValue;
                    }

                    // Group data from every measurement of the sample is merged into the combined
                    // record. The whole text is stored under the GroupKey, then the inner keys
                    // follow, and the first value for each key is kept.
                    if (measurement.GroupDataBlobStr != null)
                    {
                        var strunescapedgrpblob = System.Text.RegularExpressions.Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(measurement.GroupDataBlobStr));
                        Dictionary<string, string> dicGroupData = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(strunescapedgrpblob);
                        if (!combiDiagnosticsIntensitySqlMeasurement.BlobDictionary.ContainsKey(measurement.GroupKey))
                        {
                            combiDiagnosticsIntensitySqlMeasurement.BlobDictionary.Add(measurement.GroupKey, strunescapedgrpblob);
                        }
                        foreach (var key in dicGroupData.Keys)
                        {
                            if (!combiDiagnosticsIntensitySqlMeasurement.BlobDictionary.ContainsKey(key))
                            {
                                combiDiagnosticsIntensitySqlMeasurement.BlobDictionary.Add(key, dicGroupData[key]);
                            }
                        }
                    }

                }

                // The comparison with "DIAGNOSTICSINTENSITY" is exact and case-sensitive. For such
                // a record without an analysis result, its BlobData text is stored as that result.
                if ((combiDiagnosticsIntensitySqlMeasurement.GroupKey == "DIAGNOSTICSINTENSITY") && (!combiDiagnosticsIntensitySqlMeasurement.BlobDictionary.ContainsKey(GlobalSettings.ApplicationType_AnalysisResult)))
                {
                    combiDiagnosticsIntensitySqlMeasurement.BlobDictionary.Add(GlobalSettings.ApplicationType_AnalysisResult, combiDiagnosticsIntensitySqlMeasurement.BlobData);
                }

                var m = MeasurementTOFromSqlMeasurement(combiDiagnosticsIntensitySqlMeasurement);
                lstMeasurements.Add(m);
            }

            // One transfer object exists per sample name, and only those typed "Sample" are
            // counted.
            exp.MeasurementCount = lstMeasurements.Where(x => x.MeasurementType == "Sample").Count();

            return exp;
        }


        public static Experiment GetCustomMethodExperiment(List<SqlExperimentDetails> sqlExperimentDetailList)
        {
            // Works in two passes over the same list. The first pass builds one shared dictionary
            // from the quant results and group data of all measurements. The second pass copies it
            // into every measurement, so each measurement also receives keys found only in later
            // ones.
            var lstMeasurements = new List<MeasurementTO>();
            var exp = SqlExperiment.CreateExperimentFromSqlMeasurements(sqlExperimentDetailList);

            // quantBlobDic stays null until the first quant result or group text is found. The
            // first source seeds it as a copy, and later sources only add missing keys.
            Dictionary<string, object> quantBlobDic = null;
            CustomMethodData methodData = null;

            foreach (var measurement in sqlExperimentDetailList)
            {
                if (measurement.BlobDictionary.ContainsKey("quant"))
                {
                    var quant = measurement.BlobDictionary["quant"] as string;
                    // Only non-empty quant text in which "PARAM" appears after the first character
                    // is used. Text starting with "PARAM" or lacking it is skipped, and the
                    // measurement is not flagged as a standard.
                    if (!string.IsNullOrEmpty(quant) && quant.IndexOf("PARAM")>0)
                    {
                        var quantResultDic = SpectralDataHelper.GetQuantResultDictionary(quant.DeSerializeSpectrumResults());
                        if (quantBlobDic == null)
                        {
                            quantBlobDic = new Dictionary<string, object>(quantResultDic);
                        }
                        foreach (var keyvalue in quantResultDic.Where(a => !quantBlobDic.ContainsKey(a.Key)))
                        {
                            quantBlobDic.Add(keyvalue.Key, keyvalue.Value);
                        }
                        // QuantMethodState is set to true once, on the first quant result found.
                        if (!quantBlobDic.ContainsKey(GlobalSettings.QuantMethodState))
                        {
                            quantBlobDic.Add(GlobalSettings.QuantMethodState, true);
                        }
                        // Any measurement that supplied a quant result is flagged as a standard.
                        measurement.IsStandard = true;
                    }
                }

                if (!string.IsNullOrEmpty(measurement.GroupDataBlobStr))
                {
                    var blob = measurement.GroupDataBlobStr;
                    // Group text is unescaped only for records with an empty SQL field. Records
                    // that carry SQL text are parsed as stored.
                    if (string.IsNullOrEmpty(measurement.SQL))
                    {
                        blob = System.Text.RegularExpressions.Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(blob));
                    }
                    var groupBlobDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(blob);
                    if (quantBlobDic == null)
                    {
                        quantBlobDic = new Dictionary<string, object>(groupBlobDic);
                    }

                    foreach (var keyvalue in groupBlobDic)
                    {
                        if (!quantBlobDic.ContainsKey(keyvalue.Key))
                        {
                            quantBlobDic.Add(keyvalue.Key, keyvalue.Value);
                        }
                        // The first ConcentrationXYPairs value seen is also kept under
                        // "absconcpairs", and later pairs do not replace it.
                        if (!quantBlobDic.ContainsKey("absconcpairs") && keyvalue.Key == "ConcentrationXYPairs")
                        {
                            quantBlobDic.Add("absconcpairs", keyvalue.Value);
                        }

                    }

                    // The presence of a standard curve turns on the curve status flag, unless the
                    // flag is already set.
                    if (quantBlobDic.ContainsKey(GlobalSettings.StandardCurve) && !quantBlobDic.ContainsKey(GlobalSettings.StandardsCurveStatus))
                    {
                        quantBlobDic.Add(GlobalSettings.StandardsCurveStatus, true);
                    }

                    // Stored curve names are mapped to GlobalSettings values the same way
                    // ConvertCurveType does. A name not in the list, or one already mapped, is
                    // left as it is.
                    if (quantBlobDic.TryGetValue("Curvetype", out object curveTypeVal))
                    {
                        if (curveTypeVal.ToString() == "linear")
                        {
                            quantBlobDic["Curvetype"] = GlobalSettings.ApplicationType_Linear;
                        }
                        else if (curveTypeVal.ToString() == "2ndorderpolynomial")
                        {
                            quantBlobDic["Curvetype"] = GlobalSettings.ApplicationType_SecondOrderPoly;
                        }
                        else if (curveTypeVal.ToString() == "3rdorderpolynomial")
                        {
                            quantBlobDic["Curvetype"] = GlobalSettings.ApplicationType_ThirdOrderPoly;
                        }
                        else if (curveTypeVal.ToString() == "2ndorderthroughzero")
                        {
                            quantBlobDic["Curvetype"] = GlobalSettings.ApplicationType_SecondOrderPolyThruZero;
                        }
                        else if (curveTypeVal.ToString() == "linearthroughzero")
                        {
                            quantBlobDic["Curvetype"] = GlobalSettings.ApplicationType_LinearThruZero;
                        }
                        else if (curveTypeVal.ToString() == "3rdorderthroughzero")
                        {
                            quantBlobDic["Curvetype"] = GlobalSettings.ApplicationType_ThirdOrderPolyThruZero;
                        }
                    }
                }
                if (measurement.GroupDataBlobStr != null)
                {
                    // This block always unescapes the group text, whatever the SQL field holds.
                    // The whole text goes under GroupKey in both the record and the shared
                    // dictionary, and the inner keys go into the shared dictionary only. The
                    // record receives them in the second pass.
                    var strunescapedgrpblob = System.Text.RegularExpressions.Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(measurement.GroupDataBlobStr));
                    Dictionary<string, string> dicGroupData = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(strunescapedgrpblob);
                    if (!measurement.BlobDictionary.ContainsKey(measurement.GroupKey))
                    {
                        measurement.BlobDictionary.Add(measurement.GroupKey, strunescapedgrpblob);
                        
                    }
                    if(!quantBlobDic.ContainsKey(measurement.GroupKey))
                    {
                        quantBlobDic.Add(measurement.GroupKey, strunescapedgrpblob);
                    }
                    foreach (var key in dicGroupData.Keys)
                    {
                        if (!quantBlobDic.ContainsKey(key))
                        {
                            quantBlobDic.Add(key, dicGroupData[key]);
                        }
                    }
                }

            }

            // The second pass runs only after the shared dictionary is complete, so every
            // measurement can receive every key it holds.
            foreach (var measurement in sqlExperimentDetailList)
            {


                if (measurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                {
                    string workFlowBlob = measurement.BlobDictionary["WorkflowArgs"] as string;
                    if (!string.IsNullOrEmpty(workFlowBlob))
                    {
                        workFlowBlob = SpectralDataHelper.RemoveUnescapedQuotes(workFlowBlob);
                        Dictionary<string, object> workFlowBlobDictionary = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(workFlowBlob);
                        if (workFlowBlobDictionary.ContainsKey("softwareversion"))
                        {
                            if (string.IsNullOrEmpty(measurement.SoftwareVersion))
                            {
                                measurement.SoftwareVersion = (workFlowBlobDictionary["softwareversion"] ?? "1.0") as string;
                            }
                        }

                        // Measurements whose type equals the Standard setting are flagged as
                        // standards, in addition to those that supplied a quant result in the
                        // first pass.
                        if (measurement.MeasurementType == GlobalSettings.Standard)
                        {
                            if (!workFlowBlobDictionary.ContainsKey(GlobalSettings.IsStandardSample))
                            {
                                workFlowBlobDictionary.Add(GlobalSettings.IsStandardSample, true);
                            }
                            measurement.IsStandard = true;
                        }

                        // The method parameters are serialized twice over: the workflow entry
                        // holds a dictionary as text, and its custom-method entry holds a
                        // CustomMethodParametersInfo as text. When several measurements carry
                        // parameters, the last one read builds methodData, stamped with the
                        // experiment's end time, user name and tags.
                        if (workFlowBlobDictionary.TryGetValue(GlobalSettings.MethodParams, out object allMethodParams))
                        {
                            var allMethodParamsDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(allMethodParams.ToString());
                            if (allMethodParamsDic.TryGetValue(GlobalSettings.CustomMethod_Params, out object customMethodParams))
                            {
                                var customMethodParamsInfo = TypeSerializer.DeserializeFromString<DataStorage.SharedObjects.CustomMethodParametersInfo>(customMethodParams.ToString());
                                List<string> lstTagStrings = null;
                                if (exp.Tags != null)
                                {
                                    lstTagStrings = SqlExperiment.GetLstTagStrings(exp.Tags);
                                }
                                methodData = new CustomMethodData { Method = customMethodParamsInfo, CreationDate = exp.EndTime, Author = exp.UserName, Tags = lstTagStrings };
                            }
                        }

                        measurement.BlobDictionary["WorkflowArgs"] = workFlowBlob;
                    }
                }

                if (measurement.BlobDictionary.ContainsKey("LongestPedestalPathlength"))
                {
                    var longestPedValue = measurement.BlobDictionary["LongestPedestalPathlength"] as string;
                    measurement.LongestPedestalPathlength = longestPedValue;
                }

                // With no quant or group data, the empty fallback dictionary lets the loop run
                // with nothing to copy. The record's own keys are never overwritten.
                foreach (var keyvalue in quantBlobDic ?? new Dictionary<string, object>())
                {
                    if (!measurement.BlobDictionary.ContainsKey(keyvalue.Key))
                    {
                        measurement.BlobDictionary.Add(keyvalue.Key, keyvalue.Value);
                    }
                }

                // Every measurement still lacking an analysis result receives the same shared
                // dictionary instance, or null when no quant or group data was found, since
                // Dictionary allows null values.
                if (!measurement.BlobDictionary.ContainsKey(GlobalSettings.ApplicationType_AnalysisResult))
                {
                    measurement.BlobDictionary.Add(GlobalSettings.ApplicationType_AnalysisResult, quantBlobDic);
                }

                var m = MeasurementTOFromSqlMeasurement(measurement);
                lstMeasurements.Add(m);
            }

            if (methodData != null)
            {
                methodData = null;
            }

            // Every record is converted, and only those typed "Sample" are counted.
            exp.MeasurementCount = lstMeasurements.Where(x => x.MeasurementType == "Sample").Count();

            return exp;
        }

        public static Experiment GetNucleicExperiment(List<SqlExperimentDetails> sqlExperimentDetailList)
        {
            // Follows the same two passes as GetCustomMethodExperiment. The first pass builds one
            // shared dictionary from quant results and group data, and the second copies it into
            // each measurement before conversion.
            var lstMeasurements = new List<MeasurementTO>();
            var exp = SqlExperiment.CreateExperimentFromSqlMeasurements(sqlExperimentDetailList);


            Dictionary<string, object> quantBlobDic = null;
            CustomMethodData methodData = null;

            foreach (var measurement in sqlExperimentDetailList)
            {
                if (measurement.BlobDictionary.ContainsKey("quant"))
                {
                    var quant = measurement.BlobDictionary["quant"] as string;
                    // As in the custom method path, quant text counts only when "PARAM" appears
                    // after its first character.
                    if (!string.IsNullOrEmpty(quant) && quant.IndexOf("PARAM") > 0)
                    {
                        var quantResultDic = SpectralDataHelper.GetQuantResultDictionary(quant.DeSerializeSpectrumResults());
                        if (quantBlobDic == null)
                        {
                            quantBlobDic = new Dictionary<string, object>(quantResultDic);
                        }
                        foreach (var keyvalue in quantResultDic.Where(a => !quantBlobDic.ContainsKey(a.Key)))
                        {
                            quantBlobDic.Add(keyvalue.Key, keyvalue.Value);
                        }
                        if (!quantBlobDic.ContainsKey(GlobalSettings.QuantMethodState))
                        {
                            quantBlobDic.Add(GlobalSettings.QuantMethodState, true);
                        }
                        measurement.IsStandard = true;
                    }
                }

                if (!string.IsNullOrEmpty(measurement.GroupDataBlobStr))
                {
                    var blob = measurement.GroupDataBlobStr;
                    // Group text is unescaped before parsing only when the record's SQL field is
                    // empty.
                    if (string.IsNullOrEmpty(measurement.SQL))
                    {
                        blob = System.Text.RegularExpressions.Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(blob));

                    }
                    var groupBlobDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(blob);
                    if (quantBlobDic == null)
                    {
                        quantBlobDic = new Dictionary<string, object>(groupBlobDic);
                    }

                    foreach (var keyvalue in groupBlobDic)
                    {
                        if (!quantBlobDic.ContainsKey(keyvalue.Key))
                        {
                            quantBlobDic.Add(keyvalue.Key, keyvalue.Value);
                        }
                        if (!quantBlobDic.ContainsKey("absconcpairs") && keyvalue.Key == "ConcentrationXYPairs")
                        {
                            quantBlobDic.Add("absconcpairs", keyvalue.Value);
                        }

                    }

                    if (quantBlobDic.ContainsKey(GlobalSettings.StandardCurve) && !quantBlobDic.ContainsKey(GlobalSettings.StandardsCurveStatus))
                    {
                        quantBlobDic.Add(GlobalSettings.StandardsCurveStatus, true);
                    }

                    // Curve names are mapped the same way as in ConvertCurveType, and unknown
                    // names stay as written.
                    if (quantBlobDic.TryGetValue("Curvetype", out object curveTypeVal))
                    {
                        if (curveTypeVal.ToString() == "linear")
                        {
                            quantBlobDic["Curvetype"] = GlobalSettings.ApplicationType_Linear;
                        }
                        else if (curveTypeVal.ToString() == "2ndorderpolynomial")
                        {
                            quantBlobDic["Curvetype"] = GlobalSettings.ApplicationType_SecondOrderPoly;
                        }
                        else if (curveTypeVal.ToString() == "3rdorderpolynomial")
                        {
                            quantBlobDic["Curvetype"] = GlobalSettings.ApplicationType_ThirdOrderPoly;
                        }
                        else if (curveTypeVal.ToString() == "2ndorderthroughzero")
                        {
                            quantBlobDic["Curvetype"] = GlobalSettings.ApplicationType_SecondOrderPolyThruZero;
                        }
                        else if (curveTypeVal.ToString() == "linearthroughzero")
                        {
                            quantBlobDic["Curvetype"] = GlobalSettings.ApplicationType_LinearThruZero;
                        }
                        else if (curveTypeVal.ToString() == "3rdorderthroughzero")
                        {
                            quantBlobDic["Curvetype"] = GlobalSettings.ApplicationType_ThirdOrderPolyThruZero;
                        }
                    }
                }
                // The whole unescaped group text is added under GroupKey to both the record and
                // the shared dictionary. The inner keys go to the shared dictionary only.
                if (measurement.GroupDataBlobStr != null)
                {
                    var strunescapedgrpblob = System.Text.RegularExpressions.Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(measurement.GroupDataBlobStr));
                    Dictionary<string, string> dicGroupData = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(strunescapedgrpblob);
                    if (!measurement.BlobDictionary.ContainsKey(measurement.GroupKey))
                    {
                        measurement.BlobDictionary.Add(measurement.GroupKey, strunescapedgrpblob);

                    }
                    if (!quantBlobDic.ContainsKey(measurement.GroupKey))
                    {
                        quantBlobDic.Add(measurement.GroupKey, strunescapedgrpblob);
                    }
                    foreach (var key in dicGroupData.Keys)
                    {
                        if (!quantBlobDic.ContainsKey(key))
                        {
                            quantBlobDic.Add(key, dicGroupData[key]);
                        }
                    }
                }

            }

            // This pass needs the first one finished so each measurement receives keys found
            // anywhere in the list.
            foreach (var measurement in sqlExperimentDetailList)
            {


                if (measurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                {
                    string workFlowBlob = measurement.BlobDictionary["WorkflowArgs"] as string;
                    if (!string.IsNullOrEmpty(workFlowBlob))
                    {
                        workFlowBlob = SpectralDataHelper.RemoveUnescapedQuotes(workFlowBlob);
                        Dictionary<string, object> workFlowBlobDictionary = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(workFlowBlob);
                        if (workFlowBlobDictionary.ContainsKey("softwareversion"))
                        {
                            if (string.IsNullOrEmpty(measurement.SoftwareVersion))
                            {
                                measurement.SoftwareVersion = (workFlowBlobDictionary["softwareversion"] ?? "1.0") as string;
                            }
                        }

                        if (measurement.MeasurementType == GlobalSettings.Standard)
                        {
                            if (!workFlowBlobDictionary.ContainsKey(GlobalSettings.IsStandardSample))
                            {
                                workFlowBlobDictionary.Add(GlobalSettings.IsStandardSample, true);
                            }
                            measurement.IsStandard = true;
                        }

                        if (workFlowBlobDictionary.TryGetValue(GlobalSettings.MethodParams, out object allMethodParams))
                        {
                            var allMethodParamsDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(allMethodParams.ToString());
                            if (allMethodParamsDic.TryGetValue(GlobalSettings.CustomMethod_Params, out object customMethodParams))
                            {
                                var customMethodParamsInfo = TypeSerializer.DeserializeFromString<DataStorage.SharedObjects.CustomMethodParametersInfo>(customMethodParams.ToString());
                                List<string> lstTagStrings = null;
                                if (exp.Tags != null)
                                {
                                    lstTagStrings = SqlExperiment.GetLstTagStrings(exp.Tags);
                                }
                                methodData = new CustomMethodData { Method = customMethodParamsInfo, CreationDate = exp.EndTime, Author = exp.UserName, Tags = lstTagStrings };
                            }
                        }

                        measurement.BlobDictionary["WorkflowArgs"] = workFlowBlob;
                    }
                }

                if (measurement.BlobDictionary.ContainsKey("LongestPedestalPathlength"))
                {
                    var longestPedValue = measurement.BlobDictionary["LongestPedestalPathlength"] as string;
                    measurement.LongestPedestalPathlength = longestPedValue;
                }

                // Shared keys are added only where the record lacks them. An empty fallback
                // handles the case where no quant data was found.
                foreach (var keyvalue in quantBlobDic ?? new Dictionary<string, object>())
                {
                    if (!measurement.BlobDictionary.ContainsKey(keyvalue.Key))
                    {
                        measurement.BlobDictionary.Add(keyvalue.Key, keyvalue.Value);
                    }
                }

                if (!measurement.BlobDictionary.ContainsKey(GlobalSettings.ApplicationType_AnalysisResult))
                {
                    // Records without an analysis result all share the same dictionary instance as
                    // that result.
                    measurement.BlobDictionary.Add(GlobalSettings.ApplicationType_AnalysisResult, quantBlobDic);
                }

                var m = MeasurementTOFromSqlMeasurement(measurement);
                lstMeasurements.Add(m);
            }

            if (methodData != null)
            {
                methodData = null;
            }

            exp.MeasurementCount = lstMeasurements.Where(x => x.MeasurementType == "Sample").Count();

            return exp;
        }


        public static Experiment GetProteinExperiment(List<SqlExperimentDetails> sqlExperimentDetailList)
        {
            var lstMeasurements = new List<MeasurementTO>();
            var exp = SqlExperiment.CreateExperimentFromSqlMeasurements(sqlExperimentDetailList);


            // Protein definitions are collected by name, and analysis alerts are collected per
            // measurement in one list that is emptied after each conversion.
            ProteinMethodData proteinMethod = null;
            Dictionary<string, ProteinMethodData> dicProteinMethods = new Dictionary<string, ProteinMethodData>();
            List<AnalysisAlertMetaData> alerts = new List<AnalysisAlertMetaData>();
            foreach (var measurement in sqlExperimentDetailList)
            {

                if (measurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                {
                    string workFlowBlob = measurement.BlobDictionary["WorkflowArgs"] as string;
                    if (!string.IsNullOrEmpty(workFlowBlob))
                    {
                        workFlowBlob = SpectralDataHelper.RemoveUnescapedQuotes(workFlowBlob);
                        Dictionary<string, object> workFlowBlobDictionary = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(workFlowBlob);
                        // A measurement defines a custom protein only when its workflow arguments
                        // have "customproteinname". That entry also requires "sampletype", and the
                        // indexer throws KeyNotFoundException if it is missing.
                        if (workFlowBlobDictionary.ContainsKey("customproteinname"))
                        {
                            string proteinName = workFlowBlobDictionary["customproteinname"].ToString();
                            proteinMethod = new ProteinMethodData { Name = proteinName };
                            string sampleType = workFlowBlobDictionary["sampletype"].ToString();
                            if (sampleType == GlobalSettings.ApplicationType_OtherProteinE1)
                            {
                                double extCoeff;
                                // Numbers are parsed with the invariant culture and thousands
                                // separators allowed, so "1,234.5" gives 1234.5. Text that does
                                // not parse leaves the property unset. The E1 type needs
                                // "extcoef", and the molar type needs "e1000" and "mw".
                                if (double.TryParse(workFlowBlobDictionary["extcoef"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out extCoeff))
                                {
                                    proteinMethod.ExtCoeff = extCoeff;
                                }
                                proteinMethod.ProteinSubType = ProteinMethodData.ProteinSubType_Mass;
                            }
                            else if (sampleType == GlobalSettings.ApplicationType_OtherProteinEmw)
                            {
                                double ext1000Coeff;
                                if (double.TryParse(workFlowBlobDictionary["e1000"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out ext1000Coeff))
                                {
                                    proteinMethod.ExtCoeff1000 = ext1000Coeff;
                                }
                                double molarWeight;
                                if (double.TryParse(workFlowBlobDictionary["mw"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out molarWeight))
                                {
                                    proteinMethod.MolWeight = molarWeight;
                                }
                                proteinMethod.ProteinSubType = ProteinMethodData.ProteinSubType_Molar;
                            }
                            // The first definition seen for a protein name is kept, and later ones
                            // with the same name are ignored.
                            if (proteinMethod != null && !dicProteinMethods.ContainsKey(proteinName))
                            {
                                dicProteinMethods.Add(proteinName, proteinMethod);
                            }                              
                        }
                        measurement.BlobDictionary["WorkflowArgs"] = workFlowBlob;
                    }
                }

                // Each analysis result key present in the blob adds one alert for this
                // measurement. The stored value is normally text that parses to a dictionary with
                // "MeasurementId" and "HelpStatus" entries; a missing entry throws
                // KeyNotFoundException and a malformed id throws FormatException.
                if (measurement.BlobDictionary.ContainsKey(WibAnalysisResult.WibAnalysisResults_Purity_260_230))
                {
                    AnalysisAlertMetaData alertMD = null;
                    try
                    {
                        // The nested WibMetaData initializer has no new, so it sets properties on
                        // the WibMetaData object AnalysisAlertMetaData already holds instead of
                        // creating one.
                        var blobDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurement.BlobDictionary[WibAnalysisResult.WibAnalysisResults_Purity_260_230].ToString());
                        alertMD = new AnalysisAlertMetaData
                        {
                            MeasurementId = new System.Guid(blobDic["MeasurementId"].ToString()),
                            WibMetaData =
                            {
                                MeasurementId = new System.Guid(blobDic["MeasurementId"].ToString()),
                                AnalysisType = "PurityRatio",
                                ComponentName = DataStorage.SharedObjects.MeasurementConstants.A260A230,
                                HelpStatus = blobDic["HelpStatus"].ToString(),
                            },
                            MetaDataType = AnalysisMetaDataType.WibTypes,
                            AdditionalResults = blobDic,
                        };
                    }
                    catch (IndexOutOfRangeException)
                    {
                        // Only IndexOutOfRangeException leads here, where the stored value is cast
                        // to the typed purity result and copied into a deconvolution result. A
                        // value of another type makes the cast throw InvalidCastException.
                        var legacy = (WibPurityRatioResult)measurement.BlobDictionary[WibAnalysisResult.WibAnalysisResults_Purity_260_230];
                        var deconResult = new DeconvolutionResult
                        {
                            AnalysisType = legacy.AnalysisType,
                            MeasurementId = legacy.MeasurementId,
                            ComponentName = legacy.ComponentName,
                            HelpStatus = legacy.HelpStatus,
                            HelpLevels = legacy.HelpLevels,
                            Spectra = legacy.WibSpectra,
                            Results = legacy.WibResults
                        };
                        alertMD = new AnalysisAlertMetaData
                        {
                            MeasurementId = legacy.MeasurementId,
                            WibMetaData =
                            {
                                AnalysisType = legacy.AnalysisType,
                                MeasurementId = legacy.MeasurementId,
                                ComponentName = legacy.ComponentName,
                                HelpStatus = legacy.HelpStatus
                            },
                            MetaDataType = AnalysisMetaDataType.WibTypes,
                            AdditionalResults = legacy.WibResults,
                            DeconvolutionResults = new List<DeconvolutionResult>() { deconResult }
                        };
                    }
                    alerts.Add(alertMD);
                }

                // Handled like the 260/230 ratio but under its own key and component name.
                if (measurement.BlobDictionary.ContainsKey(WibAnalysisResult.WibAnalysisResults_Purity_260_280))
                {
                    AnalysisAlertMetaData alertMD = null;
                    try
                    {
                        var blobDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurement.BlobDictionary[WibAnalysisResult.WibAnalysisResults_Purity_260_280].ToString());
                        alertMD = new AnalysisAlertMetaData
                        {
                            MeasurementId = new System.Guid(blobDic["MeasurementId"].ToString()),
                            WibMetaData =
                            {
                                MeasurementId = new System.Guid(blobDic["MeasurementId"].ToString()),
                                AnalysisType = "PurityRatio",
                                ComponentName = DataStorage.SharedObjects.MeasurementConstants.A260A280,
                                HelpStatus = blobDic["HelpStatus"].ToString(),
                            },
                            MetaDataType = AnalysisMetaDataType.WibTypes,
                            AdditionalResults = blobDic,
                        };
                    }
                    catch (IndexOutOfRangeException)
                    {
                        var legacy = (WibPurityRatioResult)measurement.BlobDictionary[WibAnalysisResult.WibAnalysisResults_Purity_260_280];
                        var deconResult = new DeconvolutionResult
                        {
                            AnalysisType = legacy.AnalysisType,
                            MeasurementId = legacy.MeasurementId,
                            ComponentName = legacy.ComponentName,
                            HelpStatus = legacy.HelpStatus,
                            HelpLevels = legacy.HelpLevels,
                            Spectra = legacy.WibSpectra,
                            Results = legacy.WibResults
                        };
                        alertMD = new AnalysisAlertMetaData
                        {
                            MeasurementId = legacy.MeasurementId,
                            WibMetaData =
                            {
                                AnalysisType = legacy.AnalysisType,
                                MeasurementId = legacy.MeasurementId,
                                ComponentName = legacy.ComponentName,
                                HelpStatus = legacy.HelpStatus
                            },
                            MetaDataType = AnalysisMetaDataType.WibTypes,
                            AdditionalResults = legacy.WibResults,
                            DeconvolutionResults = new List<DeconvolutionResult>() { deconResult }
                        };
                    }
                    alerts.Add(alertMD);
                }

                // The bubbles result follows the same parse-or-typed-fallback pattern as the
                // purity ratios.
                if (measurement.BlobDictionary.ContainsKey(WibAnalysisResult.WibAnalysisResults_Bubbles))
                {
                    AnalysisAlertMetaData alertMD = null;
                    try
                    {
                        var blobDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurement.BlobDictionary[WibAnalysisResult.WibAnalysisResults_Bubbles].ToString());
                        alertMD = new AnalysisAlertMetaData
                        {
                            MeasurementId = new System.Guid(blobDic["MeasurementId"].ToString()),
                            WibMetaData =
                            {
                                MeasurementId = new System.Guid(blobDic["MeasurementId"].ToString()),
                                AnalysisType = "PurityRatio",
                                ComponentName = DataStorage.SharedObjects.MeasurementConstants.Bubbles,
                                HelpStatus = blobDic["HelpStatus"].ToString(),
                            },
                            MetaDataType = AnalysisMetaDataType.WibTypes,
                            AdditionalResults = blobDic,
                        };
                    }
                    catch (IndexOutOfRangeException)
                    {
                        var legacy = (WibBubblesResult)measurement.BlobDictionary[WibAnalysisResult.WibAnalysisResults_Bubbles];
                        var deconResult = new DeconvolutionResult
                        {
                            AnalysisType = legacy.AnalysisType,
                            MeasurementId = legacy.MeasurementId,
                            ComponentName = legacy.ComponentName,
                            HelpStatus = legacy.HelpStatus,
                            HelpLevels = legacy.HelpLevels,
                            Spectra = legacy.WibSpectra,
                            Results = legacy.WibResults
                        };
                        alertMD = new AnalysisAlertMetaData
                        {
                            MeasurementId = legacy.MeasurementId,
                            WibMetaData =
                            {
                                AnalysisType = legacy.AnalysisType,
                                MeasurementId = legacy.MeasurementId,
                                ComponentName = legacy.ComponentName,
                                HelpStatus = legacy.HelpStatus
                            },
                            MetaDataType = AnalysisMetaDataType.WibTypes,
                            AdditionalResults = legacy.WibResults,
                            DeconvolutionResults = new List<DeconvolutionResult>() { deconResult }
                        };
                    }
                    alerts.Add(alertMD);
                }

                if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_BadBlank"))
                {
                    AnalysisAlertMetaData alertMD = null;
                    try
                    {
                        // Blank alerts built from text carry only the id and help status, with no
                        // spectra or results, and the deconvolution result is made from those two
                        // values.
                        var blobDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurement.BlobDictionary["WibAnalysisResults_BadBlank"].ToString());
                        var measId = new System.Guid(blobDic["MeasurementId"].ToString());
                        var helpStatus = blobDic["HelpStatus"].ToString();
                        var deconResult = new DeconvolutionResult
                        {
                            AnalysisType = "WIBBlank",
                            MeasurementId = measId,
                            ComponentName = DataStorage.SharedObjects.MeasurementConstants.Blank,
                            HelpStatus = helpStatus
                        };
                        alertMD = new AnalysisAlertMetaData
                        {
                            MeasurementId = measId,
                            WibMetaData =
                            {
                                AnalysisType = "WIBBlank",
                                MeasurementId = measId,
                                ComponentName = DataStorage.SharedObjects.MeasurementConstants.Blank,
                                HelpStatus = helpStatus,
                            },
                            MetaDataType = AnalysisMetaDataType.WibTypes,
                            DeconvolutionResults = new List<DeconvolutionResult>(){ deconResult }
                        };
                    }
                    catch (IndexOutOfRangeException)
                    {
                        var legacy = (WibBlankResult)measurement.BlobDictionary["WibAnalysisResults_BadBlank"];
                        var deconResult = new DeconvolutionResult
                        {
                            AnalysisType = legacy.AnalysisType,
                            MeasurementId = legacy.MeasurementId,
                            ComponentName = legacy.ComponentName,
                            HelpStatus = legacy.HelpStatus,
                            HelpLevels = legacy.HelpLevels,
                            Spectra = legacy.WibSpectra,
                            Results = legacy.WibResults
                        };
                        alertMD = new AnalysisAlertMetaData
                        {
                            MeasurementId = legacy.MeasurementId,
                            WibMetaData =
                            {
                                AnalysisType = legacy.AnalysisType,
                                MeasurementId = legacy.MeasurementId,
                                ComponentName = legacy.ComponentName,
                                HelpStatus = legacy.HelpStatus
                            },
                            MetaDataType = AnalysisMetaDataType.WibTypes,
                            AdditionalResults = legacy.WibResults,
                            DeconvolutionResults = new List<DeconvolutionResult>() { deconResult }
                        };
                    }
                    alerts.Add(alertMD);
                }

                if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_Deconvolution"))
                {
                    AnalysisAlertMetaData alertMD = null;
                    try
                    {
                        var blobDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurement.BlobDictionary["WibAnalysisResults_Deconvolution"].ToString());
                        var measId = new System.Guid(blobDic["MeasurementId"].ToString());
                        var helpStatus = blobDic["HelpStatus"].ToString();
                        // For the deconvolution result the spectra and results are themselves
                        // serialized text inside the parsed dictionary, and each is parsed into
                        // its own dictionary. This alert is typed as a workflow alert, not a WIB
                        // one.
                        var deconResult = new DeconvolutionResult
                        {
                            AnalysisType = "WibDeconvolutionResult",
                            MeasurementId = measId,
                            ComponentName = "WibDeconvolutionResult",
                            HelpStatus = helpStatus,
                            Spectra = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(blobDic["WibSpectra"].ToString()),
                            Results = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(blobDic["WibResults"].ToString())
                        };
                        alertMD = new AnalysisAlertMetaData
                        {
                            MeasurementId = measId,
                            WibMetaData =
                            {
                                MeasurementId = measId,
                                AnalysisType = "WibDeconvolutionResult",
                                ComponentName = DataStorage.SharedObjects.MeasurementFilter.NucleicAcidSpectrum,
                                HelpStatus = helpStatus,
                            },
                            MetaDataType = AnalysisMetaDataType.WorkflowTypes,
                            AdditionalResults = blobDic,
                            DeconvolutionResults = new List<DeconvolutionResult>() { deconResult }
                        };
                    }
                    catch (IndexOutOfRangeException)
                    {
                        var legacy = (WibDeconvolutionResult)measurement.BlobDictionary["WibAnalysisResults_Deconvolution"];
                        var deconResult = new DeconvolutionResult
                        {
                            AnalysisType = "WibDeconvolutionResult",
                            MeasurementId = legacy.MeasurementId,
                            ComponentName = legacy.ComponentName,
                            HelpStatus = legacy.HelpStatus,
                            HelpLevels = legacy.HelpLevels,
                            Spectra = legacy.WibSpectra,
                            Results = legacy.WibResults
                        };
                        alertMD = new AnalysisAlertMetaData
                        {
                            MeasurementId = legacy.MeasurementId,
                            WibMetaData =
                            {
                                AnalysisType = legacy.AnalysisType,
                                MeasurementId = legacy.MeasurementId,
                                ComponentName = legacy.ComponentName,
                                HelpStatus = legacy.HelpStatus
                            },
                            MetaDataType = AnalysisMetaDataType.WorkflowTypes,
                            AdditionalResults = legacy.WibResults,
                            DeconvolutionResults = new List<DeconvolutionResult>() { deconResult }
                        };
                    }
                    alerts.Add(alertMD);
                }

                // The unescaped group text is written back to the record before the merge. The
                // whole text goes under GroupKey, then the inner keys follow, and keys already
                // present keep their values.
                if (measurement.GroupDataBlobStr != null)
                {
                    var strunescapedgrpblob = System.Text.RegularExpressions.Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(measurement.GroupDataBlobStr));
                    measurement.GroupDataBlobStr = strunescapedgrpblob;
                    Dictionary<string, string> dicGroupData = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(strunescapedgrpblob);
                    if (!measurement.BlobDictionary.ContainsKey(measurement.GroupKey))
                    {
                        measurement.BlobDictionary.Add(measurement.GroupKey, strunescapedgrpblob);
                    }
                    foreach (var key in dicGroupData.Keys)
                    {
                        if (!measurement.BlobDictionary.ContainsKey(key))
                        {
                            measurement.BlobDictionary.Add(key, dicGroupData[key]);
                        }
                    }
                }

                // The alerts collected for this measurement are stored as one serialized list,
                // unless the record already has an AlertMetaDataList or no alert was found.
                if (!measurement.BlobDictionary.ContainsKey("AlertMetaDataList") && alerts.Count>0)
                {
                    measurement.BlobDictionary.Add("AlertMetaDataList", TypeSerializer.SerializeToString(alerts));
                }

                var m = MeasurementTOFromSqlMeasurement(measurement);
                lstMeasurements.Add(m);
                // Clearing after each conversion keeps one measurement's alerts out of the next.
                // Alerts for a record that already had a list are discarded here.
                alerts.Clear();
            }

            if (proteinMethod != null)
            {
                proteinMethod = null;
            }

            dicProteinMethods.Clear();
            // Every record is converted, and only those typed "Sample" are counted.
            exp.MeasurementCount = lstMeasurements.Where(x => x.MeasurementType == "Sample").Count();

            return exp;
        }

        public static Experiment GetExperiment(List<SqlExperimentDetails> sqlExperimentDetailList)
        {
            // The plain path: only group data is merged, with the unescaped text written back onto
            // the record, before each record is converted and samples are counted.
            var lstMeasurements = new List<MeasurementTO>();
            var exp = SqlExperiment.CreateExperimentFromSqlMeasurements(sqlExperimentDetailList);

            foreach (var measurement in sqlExperimentDetailList)
            {
                if (measurement.GroupDataBlobStr != null)
                {
                    var strunescapedgrpblob = System.Text.RegularExpressions.Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(measurement.GroupDataBlobStr));
                    measurement.GroupDataBlobStr = strunescapedgrpblob;
                    Dictionary<string, string> dicGroupData = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(strunescapedgrpblob);
                    if (!measurement.BlobDictionary.ContainsKey(measurement.GroupKey))
                    {
                        measurement.BlobDictionary.Add(measurement.GroupKey, strunescapedgrpblob);
                    }
                    foreach (var key in dicGroupData.Keys)
                    {
                        if (!measurement.BlobDictionary.ContainsKey(key))
                        {
                            measurement.BlobDictionary.Add(key, dicGroupData[key]);
                        }
                    }
                }

                var m = MeasurementTOFromSqlMeasurement(measurement);
                lstMeasurements.Add(m);
            }

            exp.MeasurementCount = lstMeasurements.Where(x => x.MeasurementType == "Sample").Count();

            return exp;
        }

        public static List<MeasurementImportCommand> GetMeasurementImportCommands(List<MeasurementTO> lstMeasurements)
        {
            var lstMeasurementsImportCommand = new List<MeasurementImportCommand>();
            int measurementCount = 0;
            bool removeOld = true;
            foreach (var meas in lstMeasurements)
            {
                // Each command gets a new correlation id, and every command asks for old
                // measurements to be removed.
                MeasurementImportCommand measurementImportCommand = new MeasurementImportCommand
                {
                    MeasurementTO = meas,
                    CorrelationId = Guid.NewGuid(),
                    RemoveOldMeasurementsRequired = removeOld
                };

                // The count is taken over the whole list, so every command carries the same total.
                // For three transfer objects of which two are "Sample", each command gets
                // MeasurementCount 2. An empty input gives an empty list.
                measurementCount = lstMeasurements.Where(x => x.MeasurementType == "Sample").Count();

                measurementImportCommand.MeasurementCount = measurementCount;
                lstMeasurementsImportCommand.Add(measurementImportCommand);
            }

            return lstMeasurementsImportCommand;
        }

        public static List<SignatureImportCommand> GetSignatureImportCommands(Experiment exp, List<DigitalSignature> lstSignatureEntries)
        {
            var lstSignatureImportCommand = new List<SignatureImportCommand>();

            foreach (var sigentry in lstSignatureEntries)
            {
                // Every signature command points at the experiment through ParentId and also uses
                // the experiment id as its correlation id, so all commands of one export share it.
                // Each is typed as an export signature and asks for old signatures to be removed.
                SignatureImportCommand signatureImportCommand = new SignatureImportCommand
                {
                    SignatureId = sigentry.Id,
                    ParentId = exp.Id,
                    Type= SignatureType.Export,
                    Signer = sigentry.Signer,
                    Reason = sigentry.Reason,
                    SignedTime = sigentry.SignedTime,
                    Signature = sigentry.Signature,
                    CorrelationId = exp.Id,
                    RemoveOldSignaturesRequired = true
                };

                // SignatureCount is the total number of entries, the same on every command: three
                // signatures give three commands with SignatureCount 3.
                signatureImportCommand.SignatureCount = lstSignatureEntries.Count();
                lstSignatureImportCommand.Add(signatureImportCommand);
            }

            return lstSignatureImportCommand;
        }

        public static string ConvertCurveType(string curveType)
        {
            // Matching is exact and case-sensitive, so "Linear" is returned unchanged. A null name
            // reaches the default case and comes back as null.
            switch (curveType)
            {
                case "linear":
                    return GlobalSettings.ApplicationType_Linear;
                case "2ndorderpolynomial":
                    return GlobalSettings.ApplicationType_SecondOrderPoly;
                case "3rdorderpolynomial":
                    return GlobalSettings.ApplicationType_ThirdOrderPoly;
                case "2ndorderthroughzero":
                    return GlobalSettings.ApplicationType_SecondOrderPolyThruZero;
                case "linearthroughzero":
                    return GlobalSettings.ApplicationType_LinearThruZero;
                case "3rdorderthroughzero":
                    return GlobalSettings.ApplicationType_ThirdOrderPolyThruZero;
                default:
                    break;
            }
            return curveType;
        }
    }
}
