/*
 * A result-tree node that only carries a title and children and reports no parameters of its own.
 */
using System;
using System.Collections.Generic;
using ParamProperties;

namespace ParamObj
{
    /// <summary>
    /// A titled group of quant results; it has no parameters of its own.
    /// </summary>
    public class QuantResultGroup : IReportable
    {
        public string Title { get; set; }

        public List<IReportable> SubComponents { get; } = new List<IReportable>();

        /// <summary>
        /// The same list instance as SubComponents, so adding through either one shows in both.
        /// </summary>
        public List<IReportable> QuantElements
        {
            get { return SubComponents; }
        }

        public int GetReportParamCount()
        {
            return 0;
        }

        /// <summary>
        /// The count is 0, so every index is out of range and throws.
        /// </summary>
        public Type GetReportParamType(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public string GetReportParamName(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public object GetReportParamValue(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }
    }
}
