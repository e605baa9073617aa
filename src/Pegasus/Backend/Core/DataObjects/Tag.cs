using System;
using System.Collections.Generic;

namespace Pegasus.Backend.Core.DataObjects
{
    /// <summary>
    /// A tag given to experiments.
    /// </summary>
    public class Tag
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<Experiment> Experiments { get; set; }
    }
}
