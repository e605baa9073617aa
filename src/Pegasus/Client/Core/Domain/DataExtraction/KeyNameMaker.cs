/*
 * Joins workflow, group and item names with dots into result keys, so "A", "B" and "C" give
 * "A.B.C". GroupName stays settable, letting one maker serve several groups.
 */
namespace Pegasus.Client.Core.Domain.DataExtraction
{
    public class KeyNameMaker
    {
        public KeyNameMaker(string workflowName, string groupName)
        {
            WorkflowName = workflowName;
            GroupName = groupName;
        }

        public string WorkflowName { get; set; }
        public string GroupName { get; set; }

        public string KeyName(string name)
        {
            return $"{WorkflowName}.{GroupName}.{name}";
        }
    }
}
