/*
 * Shared enums for error kinds, task inputs, task job, scheduler and log statuses, client
 * dependency, sender address types, person types and entity state.
 */
using System.Collections.Generic;

namespace DordaTec.Common
{
    public enum ErrorTypes
    {
        Error = 0,
        Security = 1,
        Warning = 2,
        Info = 3,
    }

    public enum EnmTaskTypeInput
    {
        ClientScheduler = 0,
        TaskJobs = 1,
        Queue = 2,
        Jobless = 3,
        CallOncePerDay = 4,
    }

    public enum EnmTaskJobStatus
    {
        Undefined = 0,
        Started = 1,
        Preparing = 2,
        Ready = 3,
        Finished = 4,
        WaitProcess = 5,
        Failed = 6,
    }

    public enum EnmTaskSchedulerStatus
    {
        Undefined = 0,
        Started = 1,
        Finished = 2,
        Failed = 3,
    }

    public enum EnmTaskLogStatus
    {
        Undefined = 0,
        Started = 1,
        Finished = 2,
        Failed = 3,
    }

    /// <summary>
    /// No explicit values, so Undefined is 0, Finished 1 and Failed 2. These numbers differ from
    /// EnmTaskLogStatus, where Finished is 2 and Failed is 3.
    /// </summary>
    public enum EnmTaskLogStepStatus
    {
        Undefined,
        Finished,
        Failed,
    }

    public enum TaskClientDependency
    {
        Undepended = 0,
        Depended = 1,
    }

    public enum EnmSenderAddressType
    {
        Phone = 0,
        Email = 1,
        HtmlMerger = 2,
        PDFCreater = 3
    }

    public enum EnmPersonType
    { 
        Undefined,
        Patient, 
        /// <summary>
        /// Implicit values again: Undefined is 0, Patient 1 and Supplier 2.
        /// </summary>
        Supplier
    }

    public enum EntityState
    {
        Inactive = 0,
        Active = 1,
        /// <summary>
        /// All is 99, outside the 0 and 1 used by the two real states.
        /// </summary>
        All = 99
    }
}
