using DataEngine;
using Pegasus.Client.Core.Infrastructure;
using SecurityService;

namespace Pegasus.Client.Core.Domain.Tests
{
    /// <summary>
    /// The data-engine and audit stand-ins an importer test imports into, fresh for every test.
    /// </summary>
    public abstract class ImporterTests
    {
        protected readonly DataEngineClient _engine = new DataEngineClient();
        protected readonly AuditTrailSecurityService _audit = new AuditTrailSecurityService();

        protected ImporterTests()
        {
            GlobalSettings.SecurityService = _audit;
        }
    }
}
