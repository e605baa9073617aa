/*
 * Groups the string keys for measurement blob entries, workflow arguments, quant result types,
 * method parameters and application type codes into nested static classes. Some values repeat
 * across classes: "A280" is named four times and "Nucleic Acid" twice. A lookup by value therefore
 * cannot tell those names apart.
 */
namespace Pegasus.Client.Core.Domain
{
    public static partial class DomainHelper
    {
        /// <summary>
        /// Keys of a measurement blob and of its workflow arguments.
        /// </summary>
        public static class Key
        {
            public const string WorkflowArgsKey = "WorkflowArgs";
            public const string QuanParamResult = "quant";
            public const string AlertMetaDataList = "AlertMetaDataList";
            public const string MethodParamsKey = "MethodParams";
            public const string AnalysisResult = "AnalysisResult";
            /// <summary>
            /// Lowercase workflow-argument keys. They are not the same strings as
            /// NucleicAcidAnalysisItem.Dye1 and Dye2, which are result types.
            /// </summary>
            public const string Dye1 = "dye1";
            public const string Dye2 = "dye2";

            /// <summary>
            /// Workflow-argument keys of a colorimetric standard.
            /// </summary>
            public static class StandardsMetaData
            {
                /// <summary>
                /// All lowercase; a case-sensitive lookup needs these exact spellings.
                /// </summary>
                public const string NumReplicates = "numreplicates";
                public const string IsStandard = "isstandard";
                public const string CurrentLoadReplicateIndex = "currentloadreplicateindex";
            }
        }

        /// <summary>
        /// Result types of the quant results. A concentration is keyed by its application, its unit
        /// name by the same key with "Unit" appended; other keys are the result columns.
        /// </summary>
        public static class Analysis
        {
            public const string NucleicAcidConcContent = "Nucleic Acid";
            /// <summary>
            /// The concentration key with "Unit" appended and no space: "Nucleic Acid" + "Unit"
            /// gives "Nucleic AcidUnit".
            /// </summary>
            public const string NucleicAcidConcContentUnitName = "Nucleic AcidUnit";
            public const string NucleicAcidAvgA260280 = "260/280";
            public const string NucleicAcidAvgA260230 = "260/230";
            public const string NucleicAcidAvgA260Abs = "A260";
            public const string NucleicAcidAvgA280Abs = "A280";
            public const string ProteinA280ConcentrationContent = "ProteinA280";
            /// <summary>
            /// Same pattern as "ProteinA280" + "Unit". "ProteinsAndLabels" + "Unit" and
            /// "ProteinBCA" + "Unit" below follow it too.
            /// </summary>
            public const string ProteinA280ContentUnitName = "ProteinA280Unit";
            /// <summary>
            /// Same value as NucleicAcidAvgA280Abs and ProteinA205AvgA280Abs, so these three names
            /// give one key.
            /// </summary>
            public const string ProteinA280AvgA280Abs = "A280";
            public const string ProteinA205Concentration = "ProteinA205";
            public const string ProteinA205AvgA205Abs = "A205";
            public const string ProteinA205AvgA280Abs = "A280";
            public const string ProteinAndLabelName = "ProteinsAndLabels";
            public const string ProteinAndLabelUnitName = "ProteinsAndLabelsUnit";
            public const string ProteinBCAUnitName = "ProteinBCAUnit";
            public const string ProteinBCAA562 = "A562";
            public const string CorrectionPolynomialListKey = "CorrectionPolynomial";
        }

        /// <summary>
        /// Result types of the nucleic acid and microarray quant results.
        /// </summary>
        public static class NucleicAcidAnalysisItem
        {
            public const string NucleicAcidConcContent = "Nucleic Acid";
            public const string NucleicAcidUnit = "Nucleic AcidUnit";
            /// <summary>
            /// Follows the appended-suffix pattern: "Nucleic Acid" + "Factor".
            /// </summary>
            public const string NucleicAcidFactor = "Nucleic AcidFactor";
            public const string Microarray = "Microarray";
            public const string A260 = "A260";
            public const string A280 = "A280";
            /// <summary>
            /// Each dye's concentration and absorbance are separate result types.
            /// </summary>
            public const string Dye1 = "Dye1Concentration";
            public const string Dye2 = "Dye2Concentration";
            public const string Dye1A = "Dye1Absorbance";
            public const string Dye2A = "Dye2Absorbance";
            public const string AnalysisWL = "AnalysisWL";
        }

        public static class Chemometric
        {
            public const string ChemometricMethodParams = "ChemometricMethod_Params";
        }

        public static class Custom
        {
            /// <summary>
            /// The same string as GlobalSettings.CustomMethod_Params.
            /// </summary>
            public const string CustomMethodParams = "CustomMethod_Params";
        }

        public static class ApplicationTypeCode
        {
            /// <summary>
            /// Prefix of Analysis.ProteinBCAUnitName, which appends "Unit" to it.
            /// </summary>
            public const string ProteinBCA = "ProteinBCA";
            public const string ProteinBradford = "ProteinBradford";
            public const string ProteinLowry = "ProteinLowry";
            public const string ProteinPierce660nm = "ProteinPierce660nm";
        }
    }
}
