namespace Pegasus.Client.Core.Resources.Localization
{
    /// <summary>
    /// The display texts of the client, in English.
    /// </summary>
    public static class Strings
    {
        public static string A205Method31 => "Scopes 3:1";
        public static string A205MethodOther => "Other";
        public static string A205MethodScopes => "Scopes";
        public static string A260 => "A260";
        public static string A260A230 => "260/230";
        public static string A260A280 => "260/280";
        public static string A280 => "A280";
        public static string AppChemometricMethod => "Chemometric Method";
        public static string AppCustomDNA => "Custom Nucleic Acid";
        public static string AppCustomKinetics => "Kinetics";
        public static string AppDiagnostics => "Diagnostics";
        public static string AppdsDNA => "dsDNA";
        public static string AppIntensityCheck => "Intensity Check";
        public static string AppMicroArray => "MicroArray";
        public static string AppOD600 => "OD600";
        public static string AppOligoDNA => "Oligo DNA";
        public static string AppOligoRNA => "Oligo RNA";
        public static string AppPedestalImageChek => "Pedestal Image Check";
        public static string AppPerformanceVerification => "Performance Verification";
        public static string AppProteinA205 => "Protein A205";
        public static string AppProteinA280 => "Protein A280";
        public static string AppProteinBCA => "Protein BCA";
        public static string AppProteinBradford => "Protein Bradford";
        public static string AppProteinLowry => "Protein Lowry";
        public static string AppProteinPierce660 => "Protein Pierce 660";
        public static string AppProteinsLabels => "Proteins & Labels";
        public static string AppRNA => "RNA";
        public static string AppssDNA => "ssDNA";
        public static string AppUVVis => "UV-Vis";
        public static string BaselineCorrection => "Baseline Correction";
        public static string Contaminant => "Contaminant";
        public static string Corrected => "Corrected";
        public static string CustomMethod => "Custom Method";
        public static string ExtCoeff => "Ext. Coeff.";
        public static string ExtinctionCoefficient => "Extinction Coefficient";
        public static string Location => "Location";
        public static string MonitorWavelength => "Monitor Wavelength";
        public static string NucleicAcidFactor => "Nucleic Acid Factor";
        public static string OligoSequence => "Oligo Sequence";
        public static string ProteinA205Method => "A205 Method";
        public static string ProteinType => "Protein Type";
        public static string ProteinType1Abs => "1 Abs = 1 mg/mL";
        public static string ProteinTypeBSA => "BSA";
        public static string ProteinTypeE => "Other Protein (E1%)";
        public static string ProteinTypeEMW => "Other Protein (E + MW)";
        public static string ProteinTypeIgG => "IgG";
        public static string ProteinTypeLysozyme => "Lysozyme";
        public static string SelectMethod => "Select Method";
        public static string SelectType => "Select Type";
        public static string Species => "Species";
        public static string strA205 => "A205";
        public static string strA562 => "A562";
        public static string strA595 => "A595";
        public static string strA650 => "A650";
        public static string strA660 => "A660";
        public static string strAnalysisCorrection => "Analysis Correction";
        public static string strBlank => "Blank";
        public static string strDate => "Date";
        public static string strDescriptionAbs => "Protein of unknown extinction coefficient, 1 Abs = 1 mg/mL";
        public static string strDescriptionBSA => "Bovine serum albumin";
        public static string strDescriptionE => "Protein with a known mass extinction coefficient (E1%)";
        public static string strDescriptionIgG => "Immunoglobulin G";
        public static string strDescriptionLysozyme => "Lysozyme";
        public static string strDescriptionMW => "Protein with a known molar extinction coefficient and molecular weight";
        public static string strDye1Abs => "Dye 1 Abs.";
        public static string strDye1Conc => "Dye 1 Conc.";
        public static string strDye2Abs => "Dye 2 Abs.";
        public static string strDye2Conc => "Dye 2 Conc.";
        public static string strE1000 => "E/1000";
        public static string strEquation => "Equation";
        public static string strInterpolation => "Interpolation";
        public static string strLinear => "Linear";
        public static string strMicroDye1 => "Dye 1";
        public static string strMicroDye2 => "Dye 2";
        public static string strMW => "MW";
        public static string strSecondOrderPoly => "2nd Order Polynomial";
        public static string strSlopingDyeCorrection => "Sloping Dye Correction";
        public static string strThirdOrderPoly => "3rd Order Polynomial";
        public static string UvVisMeasureView_PathlengthUsed => "Pathlength Used";
    }
}
