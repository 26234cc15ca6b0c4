/*
 * Persisted status row per scheduler: start and finish times, last status, error text, and
 * Crashes, counting failures since the last Finished run.
 */
using DordaTec.Dapper.Contrib.Extensions;
using System;

namespace DordaTec.Common.Tasks
{
    [Table("TaskSchedulerLog")]
    public class TaskSchedulerLog : BaseEntity
    {
        public int? SchedulerID { get; set;  }
        public DateTime Started { get; set;  }
        public DateTime? Finished { get; set; }
        public EnmTaskSchedulerStatus Status { get; set; }
        public string ErrorMessage { get; set; }
        public int? Crashes { get; set; }

        public TaskSchedulerLog()
        {

        }
    }
}
