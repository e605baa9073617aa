/*
 * Builds Experiment objects from measurement rows and turns them into the commands that import an
 * experiment or update its name and tags. Both CreateExperimentFromSqlMeasurements overloads take
 * identity fields from a chosen first row. They compute time bounds from tick values and merge
 * pipe-separated tags case-insensitively. FixExperimentTimes fills any default-valued time from
 * the others, and GetExpFromFile applies it after decrypting a text file and parsing it line by
 * line. The row classes below decode their text or byte blobs into cached dictionaries on first
 * read, and SqlExperimentDetails also derives AppSubType, versions and sample name from that data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.Domain.DataShuffle;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Backend.Core.DataObjects;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;
using NServiceKit.Text;

namespace CalraLio.Client.Core.Domain.Importer.Model
{
    /// <summary>
    /// Has only static helpers and no instance state, so each call works solely on its arguments.
    /// </summary>
    public class SqlExperiment
    {
        #region Generate Experiment

        /// <summary>
        /// The list must be non-empty, since First is called on it. Identity fields come from the
        /// earliest Sample row, or from the earliest row of any type when there are no Samples.
        /// MeasurementCount counts only Sample rows, and tags are matched to rows by measurement
        /// id.
        /// </summary>
        public static Experiment CreateExperimentFromSqlMeasurements(List<SqlMeasurement> measurements, List<SqlTags> tags = null)
        {
            var minDateTime = DateTime.MaxValue;
            var maxDateTime = DateTime.MinValue;
            SqlMeasurement firstMeasurement = null;
            // Example: Sample rows at ticks 200 and 300 plus a row of another type at 100 give a
            // count of 2 and First/Last times of 200/300. After the loop, StartTime is 100 and
            // EndTime is 300, all in local time.
            var measurementCount = measurements.Where(x => x.MeasurementType == "Sample").Count();
            if (measurementCount > 0)
            {
                firstMeasurement = measurements.Where(x => x.MeasurementType =="Sample").OrderBy(x => x.Datetime).First();
                // Datetime holds ticks, and new DateTime(ticks) has Unspecified kind, which
                // ToLocalTime treats as UTC. Stored values are therefore read as UTC and kept in
                // local time.
                maxDateTime = new DateTime(measurements.Where(x => x.MeasurementType == "Sample").OrderByDescending(x => x.Datetime).First().Datetime).ToLocalTime();
            }
            else
            {
                maxDateTime = new DateTime(measurements.OrderByDescending(x => x.Datetime).First().Datetime).ToLocalTime();
                firstMeasurement = measurements.OrderBy(x => x.Datetime).First();
            }
            minDateTime = new DateTime(firstMeasurement.Datetime).ToLocalTime();

            var exp = new Experiment
            {
                Id = firstMeasurement.ExperimentId,
                MeasurementCount = measurementCount,
                FirstMeasurementTime = minDateTime,
                LastMeasurementTime = maxDateTime,
                ExperimentName = firstMeasurement.ExperimentName,
                SerialNumber = firstMeasurement.BenchSerialNumber,
                ApplicationSubType = firstMeasurement.AppSubType,
                ApplicationType = firstMeasurement.AppType,
                StartTime = minDateTime,
                EndTime = maxDateTime,
                UserName = firstMeasurement.UserName
            };

            if (!String.IsNullOrEmpty(firstMeasurement.SoftwareVersion))
            {
                exp.SoftwareVersion = firstMeasurement.SoftwareVersion;
            }

            if (!String.IsNullOrEmpty(firstMeasurement.FirmwareVersion))
            {
                exp.FirmwareVersion = firstMeasurement.FirmwareVersion;
            }

            // StartTime and EndTime begin at the Sample bounds and are widened here over every row
            // of any type, while the First/Last measurement times keep the Sample bounds.
            foreach (var m in measurements)
            {
                var dt = new DateTime(m.Datetime).ToLocalTime();
                if (dt > exp.EndTime)
                    exp.EndTime = dt;
                if (dt < exp.StartTime)
                    exp.StartTime = dt;

                if(tags != null)
                {
                    // With no tag list the loop only widens the time range.
                    var mTags = tags.Where(x => x.MeasurementId == m.ID);
                    foreach (var t in mTags.ToList())
                    {
                        if (t.MeasurementId == m.ID && !String.IsNullOrEmpty(t.Tags))
                        {
                            // The tag text is quote-stripped, unescaped and split on '|', so "a|b"
                            // yields two tags. An empty segment, such as the one after a trailing
                            // '|', is kept as a tag with an empty name.
                            var expTags = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(t.Tags)).Split('|');

                            foreach (var itag in expTags)
                            {
                                if (exp.Tags == null)
                                {
                                    exp.Tags = new List<Tag>();
                                }

                                // Duplicates are matched trimmed and lower-cased across the whole
                                // experiment, so " Foo" after "foo" is dropped. The first spelling
                                // seen is stored, untrimmed.
                                var exist = false;
                                foreach (var tg in exp.Tags)
                                {
                                    if (tg.Name.Trim().ToLower() == itag.Trim().ToLower())
                                        exist = true;
                                }
                                if (!exist)
                                {
                                    // Every name split from one tag row shares that row's id, and
                                    // each new tag links back to this experiment.
                                    var tag = new Tag { Id = t._id, Name = itag, Experiments = new List<Experiment> { exp } };
                                    exp.Tags.Add(tag);
                                }
                            }
                        }
                    }
                }
            }
            return exp;
        }

        /// <summary>
        /// Builds the same result from joined detail rows, each carrying its own tag text, TagId
        /// and blob, with no separate tag list. The list must also be non-empty, and First/Last
        /// times are drawn only from Sample rows while StartTime/EndTime span all rows.
        /// </summary>
        public static Experiment CreateExperimentFromSqlMeasurements(List<SqlExperimentDetails> measurements)
        {
            var minDateTime = DateTime.MaxValue;
            var maxDateTime = DateTime.MinValue;
            SqlExperimentDetails firstMeasurement = null;
            DateTime dt;

            var measurementCount = measurements.Where(x => x.MeasurementType == "Sample").Count();
            if (measurementCount > 0)
            {
                firstMeasurement = measurements.Where(x => x.MeasurementType == "Sample").OrderBy(x => x.Datetime).First();

                maxDateTime = new DateTime(
                    measurements.Where(x => x.MeasurementType == "Sample").OrderByDescending(x => x.Datetime).First().
                        Datetime).ToLocalTime();
            }
            else
            {
                dt = new DateTime(measurements.OrderByDescending(x => x.Datetime).First().Datetime);
                maxDateTime = dt.ToLocalTime();
                firstMeasurement = measurements.OrderBy(x => x.Datetime).First();
            }

            dt = new DateTime(firstMeasurement.Datetime);
            minDateTime = dt.ToLocalTime();

            // Reading BlobDictionary here may decode the row's blob for the first time. When the
            // row has no name, the blob's "experimentname" entry is written back onto the row
            // itself, so later reads of that row see it too.
            if (string.IsNullOrEmpty(firstMeasurement.ExperimentName) && firstMeasurement.BlobDictionary != null &&
                firstMeasurement.BlobDictionary.TryGetValue("experimentname", out var name))
            {
                if (name != null)
                {
                    firstMeasurement.ExperimentName = name.ToString();
                }
            }

            var exp = new Experiment
            {
                Id = firstMeasurement.ExperimentId,
                MeasurementCount = 0,
                FirstMeasurementTime = minDateTime,
                LastMeasurementTime = maxDateTime,
                ExperimentName = firstMeasurement.ExperimentName,
                SerialNumber = firstMeasurement.BenchSerialNumber,
                ApplicationSubType = firstMeasurement.AppSubType,
                ApplicationType = firstMeasurement.AppType,
                StartTime = minDateTime,
                EndTime = maxDateTime,
                UserName = firstMeasurement.UserName
            };

            // Reading these properties on a details row may parse the blob's WorkflowArgs text to
            // obtain a value.
            if (!String.IsNullOrEmpty(firstMeasurement.SoftwareVersion))
            {
                exp.SoftwareVersion = firstMeasurement.SoftwareVersion;
            }

            if (!String.IsNullOrEmpty(firstMeasurement.FirmwareVersion))
            {
                exp.FirmwareVersion = firstMeasurement.FirmwareVersion;
            }

            exp.MeasurementCount = measurements.Where(x => x.MeasurementType == "Sample").Count();

            foreach (var m in measurements)
            {
                dt = new DateTime(m.Datetime);
                var d = dt.ToLocalTime();
                if (d > exp.EndTime)
                    exp.EndTime = d;
                // Only Sample rows may move the first/last measurement times, whereas StartTime
                // and EndTime are widened by every row.
                if (d < exp.FirstMeasurementTime && m.MeasurementType == "Sample")
                    exp.FirstMeasurementTime = d;
                if (d > exp.LastMeasurementTime && m.MeasurementType == "Sample")
                    exp.LastMeasurementTime = d;
                if (d < exp.StartTime)
                    exp.StartTime = d;

                if (!String.IsNullOrEmpty(m.Tags))
                {
                    // A tag's Id is the TagId of the first row that introduced that name, because
                    // later rows with the same name are skipped.
                    var expTags = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(m.Tags)).Split('|');
                    foreach (var itag in expTags)
                    {
                        if (exp.Tags == null)
                        {
                            exp.Tags = new List<Tag>();
                        }

                        var exist = false;
                        foreach (var tg in exp.Tags)
                        {
                            if (tg.Name.Trim().ToLower() == itag.Trim().ToLower())
                                exist = true;
                        }
                        if (!exist)
                        {
                            var tag = new Tag { Id = m.TagId, Name = itag, Experiments = new List<Experiment> { exp } };
                            exp.Tags.Add(tag);
                        }
                    }
                }
            }

            return exp;
        }

        /// <summary>
        /// This function makes sure that experiment times are all fine. Times that are still default are filled from the other experiment times.
        /// </summary>
        public static Experiment FixExperimentTimes(Experiment exp)
        {
            // The seeds are inverted so the first non-default time sets both bounds.
            // DateTime.MinValue marks an unset time.
            var minDateTime = DateTime.MaxValue;
            var maxDateTime = DateTime.MinValue;
            //default date?
            if (exp.EndTime != DateTime.MinValue)
            {
                if (exp.EndTime > maxDateTime)
                    maxDateTime = exp.EndTime.ToLocalTime();
                if (exp.EndTime < minDateTime)
                    minDateTime = exp.EndTime.ToLocalTime();
            }

            if (exp.FirstMeasurementTime != DateTime.MinValue)
            {
                if (exp.FirstMeasurementTime > maxDateTime)
                    maxDateTime = exp.FirstMeasurementTime.ToLocalTime();
                if (exp.FirstMeasurementTime < minDateTime)
                    minDateTime = exp.FirstMeasurementTime.ToLocalTime();
            }

            if (exp.LastMeasurementTime != DateTime.MinValue)
            {
                if (exp.LastMeasurementTime > maxDateTime)
                    maxDateTime = exp.LastMeasurementTime.ToLocalTime();
                if (exp.LastMeasurementTime < minDateTime)
                    minDateTime = exp.LastMeasurementTime.ToLocalTime();
            }
            if (exp.StartTime != DateTime.MinValue)
            {
                if (exp.StartTime > maxDateTime)
                    maxDateTime = exp.StartTime.ToLocalTime();
                if (exp.StartTime < minDateTime)
                    minDateTime = exp.StartTime.ToLocalTime();
            }

            // Only fields still at MinValue are replaced, and set fields keep their values.
            // Example: StartTime 10:00, FirstMeasurementTime 10:05, LastMeasurementTime 11:00 and
            // a default EndTime give EndTime 11:00, taken through ToLocalTime. If all four are
            // default, StartTime and FirstMeasurementTime come from the MaxValue seed and the
            // other two from the MinValue seed.
            if (exp.EndTime == DateTime.MinValue)
                exp.EndTime = maxDateTime.ToLocalTime();
            if (exp.FirstMeasurementTime == DateTime.MinValue)
                exp.FirstMeasurementTime = minDateTime.ToLocalTime();
            if (exp.LastMeasurementTime == DateTime.MinValue)
                exp.LastMeasurementTime = maxDateTime.ToLocalTime();
            if (exp.StartTime == DateTime.MinValue)
                exp.StartTime = minDateTime.ToLocalTime();

            return exp;
        }

        /// <summary>
        /// Function extract the experiment from an encrypted file
        /// </summary>
        /// <param name="strFileName">File Name</param>
        /// <returns>Experiment</returns>
        public static Experiment GetExpFromFile(String strFileName)
        {
            // The whole file is decrypted with the AES key from GlobalSettings, then split on CR
            // and LF with empty entries dropped, so either line-ending style gives the same rows.
            var encrypedText = File.ReadAllText(strFileName);
            var txtFromFile = EncryptionDecryptionWithAes.DecryptString(GlobalSettings.AesKey, encrypedText);
            var lines = txtFromFile.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            const string strTags = "tags:";
            var tags = new List<Tag>();

            // The tags line is found first so it can be attached whichever order the two lines
            // appear in. Only the first match is used, and without one the experiment gets an
            // empty list.
            foreach (string row in lines)
            {
                // Both sides are upper-cased, so "TAGS:" or "Tags:" also match. The text after the
                // prefix is parsed by TypeSerializer.
                if (row.ToUpperInvariant().StartsWith(strTags.ToUpperInvariant()))
                {
                    tags = TypeSerializer.DeserializeFromString<List<Tag>>(row.Substring(strTags.Length));
                    break;
                }
            }

            const string strExp = "experiment:";
            Experiment exp = null;
            foreach (string row in lines)
            {
                if (row.ToUpperInvariant().StartsWith(strExp.ToUpperInvariant()))
                {
                    // The first experiment line wins. Its times are repaired before the tags found
                    // above replace any deserialized Tags. If no line matches, the method returns
                    // null.
                    exp = TypeSerializer.DeserializeFromString<Experiment>(row.Substring(strExp.Length));

                    exp = FixExperimentTimes(exp);
                    exp.Tags = tags;
                    return exp;
                }

            }
            return exp;
        }

        /// <summary>
        /// Reads the same encrypted line format as GetExpFromFile and returns the first
        /// "signatures:" line, matched case-insensitively. An empty list is returned when there is
        /// none.
        /// </summary>
        public static List<DigitalSignature> GetSignatureEntriesFromFile(String strFileName)
        {
            var encrypedText = File.ReadAllText(strFileName);
            var txtFromFile = EncryptionDecryptionWithAes.DecryptString(GlobalSettings.AesKey, encrypedText);
            var arr = txtFromFile.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            const string strSig = "signatures:";
            var sig = new List<DigitalSignature>();

            foreach (string row in arr)
            {
                if (row.ToUpperInvariant().StartsWith(strSig.ToUpperInvariant()))
                {
                    sig = TypeSerializer.DeserializeFromString<List<DigitalSignature>>(row.Substring(strSig.Length));
                    break;
                }
            }

            return sig;
        }

        /// <summary>
        /// The inner creation command and the outer command each get their own new correlation id.
        /// The experiment id is sent as a string, and tags are not carried over.
        /// </summary>
        public static ExperimentImportCommand ExperimentImportCommand(Experiment exp,
            List<MeasurementTO> lstMeasurements)
        {
            var importCommand = new ExperimentImportCommand();

            importCommand.experiment = new ExperimentCreationCommand
            {
                CorrelationId = Guid.NewGuid(),
                ExperimentId = exp.Id.ToString(),
                ApplicationType = exp.ApplicationType,
                ApplicationSubType = exp.ApplicationSubType,
                SerialNumber = exp.SerialNumber,
                SoftwareVersion = exp.SoftwareVersion,
                FirmwareVersion = exp.FirmwareVersion,
                StartTime = exp.StartTime,
                ExperimentName = exp.ExperimentName,
                EndTime = exp.EndTime,
                FirstMeasurementTime = exp.FirstMeasurementTime,
                LastMeasurementTime = exp.LastMeasurementTime,
                MeasurementCount = exp.MeasurementCount,
                UserName = exp.UserName,
            };

            importCommand.CorrelationId = Guid.NewGuid();
            // The caller's list is assigned by reference, so later changes to it show in the
            // command.
            importCommand.Measurements = lstMeasurements;

            return importCommand;
        }

        /// <summary>
        /// Copies the experiment's current name, counts and times into the command. exp.Tags must
        /// be non-null, because GetLstTagStrings enumerates it.
        /// </summary>
        public static ExperimentNameTagsUpdateCommand GetExperimentNameTagsUpdateCommand(Experiment exp)
        {
            var cmd = new ExperimentNameTagsUpdateCommand();
            cmd.CorrelationId = Guid.NewGuid();
            cmd.ExperimentId = exp.Id;
            cmd.FirstMeasurementTime = exp.FirstMeasurementTime;
            cmd.LastMeasurementTime = exp.LastMeasurementTime;
            cmd.MeasurementCount = exp.MeasurementCount;
            cmd.NewExperimentName = exp.ExperimentName;
            var lstStr = GetLstTagStrings(exp.Tags);
            cmd.Tags = lstStr;
            return cmd;
        }

        /// <summary>
        /// Returns tag names in first-seen order without exact duplicates. Unlike the tag merging
        /// in the builders, this check is case-sensitive and untrimmed, so "Foo" and "foo" both
        /// stay.
        /// </summary>
        public static List<string> GetLstTagStrings(IList<Tag> tagList)
        {
            var lstStr = new List<string>();
            foreach (var t in tagList)
            {
                if (!lstStr.Contains(t.Name))
                {
                    lstStr.Add(t.Name);
                }
            }
            return lstStr;
        }
        #endregion
    }

    /// <summary>
    /// One joined row of measurement, experiment and tag data. BlobDictionary decodes the blob text
    /// or bytes and caches the result. AppSubType, SoftwareVersion, FirmwareVersion and SampleName
    /// fill their backing fields on first read, from AppType or from the blob's WorkflowArgs entry.
    /// </summary>
    public class SqlExperimentDetails
    {
        private byte[] _blobData;
        private Dictionary<String, Object> _blobDictionary;
        private string _appSubType;
        private string _sampleName;
        private string _softwareVersion;
        private string _firmwareVersion;

        public Guid TagId { get; set; }
        public string Label { get; set; }
        public string Tags { get; set; }
        public Guid GroupDataId { get; set; }
        public Guid GroupId { get; set; }
        public Guid MeasurementId { get; set; }
        public string GroupKey { get; set; }
        public string ItemSpecificData { get; set; }
        public Guid ExperimentSetupId { get; set; }
        public string AppType { get; set; }

        public string AppSubType
        {
            get
            {
                // AppType must be non-null while no subtype is set, since Contains is called on
                // it. "X^Custom" splits into AppType "X" and subtype "CustomMethodWithStandards",
                // and unlisted suffixes are used as they are. With more than one '^' the split
                // does not give two parts, and nothing changes.
                if (String.IsNullOrEmpty(_appSubType) && AppType.Contains("^"))
                {
                    var arr = AppType.Split(new[] { "^" }, StringSplitOptions.None);
                    if (arr.Length == 2)
                    {
                        // The getter rewrites AppType, so after the first read AppType no longer
                        // holds the suffix and later reads return the cached subtype.
                        AppType = arr[0];
                        if (arr[1] == "Chemometrics")
                        {
                            _appSubType = "ChemometricMethod";
                        }
                        else if (arr[1] == "Customs")
                        {
                            _appSubType = "CustomMethodWithFormula";
                        }
                        else if (arr[1] == "Custom")
                        {
                            _appSubType = "CustomMethodWithStandards";
                        }
                        else
                        {
                            _appSubType = arr[1];
                        }
                    }
                }
                return _appSubType;
            }
            set { _appSubType = value; }
        }

        public string AppTypeSearchable { get; set; }
        public Guid BlankId { get; set; }
        public double Concentration { get; set; }
        public long Datetime { get; set; }
        public Guid ExperimentId { get; set; }
        public string BlobData { get; set; }
        public string GroupDataBlobStr { get; set; }
        public string MeasurementType { get; set; }
        public string WibStatus { get; set; }
        public string WibTypes { get; set; }
        public string ExperimentName { get; set; }
        public string BenchSerialNumber { get; set; }
        public Boolean IsStandard { get; set; }
        public string SourceFrom { get; set; }
        public string MeasurementBlobStr { get; set; }
        public string SQL { get; set; }
        public string SoftwareVersion {
            get
            {
                // WorkflowArgs holds serialized text and is deserialized again on every read until
                // a non-empty value is cached. A null entry becomes "1.0". A non-string entry
                // becomes null through the as cast, so the getter returns null.
                if (String.IsNullOrEmpty(_softwareVersion))
                {
                    if (BlobDictionary != null && BlobDictionary.ContainsKey("WorkflowArgs"))
                    {
                        var txt = BlobDictionary["WorkflowArgs"] as String;

                        Dictionary<String, Object> workflowArgsDic = null;
                        if (!String.IsNullOrEmpty(txt))
                        {
                            workflowArgsDic = TypeSerializer.DeserializeFromString<Dictionary<String, Object>>(txt);
                            if (workflowArgsDic != null && workflowArgsDic.ContainsKey("softwareversion"))
                            {
                                _softwareVersion = (workflowArgsDic["softwareversion"] ?? "1.0") as String;
                            }
                        }
                    }
                }
                return _softwareVersion;
            }
            set
            {
                _softwareVersion = value;
            }
        }

        public string FirmwareVersion
        {
            get
            {
                // Uses the same lookup as SoftwareVersion, with the "FirmwareVersion" key and
                // "144" for a null entry. The two getters parse WorkflowArgs separately.
                if (String.IsNullOrEmpty(_firmwareVersion))
                {
                    if (BlobDictionary != null && BlobDictionary.ContainsKey("WorkflowArgs"))
                    {
                        var txt = BlobDictionary["WorkflowArgs"] as String;

                        Dictionary<String, Object> workflowArgsDic = null;
                        if (!String.IsNullOrEmpty(txt))
                        {
                            workflowArgsDic = TypeSerializer.DeserializeFromString<Dictionary<String, Object>>(txt);
                            if (workflowArgsDic != null && workflowArgsDic.ContainsKey("FirmwareVersion"))
                            {
                                _firmwareVersion = (workflowArgsDic["FirmwareVersion"] ?? "144") as String;
                            }
                        }
                    }
                }
                return _firmwareVersion;
            }
            set
            {
                _firmwareVersion = value;
            }
        }
        public string LongestPedestalPathlength { get; set; }
        public string SampleName
        {
            get
            {
                // Uses the same WorkflowArgs lookup for "samplename" but has no default. A missing
                // or null entry leaves the name null, and the parse repeats on the next read.
                if (String.IsNullOrEmpty(_sampleName))
                {
                    if (BlobDictionary != null && BlobDictionary.ContainsKey("WorkflowArgs"))
                    {
                        var txt = BlobDictionary["WorkflowArgs"] as String;

                        Dictionary<String, Object> workflowArgsDic = null;
                        if (!String.IsNullOrEmpty(txt))
                        {
                            workflowArgsDic = TypeSerializer.DeserializeFromString<Dictionary<String, Object>>(txt);
                            if (workflowArgsDic != null && workflowArgsDic.ContainsKey("samplename") && String.IsNullOrEmpty(_sampleName))
                            {
                                _sampleName = workflowArgsDic["samplename"] as String;
                            }
                        }
                    }
                }
                return _sampleName;
            }
            set
            {
                _sampleName = value;
            }
        }

        public Byte[] Blob
        {
            get
            {
                // Whenever a dictionary is available, including one the BlobDictionary getter has
                // just decoded, the bytes are rebuilt from it on every read, so edits to the
                // dictionary are reflected. Otherwise the stored bytes, possibly null, are
                // returned.
                if (BlobDictionary != null)
                {
                    _blobData = BlobDictionary.SerializeToBytes();
                }
                else
                {
                    if (_blobDictionary == null)
                    {
                        return _blobData;
                    }
                }
                return _blobData;
            }
            set
            {
                // A null assignment is ignored and the previous bytes are kept. Any other array is
                // copied, so later changes by the caller do not reach the row.
                if (value == null)
                {
                    return;
                }
                _blobData = (Byte[])value.Clone();
                // Clears the cached dictionary so that the next read decodes it again instead of
                // re-serializing the old one.
                _blobDictionary = null;
            }
        }

        public Dictionary<String, Object> BlobDictionary
        {
            get
            {
                // MeasurementBlobStr takes precedence over the stored bytes and is parsed while
                // nothing is cached. With SQL empty, the text is quote-stripped and unescaped
                // first, and that cleaned text replaces MeasurementBlobStr. With SQL set, it is
                // parsed as is.
                if (_blobDictionary == null && !string.IsNullOrEmpty(MeasurementBlobStr))
                {
                    if (String.IsNullOrEmpty(SQL))
                    {
                        var str = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(MeasurementBlobStr));
                        _blobDictionary = TypeSerializer.DeserializeFromString<Dictionary<String, Object>>(str);
                        MeasurementBlobStr = str;
                    }
                    else
                    {
                        _blobDictionary = TypeSerializer.DeserializeFromString<Dictionary<String, Object>>(MeasurementBlobStr);
                    }
                }
                else
                {
                    if (_blobDictionary != null)
                    {
                        return _blobDictionary;
                    }
                    // Bytes are decoded only when there is no blob text. If binary decoding
                    // throws, the bytes are turned into text with CustomOrmSerializer and parsed
                    // with the same SQL-dependent cleanup as above. An exception thrown inside
                    // this fallback reaches the caller.
                    if (_blobData != null)
                        try
                        {
                            _blobDictionary = _blobData.DeserializeDictionaryFromBytes();
                        }
                        catch (Exception)
                        {
                            if (String.IsNullOrEmpty(SQL))
                            {
                                var formatter = new NDO.DataStorage.CustomOrmSerializer();
                                var str = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(formatter.SerializeToString(_blobData)));
                                _blobDictionary = TypeSerializer.DeserializeFromString<Dictionary<String, Object>>(str);
                            }
                            else
                            {
                                _blobDictionary = TypeSerializer.DeserializeFromString<Dictionary<String, Object>>(new NDO.DataStorage.CustomOrmSerializer().SerializeToString(_blobData));
                            }
                        }
                }

                return _blobDictionary;
            }
            // Assigning the dictionary replaces the cache, and the Blob getter then serializes it.
            set { _blobDictionary = value; }
        }

        public string UserName { get; set; }
    }

    public class SqlExperimentId
    {
        public Guid ExperimentId { get; set; }
    }

    /// <summary>
    /// Import record whose blob is held as bytes or as text, plus a dictionary decoded from one of
    /// them and cached.
    /// </summary>
    public class SqlExperimentImport
    {
        private byte[] _blobData;
        private Dictionary<String, Object> _blobDictionary;

        public Guid _id { get; set; }

        public string ImportName { get; set; }
        public string BlobData { get; set; }

        public Dictionary<String, Object> BlobDataDic
        {
            get
            {
                // Here the bytes take precedence over the BlobData text, the reverse of
                // SqlExperimentDetails. The text gets quote removal and unescaping only when SQL
                // is empty. With neither form present, the result is null.
                if (_blobDictionary != null)
                {
                    return _blobDictionary;
                }
                if (_blobData != null && _blobDictionary == null)
                {
                    _blobDictionary = _blobData.DeserializeDictionaryFromBytes();
                }
                else if (!string.IsNullOrEmpty(BlobData))
                {
                    if (String.IsNullOrEmpty(SQL))
                    {
                        var str = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(BlobData));
                        _blobDictionary = TypeSerializer.DeserializeFromString<Dictionary<String, Object>>(str);
                    }
                    else
                    {
                        _blobDictionary = TypeSerializer.DeserializeFromString<Dictionary<String, Object>>(BlobData);
                    }
                }
                return _blobDictionary;
            }
            set { _blobDictionary = value; }
        }

        public virtual byte[] Blob
        {
            get
            {
                // The stored bytes are returned untouched until a dictionary exists. Once one is
                // cached, every read reserializes it.
                if (_blobDictionary == null && _blobData != null)
                {
                    return _blobData;
                }
                _blobData = BlobDataDic.SerializeToBytes();

                return _blobData;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                // Copying the bytes and dropping the cached dictionary makes the next BlobDataDic
                // read decode these bytes.
                _blobData = (Byte[])value.Clone();
                _blobDictionary = null;
            }
        }
        public string SQL { get; set; }

    }

    /// <summary>
    /// Setup row whose BlobData text is parsed into a dictionary on first read and cached.
    /// </summary>
    public class SqlExperimentSetup
    {
        private Dictionary<String, Object> _blobDictionary;

        public Guid _id { get; set; }

        public string BlobData { get; set; }

        public string SQL { get; set; }

        public string AppType { get; set; }
        public virtual Dictionary<String, Object> BlobDataDic
        {
            get
            {
                if (_blobDictionary == null &&
                    !string.IsNullOrEmpty(BlobData))
                {
                    // With SQL empty, only unescaped quotes are removed. Unlike the other row
                    // classes, no Regex.Unescape step runs before parsing.
                    if (String.IsNullOrEmpty(SQL))
                    {
                        var str = SpectralDataHelper.RemoveUnescapedQuotes(BlobData);
                        _blobDictionary = TypeSerializer.DeserializeFromString<Dictionary<String, Object>>(str);
                    }
                    else
                    {
                        _blobDictionary = TypeSerializer.DeserializeFromString<Dictionary<String, Object>>(BlobData);
                    }
                }

                return _blobDictionary;
            }
            set { _blobDictionary = value; }
        }

    }
}
