using System;
using System.Collections.Generic;

namespace SecurityInterfaces
{
    /// <summary>
    /// The sign-in and audit service of the client. The domain layer only records audit events through it.
    /// </summary>
    public interface ISecurityService
    {
        void AddAuditEvent(AuditEventId id, AuditEventCategory category, AuditEventSeverity severity, List<string> tags, string newValue, Guid guid, string objectName);
    }
}
