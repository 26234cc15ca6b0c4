/*
 * Buffers audit entries for one action and writes them in a batch. Subclasses add CommonAuditInfo
 * items under a lock and supply the resource and data-access objects. Push converts each item to
 * audit data tagged with the action ID, drops items with no sub-data and stores the rest. If
 * storing fails, each row is written to AuditErrorLog instead. PushComplexAuditData skips the
 * buffer and hands one item to a task type named in configuration.
 */
using DordaTec.Common.Data;
using DordaTec.Common.Entities;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace DordaTec.Common.Service
{
    public abstract class CommonAuditTracker<T> where T : CommonAuditData, new()
    {
        List<CommonAuditInfo<T>> _auditInfos = null;
        /// <summary>
        /// A new GUID per tracker. AttachToExist can replace it so that several trackers share one
        /// action ID, and each item pushed afterwards carries the current value.
        /// </summary>
        protected string _uidAudit = null;
        protected int _userID = 0;

        protected abstract Resource GetResource();
        protected abstract CommonAuditDAL<T> GetAuditDAL();
        protected abstract CommonEntityDAL<P> GetDAL<P>() where P : BaseEntity;

        public string UIDAction
        {
            get
            {
                return _uidAudit;
            }
        }

        /// <summary>
        /// Guards _auditInfos, which AddAuditInfo and both push paths read and clear.
        /// </summary>
        private Object _locker = new Object();

        public CommonAuditTracker(int UserID = 0)
        {
            _auditInfos = new List<CommonAuditInfo<T>>();
            _uidAudit = Guid.NewGuid().ToString();
            _userID = UserID;
        }

        public void AttachToExist(string uidAudit)
        {
            // A null or empty ID keeps the tracker's own GUID.
            if (!string.IsNullOrEmpty(uidAudit))
            {
                _uidAudit = uidAudit;
            }
        }

        protected void AddAuditInfo(CommonAuditInfo<T> auditInfo)
        {
            lock (_locker)
            {
                _auditInfos.Add(auditInfo);
            }
        }

        protected bool PushComplexAuditData(CommonAuditInfo<T> auditInfo)
        {
            T data = auditInfo.GetAuditData(_uidAudit);

            string auditTaskType = DordaTecConfigService.GetConfig().PluginDefinitions.AuditTask;

            // The configured type name must resolve through Type.GetType and have a public static
            // CreateTaskJob that takes a resource, a JSON string and a user ID and returns bool;
            // otherwise this call throws.
            return (bool)Type.GetType(auditTaskType).GetMethod("CreateTaskJob", BindingFlags.Public | BindingFlags.Static)
                .Invoke(null, new object[] { GetResource(), JsonConvert.SerializeObject(data), _userID });
        }

        public bool Push()
        {

            try
            {
                var data = new List<T>();
                var result = PutIntoDB(data);
                if (!result)
                {
                    PutIntoErrorLogger(data);
                }

                // Returns true even when the database write failed and the rows went to the error
                // log; false comes back only if an exception escapes.
                return true;
            }
            catch (Exception ex)
            {
                Logger.ExceptionLog<CommonAuditTracker<T>>(ex, 393900);
            }

            return false;
        }

        public async Task<bool> PushAsync()
        {
            // Runs Push synchronously and wraps its result in a completed task.
            return Push();
        }

        private bool PutIntoDB(List<T> data)
        {
            try
            {
                // The items are copied and cleared under the lock, so items added during the
                // database write wait for the next push.
                lock (_locker)
                {
                    foreach (var item in _auditInfos)
                    {
                        data.Add(item.GetAuditData(_uidAudit));
                    }
                    _auditInfos.Clear();
                }

                data.RemoveAll((d) => d.SubData.Count < 1);

                return GetAuditDAL().Add(data);
            }
            catch (Exception ex)
            {
                Logger.ExceptionLog<CommonAuditTracker<T>>(ex, 393901);
            }
            return false;
        }

        private void PutIntoErrorLogger(List<T> data)
        {
            // Logs the batch that PutIntoDB could not write, plus the entries added since it took
            // the list.
            lock (_locker)
            {
                foreach (var item in _auditInfos)
                {
                    data.Add(item.GetAuditData(_uidAudit));
                }
                _auditInfos.Clear();
            }

            foreach (var obj in data)
            {
                LogAuditError(obj);
            }
        }

        private void LogAuditError(T obj, String Message = null, params Object[] arguments)
        {
            try
            {
                CommonEntityDAL<AuditErrorLog> auditLogDAL = GetDAL<AuditErrorLog>();
                AuditErrorLog data = new AuditErrorLog();
                data.Proceed = false;
                data.CreatedOn = DateTime.UtcNow;
                data.ModifiedOn = DateTime.UtcNow;
                data.Name = typeof(T).Name;
                data.Data = obj.ToString();
                if (!string.IsNullOrEmpty(Message))
                    data.Message = string.Format(" {0} {1}", Message, arguments);
                // The insert task is discarded, so the catch only sees errors raised before
                // AddAsync returns.
                _ = auditLogDAL.AddAsync(data);
            }
            catch (Exception ex)
            {
                Logger.ExceptionLog<CommonAuditTracker<T>>(ex, 393902);
            }
        }
    }
}
