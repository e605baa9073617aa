/*
 * Row models that the import queries fill by column name, with lazy decoding of stored blobs into
 * string-keyed dictionaries. SqlMeasurement decodes its blob from the BlobStr text when present,
 * and otherwise from the byte data, falling back to a text conversion if that fails. It derives
 * AppSubType, SampleName and the version values from the decoded dictionary on first read and
 * caches them in private fields. SqlGroups and SqlGroupData follow the same decode-and-cache
 * pattern for group blobs. The Add methods link measurements, groups, tags and group data by
 * matching Guid keys and skip objects already in the list.
 */
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NDO.DataStorage;
using NServiceKit.Text;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Common.Utilities;

namespace CalraLio.Client.Core.Domain.Importer.Model
{
    public class SqlMeasurement
    {
       /// <summary>
       /// Filled only through AddGroups. It is created in the constructor so the Add methods never
       /// meet a null list.
       /// </summary>
       public  List<SqlGroups> SqlGroupsList;
        public List<SqlTags> SqlTagsList;
        private byte[] _blobData;
        private Dictionary<string, object> _blobDictionary;
        private string _appSubType;
        private string _sampleName;
        private string _softwareVersion;
        private string _firmwareVersion;

        public SqlMeasurement()
        {
            SqlGroupsList = new List<SqlGroups>();
            SqlTagsList = new List<SqlTags>();
        }
        public Guid ID { get; set; }
        public string AppType { get; set; }
        /// <summary>
        /// On first read, when AppType contains '^' and splits into exactly two tokens, the getter
        /// rewrites AppType to the first token and maps the second to a method kind. For example,
        /// 'X^Custom' leaves AppType 'X' and returns 'CustomMethodWithStandards', while 'X^Other'
        /// returns 'Other'. 'X^a^b' splits into three tokens, so AppType stays untouched and the
        /// result stays null.
        /// </summary>
        public string AppSubType
        {
            get
            {
                if (string.IsNullOrEmpty(_appSubType) && AppType.Contains("^"))
                {
                    var s = new string[] { "^" };
                    var tokens = AppType.Split(s, StringSplitOptions.None);
                    if (tokens.Length == 2)
                    {
                        // AppType is overwritten here, so reading AppSubType changes what AppType
                        // returns afterwards. Once the caret is gone, later reads simply return
                        // the cached subtype.
                        AppType = tokens[0];
                        if (tokens[1] == "Chemometrics")
                        {
                            _appSubType = "ChemometricMethod";
                        }
                        else if (tokens[1] == "Customs")
                        {
                            _appSubType = "CustomMethodWithFormula";
                        }
                        else if (tokens[1] == "Custom")
                        {
                            _appSubType = "CustomMethodWithStandards";
                        }
                        else
                        {
                            _appSubType = tokens[1];
                        }
                    }

                }

                return _appSubType;

            }
            set
            {
                _appSubType = value;
            }

        } 
        public string AppTypeSearchable { get; set; }
        public Guid BlankId { get; set; }
        public double Concentration { get; set; }
        public long Datetime { get; set; }
        public Guid ExperimentId { get; set; }
        public Guid ExperimentSetupId { get; set; }
        public string MeasurementType { get; set; }
        public string WibStatus { get; set; }
        public string WibTypes { get; set; }
        public string ExperimentName { get; set; }

        public string BenchSerialNumber { get; set; }

        public bool IsStandard { get; set; }

        public string SourceType { get; set; }

        public string BlobStr { get; set; }
        /// <summary>
        /// When SQL is empty, blob text has unescaped quotes removed and is regex-unescaped before
        /// parsing. Any non-empty value makes it parse as stored. The import queries select no SQL
        /// column, so rows loaded through them leave it null and take the unescaping path.
        /// </summary>
        public string SQL { get; set; }

        /// <summary>
        /// Parses the WorkflowArgs entry of BlobDictionary, which is itself a serialized dictionary
        /// string, and caches its softwareversion value. If the key is missing, nothing is cached
        /// and every later read parses WorkflowArgs again.
        /// </summary>
        public string SoftwareVersion
        {
            get
            {
                if (string.IsNullOrEmpty(_softwareVersion) && BlobDictionary != null && BlobDictionary.ContainsKey("WorkflowArgs"))
                {
                    var blobStr = BlobDictionary["WorkflowArgs"] as string;
                    Dictionary<string, object> dictionary = null;
                    if (!string.IsNullOrEmpty(blobStr))
                    {
                        dictionary = TypeSerializer.DeserializeFromString<Dictionary<string, object>>((blobStr));
                        BlobDictionary["WorkflowArgs"] = blobStr;
                    }
                    if (dictionary != null && dictionary.ContainsKey("softwareversion"))
                    {
                        // The ?? applies before the as-cast. A null stored value therefore becomes
                        // "1.0", while a non-string value becomes null.
                        _softwareVersion = (dictionary["softwareversion"] ?? "1.0") as string;
                    }
                }
                return _softwareVersion;
            }
            set
            {
                _softwareVersion = value;
            }
        }

        /// <summary>
        /// Same lookup as SoftwareVersion but for the key FirmwareVersion, and with no default. A
        /// missing or non-string entry leaves the result null.
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                if (string.IsNullOrEmpty(_firmwareVersion) && BlobDictionary != null && BlobDictionary.ContainsKey("WorkflowArgs"))
                {
                    var blobStr = BlobDictionary["WorkflowArgs"] as string;
                    Dictionary<string, object> dictionary = null;
                    if (!string.IsNullOrEmpty(blobStr))
                    {
                        dictionary = TypeSerializer.DeserializeFromString<Dictionary<string, object>>((blobStr));
                        BlobDictionary["WorkflowArgs"] = blobStr;
                    }
                    if (dictionary != null && dictionary.ContainsKey("FirmwareVersion"))
                    {
                        _firmwareVersion = dictionary["FirmwareVersion"] as string;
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
                // Same WorkflowArgs parse as SoftwareVersion, caching the samplename entry. A
                // value assigned through the setter is returned without parsing.
                if (string.IsNullOrEmpty(_sampleName) && BlobDictionary != null && BlobDictionary.ContainsKey("WorkflowArgs"))
                {
                    var blobStr = BlobDictionary["WorkflowArgs"] as string;
                    Dictionary<string, object> dictionary = null;
                    if (!string.IsNullOrEmpty(blobStr))
                    {
                        dictionary = TypeSerializer.DeserializeFromString<Dictionary<string, object>>((blobStr));
                        BlobDictionary["WorkflowArgs"] = blobStr;
                    }
                    if (dictionary != null && dictionary.ContainsKey("samplename") && string.IsNullOrEmpty(_sampleName))
                    {
                        _sampleName = dictionary["samplename"] as string;
                    }
                }
                return _sampleName;
            }
            set
            {
                _sampleName = value;
            }
        }

        /// <summary>
        /// Whenever BlobDictionary yields a dictionary, the bytes are re-serialized from it on
        /// every read, so edits to the dictionary show up in Blob. Reading BlobDictionary here can
        /// itself decode BlobStr or the stored bytes first; only when no dictionary results are the
        /// stored bytes returned.
        /// </summary>
        public byte[] Blob
        {
            get
            {
                if (BlobDictionary != null)
                {
                    _blobData = BlobDictionary.SerializeToBytes();
                }
                else if (_blobDictionary == null)
                {
                    if (_blobData != null)
                        return _blobData;
                }
                return _blobData;
            }
            set
            {
                if (value == null) return;
                // Cloning keeps later changes to the caller's array from altering the stored
                // bytes.
                _blobData = (byte[])value.Clone();
                // Clears the cached dictionary so that the next read decodes it again instead of
                // re-serializing the old one.
                _blobDictionary = null;
            }
        }
        /// <summary>
        /// Decodes once and caches the result, and BlobStr text takes priority over byte data.
        /// Without BlobStr, the bytes go through DeserializeDictionaryFromBytes. If that throws,
        /// the bytes are turned into a string by CustomOrmSerializer and parsed as text, with the
        /// same SQL-dependent unescaping.
        /// </summary>
        public Dictionary<string, object> BlobDictionary
        {
            get
            {
                if (_blobDictionary == null)
                {
                    if (!string.IsNullOrEmpty(BlobStr))
                    {
                        if (string.IsNullOrEmpty(SQL))
                        {
                            var blob = Regex.Unescape(BlobStr.RemoveUnescapedQuotes());
                            _blobDictionary = TypeSerializer.DeserializeFromString<Dictionary<string, object>>((blob));
                            // The unescaped text is written back, so after the first decode
                            // BlobStr no longer holds the raw column value.
                            BlobStr = blob;
                        }
                        else
                        {
                            _blobDictionary = TypeSerializer.DeserializeFromString<Dictionary<string, object>>((BlobStr));
                        }

                    }
                    else
                    {
                        if (_blobDictionary != null)
                            return _blobDictionary;
                        if (_blobData != null)
                        {
                            try
                            {
                                _blobDictionary = _blobData.DeserializeDictionaryFromBytes();
                            }
                            catch (Exception)
                            {
                                //deserialize the blob legacy way

                                if (string.IsNullOrEmpty(SQL))
                                {
                                    var blob = Regex.Unescape(new CustomOrmSerializer().SerializeToString(_blobData).RemoveUnescapedQuotes());
                                    _blobDictionary = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(blob);
                                }
                                else
                                {
                                    _blobDictionary = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(new CustomOrmSerializer().SerializeToString(_blobData));
                                }

                            }

                        }
                    }
                }
                return _blobDictionary;
            }
            set
            {
                // Assigning null makes the next read decode again from BlobStr or the bytes.
                _blobDictionary = value;
            }
        }
        public void AddGroups(SqlGroups groups)
        {
            // Accepts a group only when this measurement has a non-empty ID equal to
            // groups.MeasurementId. SqlGroups declares no Equals override, so Contains compares
            // references, and a separate object with identical values is still added.
            if (ID != Guid.Empty && groups.MeasurementId == ID)
            {
                if (!SqlGroupsList.Contains(groups))
                {
                    SqlGroupsList.Add(groups);
                }
            }
        }
        public void AddTags(SqlTags tag)
        {
            // Same key and reference-duplicate rules as AddGroups, applied to tags.
            if (ID != Guid.Empty && tag.MeasurementId == ID)
            {
                if (!SqlTagsList.Contains(tag))
                {
                    SqlTagsList.Add(tag);
                }
            }
        }
        public string UserName { get; set; }
    }
    public class SqlTags
    {
        public List<string> tagsList;
        public Guid _id { get; set; }
        public string Label { get; set; }
        public Guid MeasurementId { get; set; }
        /// <summary>
        /// Each read splits the unescaped Tags text on '|' and merges new entries into tagsList.
        /// For example, 'a|b|a' yields ['a','b'], and 'a||b' keeps an empty '' entry. Entries stay
        /// in the list even if Tags later changes.
        /// </summary>
        public List<string> Tag
        {
            get
            {
                if (tagsList == null)
                {
                    tagsList = new List<string>();
                }
                if (!string.IsNullOrEmpty(Tags))
                {
                    var tags = Regex.Unescape(Tags.RemoveUnescapedQuotes()).Split('|');
                    foreach (var tag in tags)
                    {
                        if (!tagsList.Contains(tag))
                        {
                            tagsList.Add(tag);
                        }
                    }
                }
                return tagsList;
            }
        }
        public string Tags { get; set; }
        public string SQL { get; set; }
    }

    public class SqlGroups
    {
        public Guid _id { get; set; }
        public Guid GroupDataId { get; set; }
        public Guid GroupId { get; set; }
        public string GroupKey { get; set; }
        public string ItemSpecificData { get; set; }
        public Guid MeasurementId { get; set; }
        public string BlobData { get; set; }
        public string SQL { get; set; }
        public List<SqlMeasurement> SQLMeasurementList;
        public List<SqlGroupData> SqlGroupDataList;
        private Dictionary<string, object> _blobDictionary;
        public SqlGroups()
        {
            SQLMeasurementList = new List<SqlMeasurement>();
            SqlGroupDataList = new List<SqlGroupData>();
        }
        /// <summary>
        /// Unlike SqlMeasurement and SqlGroupData, the SQL-empty path here only strips unescaped
        /// quotes and does not regex-unescape. The result is cached until BlobDataDic is
        /// reassigned.
        /// </summary>
        public virtual Dictionary<string, object> BlobDataDic
        {
            get
            {
                if (_blobDictionary == null)
                {
                    if (!string.IsNullOrEmpty(BlobData))
                    {
                        if (string.IsNullOrEmpty(SQL))
                        {
                            var blob = BlobData.RemoveUnescapedQuotes();
                            _blobDictionary = TypeSerializer.DeserializeFromString<Dictionary<string, object>>((blob));
                        }
                        else
                        {
                            _blobDictionary = TypeSerializer.DeserializeFromString<Dictionary<string, object>>((BlobData));
                        }

                    }
                }
                return _blobDictionary;
            }
            set
            {
                _blobDictionary = value;
            }
        }

        /// <summary>
        /// Links only the GroupData row whose _id equals this GroupDataId, and copies its BlobData
        /// text and dictionary over this group's own. Reading groupData.BlobDataDic here triggers
        /// that object's decode. Another matching object added later overwrites both values again.
        /// </summary>
        public void AddGroupData(SqlGroupData groupData)
        {
            if (GroupDataId != Guid.Empty && groupData._id == GroupDataId)
            {
                if (!SqlGroupDataList.Contains(groupData))
                {
                    SqlGroupDataList.Add(groupData);
                    BlobData = groupData.BlobData;
                    BlobDataDic = groupData.BlobDataDic;
                }
            }
        }

        public void AddMeasurement(SqlMeasurement measurement)
        {
            // Accepts a measurement only when this group has a non-empty MeasurementId equal to
            // its ID. Duplicates are detected by reference, as in AddGroups.
            if (MeasurementId != Guid.Empty && measurement.ID == MeasurementId)
            {
                if (!SQLMeasurementList.Contains(measurement))
                {
                    this.SQLMeasurementList.Add(measurement);
                }
            }
        }
    }

    public class SqlGroupData
    {
        public Guid _id { get; set; }
        /// <summary>
        /// Decodes in priority order: the cached dictionary, then the byte data via
        /// DeserializeDictionaryFromBytes, then the BlobData text. An exception from the byte
        /// decode propagates to the caller, because this getter has no text fallback.
        /// </summary>
        public Dictionary<string, object> BlobDataDic
        {
            get
            {
                    if (_blobDictionary != null)
                    {
                        return _blobDictionary;
                    }
                    else if (_blobData != null && _blobDictionary == null)
                    {
                        _blobDictionary = _blobData.DeserializeDictionaryFromBytes();
                    }
                    else if (!string.IsNullOrEmpty(BlobData))
                    {
                        if (string.IsNullOrEmpty(SQL))
                        {
                            var blob = Regex.Unescape(BlobData.RemoveUnescapedQuotes());
                            _blobDictionary = TypeSerializer.DeserializeFromString<Dictionary<string, object>>((blob));
                        }
                        else
                        {
                            _blobDictionary = TypeSerializer.DeserializeFromString<Dictionary<string, object>>((BlobData));
                        }

                    }
                
                return _blobDictionary;
            }
            set
            {
                _blobDictionary = value;
            }
        }
        private byte[] _blobData;
        private Dictionary<string, object> _blobDictionary;
        /// <summary>
        /// Returns the stored bytes unchanged until a dictionary is cached, and from then on
        /// regenerates them from it on every read. With neither bytes nor dictionary, it decodes
        /// the BlobData text through BlobDataDic and serializes that.
        /// </summary>
        public virtual byte[] Blob
        {
            get
            {
                if (_blobDictionary == null)
                {
                    if (_blobData != null)
                        return _blobData;
                }
                _blobData = BlobDataDic.SerializeToBytes();
                return _blobData;
            }
            set
            {
               
                if (value == null) return;
                // The caller's array is copied, and the cached dictionary is cleared so that the
                // next BlobDataDic read decodes these new bytes.
                _blobData = (byte[])(value.Clone());
                _blobDictionary = null;
            }
        }
        public  bool IsStandardCurve { get; set; }

        public String BlobData { get; set; }
        public string SQL { get; set; }
    }
    public class SQLVersion
    {
        /// <summary>
        /// GetSqliteVersion sets this to -1 when the Version table has no rows.
        /// </summary>
        public int VersionNum { get; set; }
    }

    public class SqlMeasurementBlob
        {
        public Guid ID { get; set; }
            public string AnalysisResult { get; set; }
            public string HeaterTarget { get; set; }
            public string IDataVector { get; set; }
            public string WorkflowArgs { get; set; }
            public string HeaterTemp { get; set; }
            public int LongestPedestalPathlength { get; set; }
            public string Quant { get; set; }
            public string WibBlankResult { get; set; }
            public string WibBubblesResult { get; set; }
            public string GroupBlob { get; set; }

        }
    }
