/*
 * Plain data holder that pairs an experiment id with its application types and a file name without
 * extension. It has no logic of its own.
 */
using System;
using Pegasus.Common.Constants;

namespace Pegasus.Client.Core.Domain.Exporter
{
    public class MultiExperimentInfo
    {
        public Guid ExperimentId { get; set; }
        public String ApplicationType { get; set; }
        public String ApplicationMajorType { get; set; }
        public String FilenameWithoutExtension { get; set; }
    }
}
