/*
 * Turns a dictionary of string image-check results into a PedestalImageCheckResultsInfo. It parses
 * each named metric into an int or float and builds display texts for four min/max limit pairs.
 * Process handles two input layouts. When the dictionary has a "DiagnosticsImageData" entry, that
 * single value is deserialized into a second dictionary with plain key names. Otherwise each value
 * is looked up directly under a key from KeyNameMaker, and an optional base64 TIFF image is
 * decoded too. Changing WorkflowName or GroupName before calling Process changes which keys that
 * second layout looks up.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Media.Imaging;
using NServiceKit.Text;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Client.Core.Resources.Localization;

namespace Pegasus.Client.Core.Domain.DataExtraction
{
	/// <summary>
	/// Keeps no result state of its own; each Process call reads the dictionary again and builds a
	/// new result object, so Process can be called more than once.
	/// </summary>
	public class ImageCheckResultsExtractor
	{
		/// <summary>
		/// Holds the caller's dictionary by reference, so entries added or changed after
		/// construction are seen by Process, which only reads it. May be null, in which case
		/// Process returns an empty result.
		/// </summary>
		private readonly Dictionary<string, string> _imageResults;
		/// <summary>
		/// Supplies the lookup keys for the layout without DiagnosticsImageData; the WorkflowName
		/// and GroupName properties read and write straight through to it.
		/// </summary>
		private readonly KeyNameMaker _nameMaker;

		public ImageCheckResultsExtractor(string workflowName, Dictionary<string, string> imageResults)
		{
			_imageResults = imageResults;
			// The second argument is the fixed text "ImageCapture"; the key names Process builds
			// depend on whatever state this maker holds when Process runs.
			_nameMaker = new KeyNameMaker(workflowName, "ImageCapture");
		}

		/// <summary>
		/// Forwards to the key maker, so a new value alters every key the flat layout builds
		/// afterward; the DiagnosticsImageData layout never uses the key maker.
		/// </summary>
		public string WorkflowName
		{
			get { return _nameMaker.WorkflowName; }
			set { _nameMaker.WorkflowName = value; }
		}

		/// <summary>
		/// Also forwards to the key maker and affects only the flat layout's key names.
		/// </summary>
		public string GroupName
		{
			get { return _nameMaker.GroupName; }
			set { _nameMaker.GroupName = value; }
		}

		/// <summary>
		/// A missing key and a value that fails to parse both leave the matching property at 0.
		/// TryGetValue yields null, and TryParse of null returns false with an out value of 0, so
		/// neither case throws. Parsing uses the invariant culture with NumberStyles.Any, so
		/// "1,234.5" reads as 1234.5 for a float field, while "12.5" given to an int field fails
		/// and becomes 0.
		/// </summary>
		public PedestalImageCheckResultsInfo Process()
		{
			var resultToReturn = new PedestalImageCheckResultsInfo();
			
			// A null dictionary skips all parsing, and the caller gets a result with every
			// property at its default.
			if(_imageResults != null)
			{
				// These outputs are reused for every field, and each TryGetValue or TryParse call
				// overwrites them. No value can carry over from one key to the next.
				int returnedIntValue;
				float returnedFloatValue;
				string returnedStringValue;

				// In this layout all metrics arrive as one serialized map under unprefixed names,
				// and no image is decoded, so ImageSource stays unset.
				if(_imageResults.ContainsKey("DiagnosticsImageData"))
				{
					// TypeSerializer is NServiceKit's text serializer; the entry must hold a
					// serialized Dictionary<string, string> whose keys are the plain metric names
					// read below.
					var imageCheckResults = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(_imageResults["DiagnosticsImageData"]);

					imageCheckResults.TryGetValue("OffCenterOffsetPix", out returnedStringValue);
					// NumberStyles.Any also accepts surrounding whitespace, a sign, parentheses
					// for negatives, currency symbols and exponents, so "(5)" parses to -5 and
					// "1E3" to 1000.
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.OffCenterOffsetPix = returnedIntValue;

					imageCheckResults.TryGetValue("ClearColumnDiamPix", out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.ClearColumnDiamPix = returnedIntValue;

					imageCheckResults.TryGetValue("SymmetryCoefficient", out returnedStringValue);
					float.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedFloatValue);
					resultToReturn.SymmetryCoefficient = returnedFloatValue;

					imageCheckResults.TryGetValue("LightScatterFactor", out returnedStringValue);
					float.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedFloatValue);
					resultToReturn.LightScatterFactor = returnedFloatValue;

					imageCheckResults.TryGetValue("BubblenessFactor", out returnedStringValue);
					float.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedFloatValue);
					resultToReturn.BubblenessFactor = returnedFloatValue;

					imageCheckResults.TryGetValue("DetectedBlobAreaPix", out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.DetectedBlobAreaPix = returnedIntValue;

					// The key keeps the uppercase ROI spelling even though the property is
					// AverageRoiIntensity; the flat layout below uses the same spelling.
					imageCheckResults.TryGetValue("AverageROIIntensity", out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.AverageRoiIntensity = returnedIntValue;

					imageCheckResults.TryGetValue("Sharpness", out returnedStringValue);
					float.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedFloatValue);
					resultToReturn.Sharpness = returnedFloatValue;

					imageCheckResults.TryGetValue("CompletionCode", out returnedStringValue);
					// Coalescing to an empty string keeps CompletionCode non-null, so the Contains
					// check after parsing cannot throw when the code is absent.
					resultToReturn.CompletionCode = returnedStringValue ?? String.Empty;

					imageCheckResults.TryGetValue("DetectedPathlength", out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.DetectedPathlength = returnedIntValue;

					imageCheckResults.TryGetValue("LightScatterBackgroundStdDev", out returnedStringValue);
					float.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedFloatValue);
					resultToReturn.LightScatterBackgroundStdDev = returnedFloatValue;

					imageCheckResults.TryGetValue("MaxFiltRingRad", out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.MaxFiltRingRad = returnedIntValue;

					imageCheckResults.TryGetValue("MinFiltRingRad", out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.MinFiltRingRad = returnedIntValue;

					imageCheckResults.TryGetValue("GrayscaleBackgroundAverage", out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.GrayscaleBackgroundAverage = returnedIntValue;

					imageCheckResults.TryGetValue("GrayscaleBackgroundStdDev", out returnedStringValue);
					float.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedFloatValue);
					resultToReturn.GrayscaleBackgroundStdDev = returnedFloatValue;

					imageCheckResults.TryGetValue("NumberOfDetectedHorizontalEdges", out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.NumberOfDetectedHorizontalEdges = returnedIntValue;

					imageCheckResults.TryGetValue("SharpnessMin", out returnedStringValue);
					float.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedFloatValue);
					resultToReturn.SharpnessMin = returnedFloatValue;

					imageCheckResults.TryGetValue("SharpnessMax", out returnedStringValue);
					float.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedFloatValue);
					resultToReturn.SharpnessMax = returnedFloatValue;

					imageCheckResults.TryGetValue("BackgroundQualityMin", out returnedStringValue);
					float.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedFloatValue);
					resultToReturn.BackgroundQualityMin = returnedFloatValue;

					imageCheckResults.TryGetValue("BackgroundQualityMax", out returnedStringValue);
					float.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedFloatValue);
					resultToReturn.BackgroundQualityMax = returnedFloatValue;

					imageCheckResults.TryGetValue("BackgroundExposureMin", out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.BackgroundExposureMin = returnedIntValue;

					imageCheckResults.TryGetValue("BackgroundExposureMax", out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.BackgroundExposureMax = returnedIntValue;

					imageCheckResults.TryGetValue("EdgeMin", out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.EdgeMin = returnedIntValue;

					imageCheckResults.TryGetValue("EdgeMax", out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.EdgeMax = returnedIntValue;

					// Parse out the check pass/fail
					resultToReturn.BrokenColumn = resultToReturn.CompletionCode.Contains("BrokenColumn") ? Strings.CameraPass : Strings.CameraFail;
					
					// Determine all the limit texts
					resultToReturn.SharpnessLimits = GetLimitTextFromFloatValues(resultToReturn.SharpnessMin, resultToReturn.SharpnessMax);
					// Each limit text needs both its min and its max parsed first, so these calls
					// stay after the parsing block; moved earlier, they would format the default
					// zeros.
					resultToReturn.QualityLimits = GetLimitTextFromFloatValues(resultToReturn.BackgroundQualityMin, resultToReturn.BackgroundQualityMax);
					resultToReturn.ExposureLimits = GetLimitTextFromIntValues(resultToReturn.BackgroundExposureMin, resultToReturn.BackgroundExposureMax);
					resultToReturn.EdgeLimits = GetLimitTextFromIntValues(resultToReturn.EdgeMin, resultToReturn.EdgeMax);
				}
				else
				{
					// In the flat layout every metric is its own dictionary entry, under a key
					// from _nameMaker.KeyName, and the image may be included as one more entry.
					string returnedImageStringValue;

					// ImageSource is assigned only when the image key exists. An empty value gives
					// null from GetBitmapSourceFrom, while text that is not valid base64 throws
					// out of Process.
					if(_imageResults.ContainsKey(_nameMaker.KeyName("Image")))
					{
						// The image is stored as a base64-encoded string
						returnedImageStringValue = _imageResults[_nameMaker.KeyName("Image")];
						resultToReturn.ImageSource = GetBitmapSourceFrom(returnedImageStringValue);
					}

					// Store the image check values
					_imageResults.TryGetValue(_nameMaker.KeyName("OffCenterOffsetPix"), out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.OffCenterOffsetPix = returnedIntValue;

					_imageResults.TryGetValue(_nameMaker.KeyName("ClearColumnDiamPix"), out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.ClearColumnDiamPix = returnedIntValue;

					_imageResults.TryGetValue(_nameMaker.KeyName("SymmetryCoefficient"), out returnedStringValue);
					float.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedFloatValue);
					resultToReturn.SymmetryCoefficient = returnedFloatValue;

					_imageResults.TryGetValue(_nameMaker.KeyName("LightScatterFactor"), out returnedStringValue);
					float.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedFloatValue);
					resultToReturn.LightScatterFactor = returnedFloatValue;

					_imageResults.TryGetValue(_nameMaker.KeyName("BubblenessFactor"), out returnedStringValue);
					float.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedFloatValue);
					resultToReturn.BubblenessFactor = returnedFloatValue;

					_imageResults.TryGetValue(_nameMaker.KeyName("DetectedBlobAreaPix"), out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.DetectedBlobAreaPix = returnedIntValue;

					_imageResults.TryGetValue(_nameMaker.KeyName("AverageROIIntensity"), out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.AverageRoiIntensity = returnedIntValue;

					_imageResults.TryGetValue(_nameMaker.KeyName("Sharpness"), out returnedStringValue);
					float.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedFloatValue);
					resultToReturn.Sharpness = returnedFloatValue;

					_imageResults.TryGetValue(_nameMaker.KeyName("CompletionCode"), out returnedStringValue);
					resultToReturn.CompletionCode = returnedStringValue ?? String.Empty;
					// CompletionCode is non-null here because of the coalescing above. Contains is
					// a case-sensitive substring test, so any code text holding "BrokenColumn"
					// matches.
					resultToReturn.BrokenColumn = resultToReturn.CompletionCode.Contains("BrokenColumn") ? Strings.CameraPass : Strings.CameraFail;

					_imageResults.TryGetValue(_nameMaker.KeyName("DetectedPathlength"), out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.DetectedPathlength = returnedIntValue;

					_imageResults.TryGetValue(_nameMaker.KeyName("LightScatterBackgroundStdDev"), out returnedStringValue);
					float.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedFloatValue);
					resultToReturn.LightScatterBackgroundStdDev = returnedFloatValue;

					_imageResults.TryGetValue(_nameMaker.KeyName("MaxFiltRingRad"), out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.MaxFiltRingRad = returnedIntValue;

					_imageResults.TryGetValue(_nameMaker.KeyName("MinFiltRingRad"), out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.MinFiltRingRad = returnedIntValue;

					_imageResults.TryGetValue(_nameMaker.KeyName("GrayscaleBackgroundAverage"), out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.GrayscaleBackgroundAverage = returnedIntValue;

					_imageResults.TryGetValue(_nameMaker.KeyName("GrayscaleBackgroundStdDev"), out returnedStringValue);
					float.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedFloatValue);
					resultToReturn.GrayscaleBackgroundStdDev = returnedFloatValue;

					_imageResults.TryGetValue(_nameMaker.KeyName("NumberOfDetectedHorizontalEdges"), out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.NumberOfDetectedHorizontalEdges = returnedIntValue;

					_imageResults.TryGetValue(_nameMaker.KeyName("SharpnessMin"), out returnedStringValue);
					float.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedFloatValue);
					resultToReturn.SharpnessMin = returnedFloatValue;

					_imageResults.TryGetValue(_nameMaker.KeyName("SharpnessMax"), out returnedStringValue);
					float.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedFloatValue);
					resultToReturn.SharpnessMax = returnedFloatValue;
					// In this branch each limit text is built as soon as its max is read, two
					// steps after the matching min, so each pair must stay in min-then-max order.
					resultToReturn.SharpnessLimits = GetLimitTextFromFloatValues(resultToReturn.SharpnessMin, resultToReturn.SharpnessMax);

					_imageResults.TryGetValue(_nameMaker.KeyName("BackgroundQualityMin"), out returnedStringValue);
					float.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedFloatValue);
					resultToReturn.BackgroundQualityMin = returnedFloatValue;

					_imageResults.TryGetValue(_nameMaker.KeyName("BackgroundQualityMax"), out returnedStringValue);
					float.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedFloatValue);
					resultToReturn.BackgroundQualityMax = returnedFloatValue;
					resultToReturn.QualityLimits = GetLimitTextFromFloatValues(resultToReturn.BackgroundQualityMin, resultToReturn.BackgroundQualityMax);

					_imageResults.TryGetValue(_nameMaker.KeyName("BackgroundExposureMin"), out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.BackgroundExposureMin = returnedIntValue;

					_imageResults.TryGetValue(_nameMaker.KeyName("BackgroundExposureMax"), out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.BackgroundExposureMax = returnedIntValue;
					resultToReturn.ExposureLimits = GetLimitTextFromIntValues(resultToReturn.BackgroundExposureMin, resultToReturn.BackgroundExposureMax);

					_imageResults.TryGetValue(_nameMaker.KeyName("EdgeMin"), out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.EdgeMin = returnedIntValue;

					_imageResults.TryGetValue(_nameMaker.KeyName("EdgeMax"), out returnedStringValue);
					int.TryParse(returnedStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out returnedIntValue);
					resultToReturn.EdgeMax = returnedIntValue;
					resultToReturn.EdgeLimits = GetLimitTextFromIntValues(resultToReturn.EdgeMin, resultToReturn.EdgeMax);
				}
			}

			// Reached on every path, including a null dictionary, with whatever properties the
			// chosen branch filled.
			return resultToReturn;
		}

		/// <summary>
		/// Formats a float range with two decimals in the current culture, because String.Format
		/// gets no provider, even though the values were parsed with the invariant culture. The
		/// 3e-45 equality tolerance only absorbs differences of about one or two of the smallest
		/// subnormal steps, so it acts as near-exact equality.
		/// </summary>
		private static string GetLimitTextFromFloatValues(float limitMin, float limitMax)
		{
			string returnedLimitText;

			// The checks run in order, and the first match wins. A min within 0.1% of
			// float.MinValue means no lower bound: float.MinValue and 2.5 give "< 2.50". Otherwise
			// a max that close to float.MaxValue gives "> min": 1 and float.MaxValue give ">
			// 1.00". Equal ends such as 1.5 and 1.5 give "1.50", and 0.25 with 3 gives "0.25 -
			// 3.00". Two missing values both parse to 0 and show "0.00".
			if(Math.Abs(limitMin - float.MinValue) / float.MaxValue < .001) // Considered to be float.MinValue
				returnedLimitText = String.Format("< {0:F2}", limitMax);

			else if(Math.Abs(limitMax - float.MaxValue) / float.MaxValue < .001) // Considered to be float.MaxValue
				returnedLimitText = String.Format("> {0:F2}", limitMin);
			else if(Math.Abs(limitMin - limitMax) < 3e-45f)
				returnedLimitText = String.Format("{0:F2}", limitMin);
			else
				returnedLimitText = String.Format("{0:F2} - {1:F2}", limitMin, limitMax);

			return returnedLimitText;
		}

		/// <summary>
		/// Integer counterpart of the float formatter, but the sentinels must match exactly. Only
		/// int.MinValue as min means no lower bound, and only int.MaxValue as max means no upper
		/// bound.
		/// </summary>
		private static string GetLimitTextFromIntValues(int limitMin, int limitMax)
		{
			string returnedLimitText;

			// First match wins: int.MinValue and 100 give "< 100", 5 and int.MaxValue give "> 5",
			// 7 and 7 give "7", and 2 and 9 give "2 - 9". F0 prints an int with no decimals or
			// group separators. When both sentinels are present, the lower-bound case is chosen
			// and shows "< 2147483647".
			if(limitMin == int.MinValue)
				returnedLimitText = String.Format("< {0:F0}", limitMax);

			else if(limitMax == int.MaxValue)
				returnedLimitText = String.Format("> {0:F0}", limitMin);
			else if(limitMin == limitMax)
				returnedLimitText = String.Format("{0:F0}", limitMin);
			else
				returnedLimitText = String.Format("{0:F0} - {1:F0}", limitMin, limitMax);

			return returnedLimitText;
		}

		/// <summary>
		/// Decodes base64 text holding TIFF bytes and returns the first frame with its stored pixel
		/// format; any later frames are ignored. Null or empty input returns null instead of
		/// throwing.
		/// </summary>
		private static BitmapSource GetBitmapSourceFrom(string encodedImageText)
		{
			if(String.IsNullOrEmpty(encodedImageText))
				return null;

			// Throws FormatException when the text is not valid base64, and nothing in this class
			// catches it.
			var imageData = Convert.FromBase64String(encodedImageText);
			// Keep the MemoryStream open. With BitmapCacheOption.Default the returned frame may
			// read from it lazily, so disposing it here could leave the image without data.
			var decoder = new TiffBitmapDecoder(new MemoryStream(imageData),  BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
			return decoder.Frames[0];
		}
	}
}
