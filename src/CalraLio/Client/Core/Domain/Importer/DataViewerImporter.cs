/*
 * Holds the data engine client that Import uses to save methods and dyes, and the fallback user
 * name "Instrument".
 */
using Pegasus.Client.Core.Messaging;

namespace CalraLio.Client.Core.Domain.Importer
{
    public partial class DataViewerImporter : IImporter
    {
        IDataEngineClient _dataEngineClient;
        private string _importedUser = "Instrument";
        public DataViewerImporter(IDataEngineClient dataEngineClient)
        {
            _dataEngineClient = dataEngineClient;
        }
    }
}
