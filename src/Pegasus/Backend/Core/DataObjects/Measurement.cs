using System.Collections.Generic;

namespace Pegasus.Backend.Core.DataObjects
{
    /// <summary>
    /// A stored measurement of an experiment with its decoded blob.
    /// </summary>
    public class Measurement
    {
        public Dictionary<string, object> BlobDictionary { get; set; }
    }
}
