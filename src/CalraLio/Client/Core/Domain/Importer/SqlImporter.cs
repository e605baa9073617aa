/*
 * Keeps the data engine client given to its constructor and sets the imported-user label to
 * "Instrument" by default.
 */
using Pegasus.Client.Core.Messaging;

namespace CalraLio.Client.Core.Domain.Importer
{
    public partial class SqlImporter : IImporter
    {
        private string _importedUser = "Instrument";
        public SqlImporter(IDataEngineClient dataEngineClient)
        {
            _dataEngineClient = dataEngineClient;
        }
    }
}
