/*
 * Base for scheduled background jobs. Each subclass gives its TaskTypeID, whether it runs per
 * client resource, how to compute its next run time and the job itself. The constructor registers
 * the task with the shared timer service and loads or creates its scheduler log. On each timer
 * callback, Execute walks the cached resources and keeps one TaskRunInfo per top-level resource in
 * _taskRunInfo. Due entries are marked InProcess under _locker, run in parallel, and a Started and
 * then a Finished or Failed log is saved through the parent scheduler. Signal_DataIsChanged flags
 * a resource so its next time is recomputed on the following pass.
 */
using DordaTec.Common.Entities;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace DordaTec.Common.Tasks
{
    public abstract class ATask : IDRTimerRequireService
    {
        #region Enums

        /// <summary>
        /// The numbers are matched against TaskMetaData.ID to find a task's metadata, and TaskID +
        /// 1 is the fallback scheduler ID, so changing a number changes which rows a task uses.
        /// </summary>
        public enum TaskTypeID
        {
            Undefined = 0,
            Test = 1,
            QueueReader = 2,
            Audit = 3,
            ImportFromFile = 4,
            Eventremindertask = 5,
            WaitingListUpdaterTask = 6,
            ExportDataToEmail = 7,
            SendNotifications = 8,
            RefreshSOPortalCache = 9,
            UpdateCustomersPricelist = 10,
            BOManagerDataTask = 11,
            GoogleCalendarSyncTask = 12,
            UpdateCurrencyRates = 13,
            ExamClientExpirationTask = 14, 
            InvoicingTask = 15,
            UpdateDOPData = 16,
            SendScheduledNotificationsTask = 17,
            RefreshBundles = 18,
            UpdateBitPaymentsStatus = 19,
            InsertPrescriptionsToSuperPharm = 20,
            DailyMaintenanceActionsTask = 21,

            /// <summary>
            /// Takes the next value, 22, one past the last task ID.
            /// </summary>
            MaxTaskID
        }

        #endregion Enums

        #region Constants

        private const string RESOURCES_KEY = "Resources";
        private const string TASKS_META_DATA_KEY = "TaskMetaData";

        #endregion Constants

        #region Members

        private TaskSchedulerLog _taskSchedulerLog;
        private ITasksScheduler _parent;
        /// <summary>
        /// True until a pass gets through the whole resource loop; while true, every ready resource
        /// has its next time recomputed.
        /// </summary>
        private bool _executeFirstTime;

        #endregion Members

        #region Ctor

        public ATask(ITasksScheduler parent, int timerIntervalInseconds)
        {
            _executeFirstTime = true;
            _parent = parent;
            _taskRunInfo = new ConcurrentDictionary<int, TaskRunInfo>();
            // A zero or negative interval skips the periodic registration, leaving only the
            // one-shot registration below.
            if (timerIntervalInseconds > 0)
            {
                DRTimerService.Default.Register(this, timerIntervalInseconds);
            }
            var taskMetaData = GetTaskMetadata();
            // A stored log for the metadata's SchedulerID is reused, so Crashes continues from it.
            // Without metadata or a parent, a new log is built.
            _taskSchedulerLog = taskMetaData != null ? _parent?.GetTaskSchedulerLogBySchedulerID(taskMetaData.SchedulerID) : null;
            if (_taskSchedulerLog == null)
            {
                // Without metadata the scheduler ID falls back to TaskID + 1; for example, Audit
                // (3) gets 4.
                _taskSchedulerLog = new TaskSchedulerLog
                {
                    Active = true,
                    CreatedOn = DateTime.UtcNow,
                    CreatedBy = 0,
                    ModifiedBy = 0,
                    ModifiedOn = DateTime.UtcNow,
                    SchedulerID = taskMetaData?.SchedulerID ?? (int)TaskID + 1
                };
            }
            // A one-shot registration with a 1-second delay gives a first pass soon after
            // construction instead of after a full interval.
            DRTimerService.Default.Register(this, 1, true);
        }

        #endregion Ctor

        #region PublicProperties

        public string TaskName
        {
            get
            {
                // Runtime class name of the concrete subclass.
                return GetType().GetTypeInfo().Name;
            }
        }

        public abstract TaskClientDependency ClientDependency { get; }

        public abstract TaskTypeID TaskID { get; }

        #endregion PublicProperties

        #region PublicFunctions

        /// <summary>
        /// Returns the lock shared with every TaskRunInfo of this task; their property accessors
        /// all lock on it.
        /// </summary>
        public object GetLocker()
        {
            return _locker;
        }

        #endregion PublicFunctions

        #region protectedFunctions

        protected Resource GetResourceByID(int resourceID)
        {
            // Null when the cache holds no List<Resource> under the Resources key.
            var resources = DrMemoryCache.Default.GetCachedData(new Resource(), RESOURCES_KEY) as List<Resource>;
            return resources?.FirstOrDefault(r => r.ID == resourceID);
        }

        protected List<Resource> GetResources()
        {
            return DrMemoryCache.Default.GetCachedData(new Resource(), RESOURCES_KEY) as List<Resource>;
        }

        protected abstract void ExecuteJob(TaskRunInfo taskRunInfo);

        #endregion protectedFunctions

        #region PrivateMembers

        /// <summary>
        /// Guards TaskRunInfo state and _taskSchedulerLog. Monitor locks are reentrant, so
        /// TaskRunInfo accessors can lock it again inside Execute's locked section.
        /// </summary>
        protected object _locker = new object();
        /// <summary>
        /// One entry per top-level resource ID. For tasks that don't depend on clients, the only
        /// key is the ID of a new Resource().
        /// </summary>
        protected ConcurrentDictionary<int, TaskRunInfo> _taskRunInfo;

        #endregion PrivateMembers

        #region publicFunctions IDRTimerRequireService

        /// <summary>
        /// A null result means no run is due: IsTimeToExecute stays false until a later call
        /// returns a time.
        /// </summary>
        protected abstract DateTime? GetNextExecuteTime(TaskRunInfo taskRunInfo);

        /// <summary>
        /// Execute clears the first-run flag once a pass has gone through the resources, so a pass
        /// that fails or returns early before that leaves the next call treated as first again.
        /// </summary>
        public void CallBack()
        {
            try
            {
                Execute(_executeFirstTime);
            }
            catch (Exception ex)
            {
                Logger.ExceptionLog(ex);
                throw;
            }
        }

        /// <summary>
        /// A child resource's signal is moved to its parent, because Execute only runs top-level
        /// resources. For example, resource 12 with parent 5 marks 5's run info. Only the first
        /// signal time is kept, and Execute clears it once it has recomputed the next time.
        /// </summary>
        public void Signal_DataIsChanged(int resourceID)
        {
            var resources = GetResources();
            var actual = resources?.FirstOrDefault(x => x.ID == resourceID)?.ParentResourceID;
            if (actual.GetValueOrDefault() > 0)
            {
                resourceID = actual.Value;
            }
            var taskRunInfo = GetRunInfo(resourceID);
            if(taskRunInfo == null)
            {
                return;
            }
            lock (_locker)
            {
                if (!taskRunInfo.FirstSignalDateTime.HasValue)
                {
                    taskRunInfo.FirstSignalDateTime = DateTime.UtcNow;
                }
            }
        }

        private bool IsTimeToExecute(TaskRunInfo taskRunInfo)
        {
            if (taskRunInfo.NextExecuteDateTime.HasValue)
            {
                // Due only when strictly earlier than now.
                return taskRunInfo.NextExecuteDateTime.Value < DateTime.UtcNow;
            }
            return false;
        }

        private void Execute(bool firstTime)
        {
            var started = DateTime.UtcNow;
            try
            {
                var taskMetaData = GetTaskMetadata();
                // Missing metadata throws into the outer catch, which logs it and saves a Failed
                // status. A disabled task returns without touching the log.
                if (taskMetaData == null)
                {
                    throw new Exception("Can't find task meta data. Task: " + GetType().ToString());
                }
                if (!taskMetaData.Enabled)
                {
                    return;
                }
                
                var resources = GetResources();
                // Tasks that don't depend on clients run once per pass against a single blank
                // Resource.
                if (ClientDependency != TaskClientDependency.Depended)
                {
                    resources = new List<Resource>() { new Resource() };
                }

                var tasksToRun = new List<TaskRunInfo>();

                foreach (var resource in resources)
                {
                    // Only top-level resources get a run of their own.
                    if (resource.ParentResourceID.GetValueOrDefault() > 0)
                    {
                        continue;
                    }
                    TaskRunInfo taskToRun = null;
                    try
                    {
                        taskToRun = GetRunInfo(resource.ID);
                        lock (_locker)
                        {
                            // A resource still InProcess from an earlier pass is not started
                            // again.
                            if (taskToRun.Status != TaskRunInfo.EnmStatus.Ready)
                            {
                                continue;
                            }

                            // On a first pass FirstSignalDateTime gets a non-null marker, so every
                            // ready resource has its next time computed. Later passes recompute
                            // only resources signalled since the last pass, because ExecuteTask
                            // already recomputes after each run.
                            if (firstTime)
                            {
                                taskToRun.FirstSignalDateTime = DateTime.MinValue;
                            }
                            if (firstTime || taskToRun.FirstSignalDateTime != null)
                            {
                                taskToRun.NextExecuteDateTime = GetNextExecuteTime(taskToRun);
                            }

                            // The signal is consumed here whether or not the task then runs.
                            taskToRun.FirstSignalDateTime = null;

                            if (!IsTimeToExecute(taskToRun))
                            {
                                continue;
                            }
                            // Status and the cleared next time are set inside the lock, so another
                            // pass skips this entry and it stays not due until ExecuteTask sets a
                            // new time.
                            taskToRun.Status = TaskRunInfo.EnmStatus.InProcess;
                            taskToRun.LastExecuteDateTime = DateTime.UtcNow;
                            taskToRun.NextExecuteDateTime = null;
                        }
                        tasksToRun.Add(taskToRun);                        
                    }
                    catch (Exception ex)
                    {
                        Logger.ExceptionLog(ex);
                        taskToRun.Status = TaskRunInfo.EnmStatus.Ready;
                    }
                }
                _executeFirstTime = false;
                // The configured parallelism; null, 0 or less leaves Parallel.ForEach at its
                // default degree.
                var maxCon = DordaTecConfigService.GetConfig().MaxDegreeOfParallelism ?? 0;
                started = DateTime.UtcNow;
                // Started is saved even when no resource is due this pass.
                UpdateTaskScheduledStatus(started, null, EnmTaskSchedulerStatus.Started, null);

                if (maxCon > 0)
                {
                    Parallel.ForEach(tasksToRun, new ParallelOptions { MaxDegreeOfParallelism = maxCon }, (taskToRun) =>
                    {
                        try
                        {
                            ExecuteTask(taskToRun);
                        }
                        catch (Exception ex)
                        {
                            taskToRun.LastException = ex;
                        }
                    }
                    );
                }
                else
                {
                    Parallel.ForEach(tasksToRun, taskToRun =>
                    {
                        try
                        {
                            ExecuteTask(taskToRun);
                        }
                        catch (Exception ex)
                        {
                            taskToRun.LastException = ex;
                        }
                    }
                    );
                }
                // Runs still in tasksToRun whose LastException is set turn the pass into Failed.
                var error = ValidateErrors(tasksToRun);
                if (!string.IsNullOrEmpty(error))
                {
                    UpdateTaskScheduledStatus(started, DateTime.UtcNow, EnmTaskSchedulerStatus.Failed, error);
                }
                else
                    UpdateTaskScheduledStatus(started, DateTime.UtcNow, EnmTaskSchedulerStatus.Finished, null);
            }
            catch (Exception ex)
            {
                Logger.ExceptionLog(ex);
                UpdateTaskScheduledStatus(started, DateTime.UtcNow, EnmTaskSchedulerStatus.Failed, ex.Message);
            }

        }

        /// <summary>
        /// Returns null when no run has LastException. Otherwise it gives a count, for example
        /// "(2/5)" for 2 failures in 5 runs, or the singular text when exactly one run took part.
        /// </summary>
        private string ValidateErrors(List<TaskRunInfo> tasksToRun)
        {
            var withErrors = tasksToRun.Where(x => x.LastException != null);
            if (withErrors.Count() < 1)
            {
                return null;
            }
            if (tasksToRun.Count != 1)
            {
                return $"Detected error on running tasks, ({withErrors.Count()}/{tasksToRun.Count}). See logs";                
            }
            else
            {
                return "Detected error on running task. See logs";
            }
        }

        /// <summary>
        /// ExecuteTask catches and logs exceptions from ExecuteJob and keeps the last one of this
        /// run in LastException. The resource is always returned to Ready, even if computing the
        /// next time fails.
        /// </summary>
        private void ExecuteTask(TaskRunInfo taskRunInfo)
        {
            try
            {                
                taskRunInfo.LastException = null;
                ExecuteJob(taskRunInfo);
            }
            catch (Exception ex)
            {
                Logger.ExceptionLog(ex);
                taskRunInfo.LastException = ex;
            }
            finally
            {
                try
                {
                    taskRunInfo.NextExecuteDateTime = GetNextExecuteTime(taskRunInfo);
                }
                catch (Exception ex)
                {
                    Logger.ExceptionLog(ex);
                }
                taskRunInfo.Status = TaskRunInfo.EnmStatus.Ready;
            }
        }

        /// <summary>
        /// When two threads race to add the same resource, both get the instance that was stored.
        /// </summary>
        private TaskRunInfo GetRunInfo(int resourceID)
        {
            _taskRunInfo.TryGetValue(resourceID, out TaskRunInfo taskRunInfo);
            if (taskRunInfo == null)
            {
                taskRunInfo = new TaskRunInfo(this, resourceID);
                taskRunInfo = _taskRunInfo.GetOrAdd(resourceID, taskRunInfo);
            }

            return taskRunInfo;
        }

        #endregion publicFunctions IDRTimerRequireService

        #region PrivateFunctions

        /// <summary>
        /// Finds this task's row by ID == (int)TaskID in the cached TaskMetaData list. Returns null
        /// when the list is not cached.
        /// </summary>
        protected TaskMetaData GetTaskMetadata()
        {
            var taskMetaDataList = DrMemoryCache.Default.GetCachedData(new Resource(), TASKS_META_DATA_KEY) as List<TaskMetaData>;

            if (taskMetaDataList == null)
            {
                return null;
            }

            return taskMetaDataList.FirstOrDefault(x => x.ID == (int)TaskID);
        }

        /// <summary>
        /// Returns a deep copy made by a JSON round trip under the lock, so callers can change it
        /// without altering the shared log.
        /// </summary>
        protected TaskSchedulerLog GetTaskLog()
        {
            lock (_locker)
            {
                return JsonConvert.DeserializeObject<TaskSchedulerLog>(JsonConvert.SerializeObject(_taskSchedulerLog));
            }
            
        }

        /// <summary>
        /// Does nothing without a parent scheduler. The shared log is updated under the lock and
        /// saved after it is released. Started records the start time. Finished resets Crashes to 0
        /// and clears ErrorMessage. Failed adds one to Crashes (null becomes 1, 1 becomes 2) and
        /// leaves Finished as it was.
        /// </summary>
        private void UpdateTaskScheduledStatus(DateTime? startedTime, DateTime? finishedTime, EnmTaskSchedulerStatus status, string errorMessage)
        {
            if (_parent == null)
            {
                return;
            }
            var taskMetaData = GetTaskMetadata();
            TaskSchedulerLog taskLog = null;
            lock (_locker)
            {
                taskLog = _taskSchedulerLog;
                if (taskLog == null)
                {
                    taskLog = new TaskSchedulerLog
                    {
                        Active = true,
                        CreatedBy = 0,
                        CreatedOn = DateTime.UtcNow,
                        ModifiedBy = 0,
                        ModifiedOn = DateTime.UtcNow,
                        SchedulerID = taskMetaData.SchedulerID

                    };
                }
                taskLog.ModifiedOn = DateTime.UtcNow;
                taskLog.Status = status;
                switch (status)
                {
                    case EnmTaskSchedulerStatus.Started:
                        taskLog.Started = startedTime ?? DateTime.UtcNow;
                        break;
                    case EnmTaskSchedulerStatus.Finished:
                        taskLog.Crashes = 0;
                        taskLog.ErrorMessage = "";
                        taskLog.Finished = finishedTime;
                        break;
                    case EnmTaskSchedulerStatus.Failed:
                        taskLog.Crashes = (taskLog.Crashes ?? 0) + 1;
                        taskLog.ErrorMessage = errorMessage;
                        break;
                }
                _taskSchedulerLog = taskLog;
            }
            _parent.SaveTaskSchedulerLog(taskLog);

        }

        #endregion PrivateFunctions
    }
}
