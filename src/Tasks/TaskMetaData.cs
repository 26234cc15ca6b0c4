/*
 * Cached configuration row for one task, found by matching ID to its TaskTypeID; Enabled gates
 * runs and SchedulerID picks the scheduler log.
 */
using System;

namespace DordaTec.Common.Tasks
{
    public class TaskMetaData : BaseEntity
    {
        public string Type { get; set; }
        public bool Enabled { get; set; }
        public int Interval { get; set; }
        public string QueueName { get; set; }
        public int SchedulerLogID { get; set; }
        public int SchedulerID { get; set; }
        public TimeSpan? StartTime { get; set;  }

        public TaskMetaData()
        {
        }
    }
}
