namespace Pegasus.Common.Contracts.AnalysisEngine
{
    /// <summary>
    /// The kind of an analysis alert's metadata.
    /// </summary>
    public enum AnalysisMetaDataType
    {
        MeasurementAlert,
        MeasurementDeconvolutionResults,
        XmlData,
        DeconvolutionData,
        SpectraData,
        WibTypes,
        WorkflowTypes,
        Alert,
        SpectralOverride
    }
}
