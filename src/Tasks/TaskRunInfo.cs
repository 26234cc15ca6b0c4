/*
 * Run state of one task for one resource: status, last and next execution time, first pending
 * signal and last exception. Every accessor locks the owning task's shared locker, so timer and
 * worker threads see the fields consistently with ATask's own locked sections. Because Monitor
 * locks are reentrant, ATask can use these properties inside its own lock.
 */
using System;

namespace DordaTec.Common.Tasks
{
    public class TaskRunInfo
    {
        #region enums & classes & consts

        /// <summary>
        /// Ready lets the next pass pick the resource up; InProcess means it is running and passes
        /// skip it.
        /// </summary>
        public enum EnmStatus
        {
            Ready = 1,
            InProcess = 2
        }
        #endregion enums & classes & consts

        #region members & consts

        private ATask _parent;
        private int _resourceID;
        private DateTime? _lastExecuteDateTime;
        private DateTime? _nextExecuteDateTime;
        /// <summary>
        /// Non-null after a data-change signal, which tells the next pass to recompute the next
        /// execution time.
        /// </summary>
        private DateTime? _firstSignalDateTime;
        private EnmStatus _status;

        #endregion members & consts

        #region Properties

        public int ResourceID { get { return _resourceID; } }

        public DateTime? LastExecuteDateTime
        {
            get
            {
                lock (_parent.GetLocker())
                {
                    return _lastExecuteDateTime;
                }

            }
            set
            {
                lock (_parent.GetLocker())
                {
                    _lastExecuteDateTime = value;
                }

            }
        }

        public DateTime? NextExecuteDateTime
        {
            get
            {
                lock (_parent.GetLocker())
                {
                    return _nextExecuteDateTime;
                }

            }
            set
            {
                lock (_parent.GetLocker())
                {
                    _nextExecuteDateTime = value;
                }

            }
        }

        public DateTime? FirstSignalDateTime
        {
            get
            {
                lock (_parent.GetLocker())
                {
                    return _firstSignalDateTime;
                }
            }
            set
            {
                lock (_parent.GetLocker())
                {
                    _firstSignalDateTime = value;
                }
            }
        }

        public EnmStatus Status
        {
            get
            {
                lock (_parent.GetLocker())
                {
                    return _status;
                }
            }
            set
            {
                lock (_parent.GetLocker())
                {
                    _status = value;
                }
            }
        }

        /// <summary>
        /// Same effect as setting FirstSignalDateTime to null.
        /// </summary>
        public void ClearSignalData()
        {
            lock (_parent.GetLocker())
            {
                _firstSignalDateTime = null;
            }
        }

        private Exception _lastException { get; set; }

        public Exception LastException {
            get
            {
                lock (_parent.GetLocker())
                {
                    return _lastException;
                }
            }
            set
            {
                lock (_parent.GetLocker())
                {
                    _lastException = value;
                }
            }
        }

        #endregion Properties

        #region PublicFunctions

        /// <summary>
        /// New entries start Ready with no times, so a next time is computed only on a first pass
        /// or after a signal.
        /// </summary>
        public TaskRunInfo(ATask parent, int resourceID)
        {
            _resourceID = resourceID;
            _parent = parent;
            _status = EnmStatus.Ready;
        }
        #endregion PublicFunctions
    }
}
