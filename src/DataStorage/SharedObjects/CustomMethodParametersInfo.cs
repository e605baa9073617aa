using System.Collections.Generic;

namespace DataStorage.SharedObjects
{
    /// <summary>
    /// The parameters of a custom method, stored as JSV under "CustomMethod_Params".
    /// </summary>
    public class CustomMethodParametersInfo
    {
        public bool AutoPathlength { get; set; }

        /// <summary>
        /// The names of the results the method reports, in display order.
        /// </summary>
        public List<string> ResultNames { get; set; }
    }
}
