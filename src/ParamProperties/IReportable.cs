using System;
using System.Collections.Generic;

namespace ParamProperties
{
    /// <summary>
    /// A node of an analysis result tree: its own named parameters and its sub-components.
    /// </summary>
    public interface IReportable
    {
        List<IReportable> SubComponents { get; }

        int GetReportParamCount();

        Type GetReportParamType(int index);

        string GetReportParamName(int index);

        object GetReportParamValue(int index);
    }
}
