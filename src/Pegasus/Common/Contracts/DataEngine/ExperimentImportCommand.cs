using System;
using System.Collections.Generic;
using Pegasus.Common.Contracts.Instrument.TransferObjects;

namespace Pegasus.Common.Contracts.DataEngine
{
    /// <summary>
    /// Asks the data engine to import an experiment with its measurements, tags and signatures.
    /// </summary>
    public class ExperimentImportCommand
    {
        public Guid CorrelationId { get; set; }
        public ExperimentCreationCommand experiment { get; set; }
        public List<MeasurementTO> Measurements { get; set; }
        public ExperimentNameTagsUpdateCommand tagCmd { get; set; }
        public List<MeasurementImportCommand> MeasurementCmds { get; set; }
        public List<SignatureImportCommand> SignatureImportCmds { get; set; }
    }
}
