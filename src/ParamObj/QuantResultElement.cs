using System;
using System.Collections.Generic;
using ParamProperties;

namespace ParamObj
{
    /// <summary>
    /// One quant result: its display title, the result type it is keyed by, and its value (a double
    /// when the stored text is a number). Its single parameter is the value, named by the title.
    /// </summary>
    public class QuantResultElement : IReportable
    {
        public string Title { get; set; }

        public string ResultType { get; set; }

        public object Value { get; set; }

        public List<IReportable> SubComponents { get; } = new List<IReportable>();

        public int GetReportParamCount()
        {
            return 1;
        }

        public Type GetReportParamType(int index)
        {
            return Value?.GetType();
        }

        public string GetReportParamName(int index)
        {
            return Title;
        }

        public object GetReportParamValue(int index)
        {
            return Value;
        }
    }
}
