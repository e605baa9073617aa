/*
 * Identifiers, categories and the severity level of the audit events that callers pass to
 * ISecurityService.AddAuditEvent.
 */
namespace SecurityInterfaces
{
    public enum AuditEventId
    {
        ExperimentImportAudited,
        DataAdded,
        ExpSaved
    }

    public enum AuditEventCategory
    {
        Experiment,
        Data,
        Application
    }

    public enum AuditEventSeverity
    {
        Info
    }
}
