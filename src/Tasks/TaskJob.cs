/*
 * Task job entity with constructors for an empty job, a reflection copy of another
 * TasksJobEntity's properties, or a job bound to a scheduler ID.
 */
using System.Reflection;

namespace DordaTec.Common.Tasks
{
    public class TaskJob : TasksJobEntity
    {
        public TaskJob()
        {

        }

        public TaskJob(TasksJobEntity entity)
        {
            foreach (var prop in entity.GetType().GetProperties())
            {
                prop.SetValue(this, prop.GetValue(entity, null), null);
            }
        }
        public TaskJob(int taskSchedulerID)
        {
            this.TaskSchedulerID = taskSchedulerID;
        }
    }
}
