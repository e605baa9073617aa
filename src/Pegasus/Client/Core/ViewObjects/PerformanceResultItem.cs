using System.Collections.Generic;

namespace Pegasus.Client.Core.ViewObjects
{
    /// <summary>
    /// One row of the performance verification table.
    /// </summary>
    public class PerformanceResultItem
    {
        public string ResultName { get; set; }

        /// <summary>
        /// The row's values for the standards 1000, 200, 100, 50 and 30, in that order.
        /// </summary>
        public List<string> Values { get; set; }
    }
}
