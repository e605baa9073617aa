using System;

namespace Pegasus.Backend.Core.DataObjects
{
    /// <summary>
    /// A signature entry of an exported experiment.
    /// </summary>
    public class DigitalSignature
    {
        public Guid Id { get; set; }
        public string Signer { get; set; }
        public string Reason { get; set; }
        public DateTime SignedTime { get; set; }
        public string Signature { get; set; }
    }
}
