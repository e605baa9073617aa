// Stand-in for the data engine (a server of this product that holds the experiments, reached through
// IDataEngineClient): it keeps what it is sent, so that a caller can read back what was imported.
using System;
using Pegasus.Client.Core.Messaging;
using Pegasus.Common.Contracts.DataEngine;

namespace DataEngine
{
    public class DataEngineClient : IDataEngineClient
    {
        /// <summary>
        /// Not served yet: the export issue (issue 10) fills it.
        /// </summary>
        public void Export(ExportDataParameter parameter)
        {
            throw new NotImplementedException();
        }
    }
}
