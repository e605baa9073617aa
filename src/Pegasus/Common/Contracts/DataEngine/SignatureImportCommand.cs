using System;

namespace Pegasus.Common.Contracts.DataEngine
{
    /// <summary>
    /// Asks the data engine to import one signature of an experiment.
    /// </summary>
    public class SignatureImportCommand
    {
        public Guid CorrelationId { get; set; }
        public Guid SignatureId { get; set; }

        /// <summary>
        /// The experiment the signature belongs to.
        /// </summary>
        public Guid ParentId { get; set; }

        public SignatureType Type { get; set; }
        public string Signer { get; set; }
        public string Reason { get; set; }
        public DateTime SignedTime { get; set; }
        public string Signature { get; set; }
        public bool RemoveOldSignaturesRequired { get; set; }
        public int SignatureCount { get; set; }
    }
}
