/*
 * Scheduler contract that reads and saves TaskSchedulerLog records by scheduler ID and processes
 * queued string data.
 */
using System.Net.Http;

namespace DordaTec.Common.Tasks
{
    public interface ITasksScheduler
    {
        TaskSchedulerLog GetTaskSchedulerLogBySchedulerID(int schedulerID);

        void SaveTaskSchedulerLog(TaskSchedulerLog log);

        void ProceedQueueData(string data);
    }
}
