/*
 * Adds one integer, TaskSchedulerID, to the base entity's fields.
 */
namespace DordaTec.Common.Tasks
{
    public class TasksJobEntity : BaseEntity
    {
        public int TaskSchedulerID { get; set; }
    }
}
