/*
 * Holds the client's process-wide settings as mutable static properties, along with string
 * constants for application types, curve types, blob keys and measurement types. The static
 * properties keep their values for the life of the process. Whatever one caller sets, such as the
 * export switches Main turns on, every later reader sees.
 */
using SecurityInterfaces;

namespace Pegasus.Client.Core.Infrastructure
{
    /// <summary>
    /// The client's settings.
    /// </summary>
    public static class GlobalSettings
    {
        /// <summary>
        /// The key of the .ned files' AES encryption (32 characters: AES-256).
        /// </summary>
        public static string AesKey { get; set; } = "PegasusClientNedFileAesKey256bit";

        /// <summary>
        /// When set, experiments are exported as .ned files only.
        /// </summary>
        public static bool IsAutoExport { get; set; } = false;

        /// <summary>
        /// The sign-in and audit service; the importers record an audit event through it.
        /// </summary>
        public static ISecurityService SecurityService { get; set; }

        /// <summary>
        /// Each export switch defaults to true, so a host that sets none of them leaves all eight
        /// on.
        /// </summary>
        public static bool ExportExcel { get; set; } = true;
        public static bool ExportTsv { get; set; } = true;
        public static bool ExportIndividualTsv { get; set; } = true;
        public static bool ExportTblTsv { get; set; } = true;
        public static bool ExportResTsv { get; set; } = true;
        public static bool ExportNed { get; set; } = true;
        public static bool ExportDnaRnaDecon { get; set; } = true;
        public static bool ExportSql { get; set; } = true;

        #region Application types
        public const string ApplicationType_ProteinsAndLabels = "ProteinsAndLabels";
        /// <summary>
        /// Differs from ApplicationType_Microarray only in the case of one letter, so an ordinal
        /// comparison treats the two as different types.
        /// </summary>
        public const string ApplicationType_MicroArray = "MicroArray";
        /// <summary>
        /// Same string as DomainHelper.NucleicAcidAnalysisItem.Microarray.
        /// </summary>
        public const string ApplicationType_Microarray = "Microarray";
        public const string ApplicationType_DiagnosticsIntensityCheck = "DiagnosticsIntensityCheck";
        public const string ApplicationType_Customs = "Customs";
        public const string ApplicationType_ChemometricMethod = "ChemometricMethod";
        public const string ApplicationType_CustomMethodWithStandards = "CustomMethodWithStandards";
        public const string ApplicationType_CustomMethodWithFormula = "CustomMethodWithFormula";
        public const string ApplicationType_OtherProteinE1 = "OtherProteinE1";
        public const string ApplicationType_OtherProteinEmw = "OtherProteinEmw";
        #endregion

        #region Curve types
        /// <summary>
        /// Curve fit names, although they carry the ApplicationType_ prefix.
        /// </summary>
        public const string ApplicationType_Linear = "Linear";
        public const string ApplicationType_SecondOrderPoly = "SecondOrderPoly";
        public const string ApplicationType_ThirdOrderPoly = "ThirdOrderPoly";
        public const string ApplicationType_SecondOrderPolyThruZero = "SecondOrderPolyThruZero";
        public const string ApplicationType_LinearThruZero = "LinearThruZero";
        public const string ApplicationType_ThirdOrderPolyThruZero = "ThirdOrderPolyThruZero";
        #endregion

        #region Blob keys and measurement types
        /// <summary>
        /// Same string as DomainHelper.Key.AnalysisResult.
        /// </summary>
        public const string ApplicationType_AnalysisResult = "AnalysisResult";
        public const string IDataVector = "IDataVector";
        public const string QuantMethodState = "QuantMethodState";
        public const string StandardCurve = "StandardCurve";
        public const string StandardsCurveStatus = "StandardsCurveStatus";
        public const string IsStandardSample = "IsStandardSample";
        /// <summary>
        /// Same string as DomainHelper.Key.MethodParamsKey; the next constant matches
        /// DomainHelper.Custom.CustomMethodParams.
        /// </summary>
        public const string MethodParams = "MethodParams";
        public const string CustomMethod_Params = "CustomMethod_Params";
        /// <summary>
        /// Not the same as Globals.Standard, which is "STANDARD" in capitals.
        /// </summary>
        public const string Standard = "Standard";
        #endregion
    }
}
