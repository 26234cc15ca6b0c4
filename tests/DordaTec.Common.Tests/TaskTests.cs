/*
 * Tests of ATask scheduling against a recording scheduler and resource and metadata lists served
 * from DrMemoryCache. Each RecordingTask records the resource ID of every job it runs and lets a
 * test swap its job and its next-time function. A test builds a task, waits with Wait.Until for a
 * saved log state, can drive more passes synchronously with CallBack, and then asserts on the
 * recorded runs and saved states. The static constructor registers the cache lists once for the
 * whole class, so a test that changes them must restore them.
 */
using DordaTec.Common.Entities;
using DordaTec.Common.Tasks;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace DordaTec.Common.Tests
{
    /// <summary>
    /// A host's scheduler: it hands out an existing log row and keeps every saved state.
    /// </summary>
    public class TestScheduler : ITasksScheduler
    {
        /// <summary>
        /// The log handed back on lookup, and only when its SchedulerID equals the requested one.
        /// With SchedulerID 100, a request for 200 gets null.
        /// </summary>
        public TaskSchedulerLog Existing;
        /// <summary>
        /// Each save is stored as a tuple of the log's fields at that moment, so later changes to
        /// the same log object don't alter earlier entries. The queue is concurrent because saves
        /// may arrive from worker threads.
        /// </summary>
        public readonly ConcurrentQueue<(int ID, EnmTaskSchedulerStatus Status, int? Crashes, string Error)> Saved = new ConcurrentQueue<(int, EnmTaskSchedulerStatus, int?, string)>();

        /// <summary>
        /// When Existing is null, the lifted comparison of null with an int is false, so the result
        /// is null as well.
        /// </summary>
        public TaskSchedulerLog GetTaskSchedulerLogBySchedulerID(int schedulerID) => Existing?.SchedulerID == schedulerID ? Existing : null;

        public void SaveTaskSchedulerLog(TaskSchedulerLog log) => Saved.Enqueue((log.ID, log.Status, log.Crashes, log.ErrorMessage));

        public void ProceedQueueData(string data) { }
    }

    public abstract class RecordingTask : ATask
    {
        public readonly ConcurrentQueue<int> Runs = new ConcurrentQueue<int>();
        /// <summary>
        /// The default returns a time one second in the past, which the tests treat as "due again
        /// on every pass".
        /// </summary>
        public Func<TaskRunInfo, DateTime?> Next = _ => DateTime.UtcNow.AddSeconds(-1);
        public Action<TaskRunInfo> Job = _ => { };

        protected RecordingTask(ITasksScheduler parent, int interval) : base(parent, interval) { }

        protected override void ExecuteJob(TaskRunInfo taskRunInfo)
        {
            // The ID is queued before Job runs, so a job that throws still shows up in Runs.
            Runs.Enqueue(taskRunInfo.ResourceID);
            Job(taskRunInfo);
        }

        protected override DateTime? GetNextExecuteTime(TaskRunInfo taskRunInfo) => Next(taskRunInfo);
    }

    public class ClientTask : RecordingTask
    {
        /// <summary>
        /// Resource-dependent: the tests expect one run per top-level resource.
        /// </summary>
        public ClientTask(ITasksScheduler parent, int interval = 0) : base(parent, interval) { }
        public override TaskClientDependency ClientDependency => TaskClientDependency.Depended;
        public override TaskTypeID TaskID => TaskTypeID.Test;
    }

    public class GlobalTask : RecordingTask
    {
        /// <summary>
        /// Resource-independent: the test expects exactly one run, recorded with ResourceID 0.
        /// </summary>
        public GlobalTask(ITasksScheduler parent) : base(parent, 0) { }
        public override TaskClientDependency ClientDependency => TaskClientDependency.Undepended;
        public override TaskTypeID TaskID => TaskTypeID.QueueReader;
    }

    public class UnknownTask : RecordingTask
    {
        /// <summary>
        /// The test expects its metadata lookup to fail, so no job runs and each pass saves a
        /// Failed log.
        /// </summary>
        public UnknownTask(ITasksScheduler parent) : base(parent, 1) { }
        public override TaskClientDependency ClientDependency => TaskClientDependency.Depended;
        public override TaskTypeID TaskID => TaskTypeID.Audit;
    }

    public class DisabledTask : RecordingTask
    {
        public DisabledTask(ITasksScheduler parent) : base(parent, 0) { }
        public override TaskClientDependency ClientDependency => TaskClientDependency.Depended;
        public override TaskTypeID TaskID => TaskTypeID.ImportFromFile;
    }

    public class TaskTests
    {
        /// <summary>
        /// LoadData ignores its arguments and returns the same object every time, and
        /// DisposeCachedData does nothing.
        /// </summary>
        class ListHolder : IDrMemoryCacheHolder
        {
            readonly object _data;
            public ListHolder(object data) { _data = data; }
            public object LoadData(Resource resource, string key, object prms, ref int? refTimeLifeinSeconds) => _data;
            public void DisposeCachedData(int resourceID, string key, object prms) { }
        }

        // The host's data: resources 1 and 2 with 3 a child of 1; tasks 1 and 2 enabled, 4 disabled, 3 unknown.
        static TaskTests()
        {
            // Resource 3 is not top-level: the runs the tests expect include only 1 and 2, and a
            // signal on 3 reaches 1.
            DrMemoryCache.Default.Register(new ListHolder(new List<Resource> { new Resource { ID = 1 }, new Resource { ID = 2 }, new Resource { ID = 3, ParentResourceID = 1 } }), "Resources");
            DrMemoryCache.Default.Register(new ListHolder(new List<TaskMetaData>
            {
                new TaskMetaData { ID = 1, Enabled = true, SchedulerID = 100 },
                new TaskMetaData { ID = 2, Enabled = true, SchedulerID = 200 },
                new TaskMetaData { ID = 4, Enabled = false, SchedulerID = 400 },
            }), "TaskMetaData");
        }


        [Fact]
        public void FirstPass_RunsEveryDueTopLevelResourceInParallel_OnBackgroundThreads_AndLogsStartedThenFinished()
        {
            var scheduler = new TestScheduler { Existing = new TaskSchedulerLog { ID = 55, SchedulerID = 100 } };
            // With two participants, SignalAndWait returns true only if both jobs are inside at
            // the same moment. If the resources ran one after the other, the first would time out
            // after 10 s and queue false.
            var bothInside = new Barrier(2);
            var parallel = new ConcurrentQueue<bool>();
            var background = new ConcurrentQueue<bool>();
            var task = new ClientTask(scheduler) { Job = _ => parallel.Enqueue(bothInside.SignalAndWait(TimeSpan.FromSeconds(10))) };
            // IsBackground is read inside Next, on whatever thread computes the next time.
            task.Next = _ => { background.Enqueue(Thread.CurrentThread.IsBackground); return DateTime.UtcNow.AddSeconds(-1); };

            Wait.Until(() => scheduler.Saved.Any(s => s.Status == EnmTaskSchedulerStatus.Finished), 15);

            Assert.Equal(new[] { 1, 2 }, task.Runs.OrderBy(r => r));
            Assert.Equal(new[] { true, true }, parallel);
            Assert.NotEmpty(background);
            Assert.All(background, Assert.True);
            // The first two saves reuse ID 55 from the existing log, which matches only when the
            // task looks up scheduler 100.
            Assert.Equal(new[] { (55, EnmTaskSchedulerStatus.Started), (55, EnmTaskSchedulerStatus.Finished) }, scheduler.Saved.Select(s => (s.ID, s.Status)).Take(2));
        }

        [Fact]
        public void FailingJob_LogsFailed_CountsConsecutiveFailingPasses_UntilACleanPassLogsFinished()
        {
            var scheduler = new TestScheduler();
            bool fail = true;
            // The job reads the captured local fail, so flipping it later changes the behaviour of
            // passes already set up. Only resource 2 throws.
            var task = new ClientTask(scheduler) { Job = info => { if (fail && info.ResourceID == 2) throw new InvalidOperationException("job failed"); } };
            Wait.Until(() => scheduler.Saved.Any(s => s.Status == EnmTaskSchedulerStatus.Failed), 15);

            // A second failing pass, run synchronously, raises Crashes from 1 to 2.
            task.CallBack();
            fail = false;
            // A clean pass is expected to reset Crashes to 0 and clear the error to "".
            task.CallBack();

            // The expected message reports 1/2, which matches one failing resource out of the two
            // that ran.
            const string error = "Detected error on running tasks, (1/2). See logs";
            Assert.Equal(new[] { (EnmTaskSchedulerStatus.Failed, (int?)1, error), (EnmTaskSchedulerStatus.Failed, 2, error), (EnmTaskSchedulerStatus.Finished, 0, "") },
                scheduler.Saved.Where(s => s.Status != EnmTaskSchedulerStatus.Started).Select(s => (s.Status, s.Crashes, s.Error)));
        }

        [Fact]
        public void ClientIndependentTask_RunsOnce_AndDisabledOrMissingMetadataRunsNothing_UntilAFirstPassGoesThrough()
        {
            var globalScheduler = new TestScheduler();
            var global = new GlobalTask(globalScheduler);
            var disabledScheduler = new TestScheduler();
            var disabled = new DisabledTask(disabledScheduler);
            var unknownScheduler = new TestScheduler();
            var unknown = new UnknownTask(unknownScheduler);

            // Waiting for two unknown-task saves yields two consecutive failing passes to check.
            Wait.Until(() => globalScheduler.Saved.Any(s => s.Status == EnmTaskSchedulerStatus.Finished) && unknownScheduler.Saved.Count >= 2, 15);

            Assert.Equal(new[] { 0 }, global.Runs);
            Assert.Empty(disabled.Runs);
            // A disabled task is expected to save no log at all, not even Started.
            Assert.Empty(disabledScheduler.Saved);
            Assert.Empty(unknown.Runs);
            var failures = unknownScheduler.Saved.Take(2).ToList();
            Assert.All(failures, f => Assert.Equal(EnmTaskSchedulerStatus.Failed, f.Status));
            Assert.Equal(new int?[] { 1, 2 }, failures.Select(f => f.Crashes));
            Assert.StartsWith("Can't find task meta data. Task: ", failures[0].Error);

            // The cache returns the same list that was registered, so changing Enabled here is
            // seen by the next pass.
            var metaData = (DrMemoryCache.Default.GetCachedData(new Resource(), "TaskMetaData") as List<TaskMetaData>).Single(m => m.ID == 4);
            metaData.Enabled = true;
            try
            {
                disabled.CallBack();
                // Once the task is enabled, a single synchronous pass runs both top-level
                // resources.
                Assert.Equal(new[] { 1, 2 }, disabled.Runs.OrderBy(r => r));
            }
            finally
            {
                // Restored because the static cache list is shared with every other test in the
                // class.
                metaData.Enabled = false;
            }
        }

        [Fact]
        public void ResourceInProcess_IsNotStartedTwice()
        {
            var release = new ManualResetEventSlim();
            // Resource 1 blocks until released, at most 20 s, so it is still in process during the
            // next pass.
            var task = new ClientTask(new TestScheduler()) { Job = info => { if (info.ResourceID == 1) release.Wait(TimeSpan.FromSeconds(20)); } };
            Wait.Until(() => task.Runs.Count == 2, 15);

            // This pass is expected to start only resource 2 again, since resource 1 is still
            // running: the runs end as 1, 2, 2.
            task.CallBack();
            release.Set();

            Assert.Equal(new[] { 1, 2, 2 }, task.Runs.OrderBy(r => r));
        }

        [Fact]
        public void SignalOnAChildResource_MakesTheNextPassRecomputeItsParent()
        {
            var scheduler = new TestScheduler();
            // Interval 1 keeps passes coming. With the next time an hour ahead, the first finished
            // pass is expected to run nothing.
            var task = new ClientTask(scheduler, 1) { Next = _ => DateTime.UtcNow.AddHours(1) };
            Wait.Until(() => scheduler.Saved.Any(s => s.Status == EnmTaskSchedulerStatus.Finished), 15);
            Assert.Empty(task.Runs);

            task.Next = _ => DateTime.UtcNow.AddSeconds(-1);
            // The signal names child 3, and the test expects the run to come on parent 1.
            task.Signal_DataIsChanged(3);
            Wait.Until(() => task.Runs.Count > 0, 15);
            // Leaves room for about two more interval passes before checking that none of them ran
            // resource 2.
            Thread.Sleep(2500);

            // Resource 1 stays due after its run; resource 2 had no signal and keeps its later time.
            Assert.All(task.Runs, r => Assert.Equal(1, r));
        }
    }
}
