/*
 * Names a resource and a task type, with an enum for the kind of data a signal concerns.
 */
namespace DordaTec.Common.Tasks
{
    public class TaskSignalData
    {
        public int ResourceID { get; set; }
        public ATask.TaskTypeID TaskType { get; set; }

        public enum EnmDataType
        {
            Undefined,
            Data,
            Settings
        }

        public TaskSignalData()
        {

        }
    }
}
