/*
 * Checks exported and SQL import files, test-deserializes measurement blobs, and decides from blob
 * keys whether stored experiments or measurements already hold converted results. ValidateDataHash
 * decrypts an exported file, takes the stored HASH: line through GetFileDataHash and compares it
 * with the salted SHA-256 that GenFileDataHash recomputes over every other line.
 * IsSQLChecksumValid compares a #Checksum header with the character count of the rest of a SQL
 * file. ValidateBlobData passes known blob entries to their deserializers, so any exception they
 * raise reaches the caller. IsConvertedExperiment and IsConvertedMeasurement choose the blob keys
 * to look for by application subtype.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Pegasus.Backend.Core.DataObjects;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.Domain.DataShuffle;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;
using NServiceKit.Text;

namespace CalraLio.Client.Core.Domain.Importer
{
    public static class Validater
    {
        // Verify the file is exported from our application and the checksum is valid.
        public static bool ValidateDataHash(string strFileName)
        {
            bool bRet = true;

            // The whole file is read as one string because the export is a single encrypted block,
            // not line-by-line ciphertext.
            string strFileContents = File.ReadAllText(strFileName);
            // Decryption uses the shared application key, and nothing here catches its failures,
            // so a file that does not decrypt throws rather than returning false.
            string strFileData = EncryptionDecryptionWithAes.DecryptString(
                GlobalSettings.AesKey, strFileContents);

            // Splitting on both CR and LF with empty entries removed turns each CRLF into one
            // break and drops blank lines, so both hash routines see the same non-empty lines.
            var FileLines = strFileData.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            string currHashCode = GetFileDataHash(FileLines);
            string NewHashCode = GenFileDataHash(FileLines);

            // The comparison is ordinal, so the stored hash must match exactly, including case.
            if (currHashCode != NewHashCode)
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Rebuilds the hashed payload by joining every line except HASH: lines, each ended with
        /// CRLF, and hashes the result with the salt.
        /// </summary>
        public static string GenFileDataHash(string[] data)
        {
            // Both the header and each line are upper-cased, so "hash:", "Hash:" and "HASH:" lines
            // are all excluded.
            string strHeader = "hash:".ToUpperInvariant();
            string userHashData = string.Empty;

            foreach (var currentLine in data)
            {
                var lineData = currentLine;
                if (!lineData.ToUpperInvariant().StartsWith(strHeader))
                {
                    // Lines from the split in ValidateDataHash never hold CR or LF, so each one
                    // gets CRLF added: ["a", "HASH:x", "b"] becomes "a\r\nb\r\n".
                    if (!lineData.EndsWith("\r\n")) lineData = lineData + "\r\n";
                    userHashData = userHashData + lineData;
                }
            }

            // Generate a salted hash of user data for integrity check. 
            return GenHashFromString(userHashData);
        }

        /// <summary>
        /// Returns the text after the first line starting with HASH: in any case, ignores later
        /// hash lines, and returns an empty string when no line matches.
        /// </summary>
        public static string GetFileDataHash(string[] data)
        {
            string strHeader = "hash:".ToUpperInvariant();
            foreach (var currentLine in data)
            {
                // first got "hash:"
                if (currentLine.ToUpperInvariant().StartsWith(strHeader))
                {
                    // The prefix is five characters long, so "HASH:abc" yields "abc".
                    var strHash = currentLine.Substring(strHeader.Length);

                    // We done't care the chars after the checksums
                    if (strHash.EndsWith("/r/n"))
                    {
                        strHash = strHash.Substring(0, strHash.Length - 2);
                    }

                    return strHash;
                }
            }

            return string.Empty;
        }

        // Generate a salted sha256 hash from a string
        private static string GenHashFromString(string strData)
        {
            // Hashing with this fixed prefix means a matching hash cannot be made from the visible
            // data alone without the same prefix.
            string saltedData = "<DATA_EXPORT_SALT>" + strData;
            using (var cryptoTransformSHA256 = new SHA256CryptoServiceProvider())
            {
                byte[] bytesHash = cryptoTransformSHA256.ComputeHash(
                                Encoding.UTF8.GetBytes(saltedData));

                // The 32 digest bytes are decoded as UTF-8 text rather than hex, and CR and LF are
                // replaced with markers so the result fits on a single HASH: line and is not
                // broken apart by the line split in ValidateDataHash.
                return System.Text.Encoding.UTF8.GetString(bytesHash).Replace("\r", "_cr_").Replace("\n", "_nl_"); 
            }
        }

        // Verify the sql import file is valid. The sql file content may like this:
        // #Checksum:477
        public static bool IsSQLChecksumValid(string fileName)
        {
            // The file is read as UTF-8, and the checksum counts characters of the decoded text,
            // not bytes.
            var sqls = File.ReadAllText(fileName, Encoding.UTF8);
            using (StringReader reader = new StringReader(sqls))
            {
                string line = reader.ReadLine();
                int savedChecksum = 0;
                while (line != null)  // Look for the checksum info.
                {
                    // Only the case-sensitive "#Checksum" prefix decides the match, and the first
                    // matching line ends the search.
                    if (line.StartsWith("#") && line.StartsWith("#Checksum"))
                    {
                        // The text after the first colon is parsed, so "#Checksum:477" gives 477;
                        // a line with no colon or a non-numeric value throws instead of returning
                        // false.
                        savedChecksum = int.Parse(line.Split(':')[1]);
                        // Every occurrence of the checksum line followed by CRLF is removed before
                        // counting, and a checksum line ended by a bare LF is left in place and
                        // counted.
                        sqls = sqls.Replace(line + "\r\n", "");
                        break;
                    }

                    line = reader.ReadLine();
                }

                int computedSum = sqls.Length;
                // A file with no checksum line, or with a checksum of 0, is accepted whatever its
                // length; with "#Checksum:477" the remaining text must be exactly 477 characters.
                return (savedChecksum == 0 || computedSum == savedChecksum);
            }
        }

        //Try to deserialize the blob from string.
        public static bool ValidateBlobData(Dictionary<string, object> blobDictionary)
        {
            // The deserialized results are thrown away; each call is made only so that an entry
            // its deserializer rejects throws from here.
            if (blobDictionary.ContainsKey("IDataVector"))
            {
                string valueStr = blobDictionary["IDataVector"] as string;
                if (!string.IsNullOrEmpty(valueStr))
                {
                    valueStr.DeserializeDVFromString();
                }
            }

            if (blobDictionary.ContainsKey("WorkflowArgs"))
            {
                string valueStr = blobDictionary["WorkflowArgs"] as string;
                Dictionary<string, object> paramDictionary = null;
                if (!string.IsNullOrEmpty(valueStr))
                {
                    // The cleaned string is written back into the caller's dictionary, so this
                    // check changes the blob as well as reading it.
                    valueStr = SpectralDataHelper.RemoveUnescapedQuotes(valueStr);
                    paramDictionary = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(valueStr);
                    blobDictionary["WorkflowArgs"] = valueStr;
                }

                if (paramDictionary != null && paramDictionary.ContainsKey("isstandard"))
                {
                    // Convert.ToBoolean throws a FormatException for text other than "true" or
                    // "false", such as "yes".
                    Convert.ToBoolean(paramDictionary["isstandard"]);
                }
            }

            if (blobDictionary.ContainsKey("heatertemp"))
            {
                _ = blobDictionary["heatertemp"];
            }

            if (blobDictionary.ContainsKey("heatertarget"))
            {
                _ = blobDictionary["heatertarget"];
            }

            if (blobDictionary.ContainsKey("LongestPedestalPathlength"))
            {
                _ = blobDictionary["LongestPedestalPathlength"];
            }

            if (blobDictionary.ContainsKey("quant"))
            {
                string valueStr = blobDictionary["quant"] as string;
                if (!string.IsNullOrEmpty(valueStr))
                {
                    // IndexOf must be greater than zero, so a string that begins with "PARAM" is
                    // skipped and only one with "PARAM" further in is deserialized.
                    if (valueStr.IndexOf("PARAM") > 0)
                    {
                        valueStr.DeSerializeSpectrumResults();
                    }
                }
            }

            if (blobDictionary.ContainsKey("StandardCurve"))
            {
                (blobDictionary["StandardCurve"] as string).DeserializeDVFromString();
            }

            if (blobDictionary.ContainsKey("ConcentrationXYPairs"))
            {
                (blobDictionary["ConcentrationXYPairs"] as string).DeserializeDVFromString();
            }

            if (blobDictionary.ContainsKey("Diagnostics_Pv"))
            {
                TypeSerializer.DeserializeFromString<Dictionary<string, string>>(blobDictionary["Diagnostics_Pv"] as string);
            }

            // Reaching this line means every present entry deserialized without throwing, so true
            // is the only value returned.
            return true;
        }

        public static bool IsConvertedExperiment(Experiment exp)
        {
            // Unknown subtypes fall to the default case and count as converted.
            switch (exp.ApplicationSubType)
            {
                case "DiagnosticsPV":
                    // Each diagnostics case returns true at the first measurement with its marker
                    // key; an experiment with no measurements returns false.
                    foreach (var m in exp.Measurements)
                    {
                        var blob = m.BlobDictionary;
                        if (blob.ContainsKey("PcMeasureDiagnosticsPV.start.MeasurementType"))
                        {
                            return true;
                        }
                    }
                    return false;

                case "DiagnosticsCamera":
                    foreach (var m in exp.Measurements)
                    {
                        var blob = m.BlobDictionary;
                        if (blob.ContainsKey("PcModeDiagnosticsImageCheck.ImageCapture.ImageCaptureResult"))
                        {
                            return true;
                        }
                    }
                    return false;

                case "DiagnosticsIntensityCheck":
                    foreach (var m in exp.Measurements)
                    {
                        var blob = m.BlobDictionary;
                        if (blob.ContainsKey("PcMeasureDiagnosticsIntensityCheck.start.MeasurementType"))
                        {
                            return true;
                        }
                    }
                    return false;

                case "CustomMethodWithStandards":
                case "CustomMethodWithFormula":
                case "CustomMethodWithAdvancedStdCurve":
                    // A measurement counts as converted if its quant results hold
                    // QuantMethodState, if it has StandardsCurveStatus, or if Curvetype is one of
                    // six names; the first such measurement decides.
                    foreach (var m in exp.Measurements)
                    {
                        var blob = m.BlobDictionary;
                        if (blob.ContainsKey("quant"))
                        {
                            string valueStr = blob["quant"] as string;
                            if (!string.IsNullOrEmpty(valueStr))
                            {
                                if (valueStr.IndexOf("PARAM") > 0)
                                {
                                    SpectrumResults results = valueStr.DeSerializeSpectrumResults();
                                    var paramDictionary =
                                        new Dictionary<string, object>(SpectralDataHelper.GetQuantResultDictionary(results));

                                    if (paramDictionary.ContainsKey("QuantMethodState"))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }

                        if (blob.ContainsKey("StandardsCurveStatus"))
                        {
                            return true;
                        }
                        

                        // Curve names are compared as ordinal strings, so a different case such as
                        // "linear" does not count.
                        if (blob.TryGetValue("Curvetype", out object value))
                        {
                            if (value.ToString() == "Linear")
                            {
                                return true;
                            }
                            if (value.ToString() == "SecondOrderPoly")
                            {
                                return true;
                            }
                            if (value.ToString() == "ThirdOrderPoly")
                            {
                                return true;
                            }
                            if (value.ToString() == "SecondOrderPolyThruZero")
                            {
                                return true;
                            }
                            if (value.ToString() == "LinearThruZero")
                            {
                                return true;
                            }
                            if (value.ToString() == "ThirdOrderPolyThruZero")
                            {
                                return true;
                            }
                        }
                    }

                    return false;

                //Chemometrics
                case "ChemometricMethod":
                case "Chemometrics":
                    // Chemometric experiments always report false here, while
                    // IsConvertedMeasurement returns true for the same subtypes.
                    return false;

                case "dsDNA":
                case "ssDNA":
                case "RNA":
                case "CustomNucleic":
                    // A nucleic experiment is unconverted as soon as one measurement has the
                    // 260/230 purity result without AlertMetaDataList; measurements without that
                    // result never fail it, and an empty list returns true.
                    foreach (var m in exp.Measurements)
                    {
                        var blob = m.BlobDictionary;
                        if (blob.ContainsKey("WibAnalysisResults_Purity_260_230"))
                        {
                            if (blob.ContainsKey("AlertMetaDataList") == false)
                            {
                                return false;
                            }
                        }
                    }
                    return true;

                case "Abs":
                case "Bsa":
                case "LgG":
                case "Lysozyme":
                case "OtherProteinE1":
                case "OtherProteinEmw":
                    // Same rule as the nucleic case, but any of the five analysis result keys
                    // without AlertMetaDataList marks the experiment unconverted.
                    foreach (var m in exp.Measurements)
                    {
                        var blob = m.BlobDictionary;
                        if (blob.ContainsKey("WibAnalysisResults_Purity_260_230")
                            || blob.ContainsKey("WibAnalysisResults_Deconvolution")
                            || blob.ContainsKey("WibAnalysisResults_Bubbles")
                            || blob.ContainsKey("WibAnalysisResults_BadBlank")
                            || blob.ContainsKey("WibAnalysisResults_Purity_260_280"))
                        {
                            if (blob.ContainsKey("AlertMetaDataList") == false)
                            {
                                return false;
                            }
                        }
                    }
                    return true;

                default:
                    return true;
            }
        }

        /// <summary>
        /// Works on transfer objects whose blobs are still serialized, deserializing each blob as
        /// the loop reaches it and stopping at the first decisive one.
        /// </summary>
        public static bool IsConvertedMeasurement(List<MeasurementTO> measurements)
        {
            if (measurements == null || measurements.Count == 0)
            {
                // An empty or null list has nothing to convert and is treated as converted.
                return true;
            }

            Dictionary<string, object> blob = null;

            // Some diagnostics keys are stored with these nested prefixes, so the prefix plus
            // "heatertemp" or "heatertarget" forms the full key to look up.
            const string DIAGNOSTICS_PV_START = "PcMeasureDiagnosticsPV.MeasurePV.PcMeasureDiagnosticsPV.";
            const string DIAGNOSTICS_CAMERA_START = "PcModeDiagnosticsImageCheck.MeasureDiagCamera.PcModeDiagnosticsImageCheck.";

            // The subtype of the first measurement decides which rules apply to the whole list.
            switch (measurements[0].AppTypeSearchable)
            {
                case "DiagnosticsPV":
                    foreach (MeasurementTO mto in measurements)
                    {
                        blob = SerializationExtension.DeserializeDictionaryFromBytes(mto.Blob);
                        if (blob.ContainsKey("PcMeasureDiagnosticsPV.start.MeasurementType"))
                        {
                            return true;
                        }
                        else if (blob.ContainsKey(DIAGNOSTICS_PV_START + "heatertemp") == true)
                        {
                            return true;
                        }
                    }
                    return false;

                case "DiagnosticsCamera":
                    foreach (MeasurementTO mto in measurements)
                    {
                        blob = SerializationExtension.DeserializeDictionaryFromBytes(mto.Blob);
                        if (blob.ContainsKey("PcModeDiagnosticsImageCheck.ImageCapture.ImageCaptureResult"))
                        {
                            return true;
                        }
                        else if (blob.ContainsKey(DIAGNOSTICS_CAMERA_START + "heatertarget") == true)
                        {
                            return true;
                        }
                    }
                    return false;

                // Intensity checks accept any of four markers: the start key, either prefixed
                // heater key, or AnalysisResult.
                case "DiagnosticsIntensityCheck":
                    const string DIAGNOSTICS_INTENSITY_CHECK_START = "PcMeasureDiagnosticsIntensityCheck.MeasurePV.PcMeasureDiagnosticsPV.";
                    foreach (MeasurementTO mto in measurements)
                    {
                        blob = SerializationExtension.DeserializeDictionaryFromBytes(mto.Blob);
                        if (blob.ContainsKey("PcMeasureDiagnosticsIntensityCheck.start.MeasurementType"))
                        {
                            return true;
                        }
                        else if (blob.ContainsKey(DIAGNOSTICS_INTENSITY_CHECK_START + "heatertemp"))
                        {
                            return true;
                        }
                        else if (blob.ContainsKey(DIAGNOSTICS_INTENSITY_CHECK_START + "heatertarget"))
                        {
                            return true;
                        }
                        else if (blob.ContainsKey("AnalysisResult"))
                        {
                            return true;
                        }
                    }
                    return false;

                case "CustomMethodWithStandards":
                case "CustomMethodWithFormula":
                case "CustomMethodWithAdvancedStdCurve":
                    foreach (MeasurementTO mto in measurements)
                    {
                        blob = SerializationExtension.DeserializeDictionaryFromBytes(mto.Blob);
                        if (blob.ContainsKey("quant"))
                        {
                            string valueStr = blob["quant"] as string;
                            if (!string.IsNullOrEmpty(valueStr))
                            {
                                if (valueStr.IndexOf("PARAM") > 0)
                                {
                                    SpectrumResults results = valueStr.DeSerializeSpectrumResults();
                                    var paramDictionary =
                                        new Dictionary<string, object>(SpectralDataHelper.GetQuantResultDictionary(results));

                                    if (paramDictionary.ContainsKey("QuantMethodState"))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }

                        // AnalysisResult also counts as converted here, which
                        // IsConvertedExperiment does not check.
                        if (blob.ContainsKey("AnalysisResult"))
                        {
                            return true;
                        }
                        else if (blob.ContainsKey("StandardsCurveStatus"))
                        {
                            return true;
                        }

                        if (blob.TryGetValue("Curvetype", out object value))
                        {
                            if (value.ToString() == "Linear")
                            {
                                return true;
                            }
                            if (value.ToString() == "SecondOrderPoly")
                            {
                                return true;
                            }
                            if (value.ToString() == "ThirdOrderPoly")
                            {
                                return true;
                            }
                            if (value.ToString() == "SecondOrderPolyThruZero")
                            {
                                return true;
                            }
                            if (value.ToString() == "LinearThruZero")
                            {
                                return true;
                            }
                            if (value.ToString() == "ThirdOrderPolyThruZero")
                            {
                                return true;
                            }
                        }
                    }
                    return false;

                case "ChemometricMethod":
                case "Chemometrics":
                    // Chemometric measurements always count as converted.
                    return true;
                case "dsDNA":
                case "ssDNA":
                case "RNA":
                case "CustomNucleic":
                    // Starts true and is cleared by any measurement with an analysis result but no
                    // alert list; it is read only after the loop.
                    bool isNucleicConverted = true;
                    foreach (MeasurementTO mto in measurements)
                    {
                        blob = SerializationExtension.DeserializeDictionaryFromBytes(mto.Blob);

                        if (blob.ContainsKey("AlertMetaDataList"))
                        {
                            // Any measurement with AlertMetaDataList returns true at once, even
                            // after an earlier one cleared the flag: with A holding only
                            // Purity_260_230 and B holding AlertMetaDataList, the result is true.
                            return true;
                        }
                        if (blob.ContainsKey("WibAnalysisResults_Purity_260_230") && blob.ContainsKey("AlertMetaDataList") == false)
                        {
                            isNucleicConverted = false;
                        }
                        if (blob.ContainsKey("WibAnalysisResults_Bubbles") && blob.ContainsKey("AlertMetaDataList") == false)
                        {
                            isNucleicConverted = false;
                        }
                        if (blob.ContainsKey("WibAnalysisResults_Purity_260_280") && blob.ContainsKey("AlertMetaDataList") == false)
                        {
                            isNucleicConverted = false;
                        }
                        if (blob.ContainsKey("WibAnalysisResults_BadBlank") && blob.ContainsKey("AlertMetaDataList") == false)
                        {
                            isNucleicConverted = false;
                        }
                        if (blob.ContainsKey("WibAnalysisResults_Deconvolution") && blob.ContainsKey("AlertMetaDataList") == false)
                        {
                            isNucleicConverted = false;
                        }
                    }

                    if(isNucleicConverted==false)
                    {
                        return false;
                    }

                    return true;

                case "Abs":
                case "Bsa":
                case "LgG":
                case "Lysozyme":
                case "OtherProteinE1":
                case "OtherProteinEmw":
                    // Protein measurements follow the same rule as the nucleic case, checking the
                    // same five analysis result keys.
                    bool isProteinConverted = true;
                    foreach (MeasurementTO mto in measurements)
                    {
                        blob = SerializationExtension.DeserializeDictionaryFromBytes(mto.Blob);

                        if (blob.ContainsKey("AlertMetaDataList"))
                        {
                            return true;
                        }
                        if (blob.ContainsKey("WibAnalysisResults_Purity_260_230") && blob.ContainsKey("AlertMetaDataList") == false)
                        {
                            isProteinConverted = false;
                        }
                        if (blob.ContainsKey("WibAnalysisResults_Bubbles") && blob.ContainsKey("AlertMetaDataList") == false)
                        {
                            isProteinConverted = false;
                        }
                        if (blob.ContainsKey("WibAnalysisResults_Purity_260_280") && blob.ContainsKey("AlertMetaDataList") == false)
                        {
                            isProteinConverted = false;
                        }
                        if (blob.ContainsKey("WibAnalysisResults_BadBlank") && blob.ContainsKey("AlertMetaDataList") == false)
                        {
                            isProteinConverted = false;
                        }
                        if (blob.ContainsKey("WibAnalysisResults_Deconvolution") && blob.ContainsKey("AlertMetaDataList") == false)
                        {
                            isProteinConverted = false;
                        }
                    }
                    if (isProteinConverted == false)
                    {
                        return false;
                    }
                    return true;

                default:
                    return true;
            }
        }
    }
}
