// Stand-in for the client's security service (sign-in and audit trail, a service of this product that is not rebuilt here):
// it records the id, tags and object name of each audit event it is given, so that a caller can read them back.
using System;
using System.Collections.Generic;
using SecurityInterfaces;

namespace SecurityService
{
    public class AuditTrailSecurityService : ISecurityService
    {
        public class AuditEvent
        {
            public AuditEventId Id { get; set; }
            public List<string> Tags { get; set; }
            public string ObjectName { get; set; }
        }

        public List<AuditEvent> AuditEvents { get; } = new List<AuditEvent>();

        public void AddAuditEvent(AuditEventId id, AuditEventCategory category, AuditEventSeverity severity, List<string> tags, string newValue, Guid guid, string objectName)
        {
            lock (AuditEvents)
            {
                AuditEvents.Add(new AuditEvent { Id = id, Tags = tags, ObjectName = objectName });
            }
        }
    }
}
