/*
 * Row type for the BroadcastedChange table. It records a change with a cache key, an optional
 * resource and server, the server IP, a change type and a confirmation status. The enum values are
 * explicit numbers, so stored rows depend on them staying fixed.
 */
using DordaTec.Dapper.Contrib.Extensions;

namespace DordaTec.Common.Entities
{
    [Table("BroadcastedChange")]
    public class BroadcastedChange : BaseEntity
    {
        public enum BroadcastedChangeType
        {
            None = 0,
            Statistic = 1,
            DataChanging = 2,
            InfoMessage = 3,
            Bundle = 4,
            SetLogLevel = 5,
            Resources = 6
        }

        public enum BroadcastedChangeStatus
        {
            None = 0,
            New = 1,
            PendingConfirmation = 2,
            Confirmed = 3
        }

        /// <summary>
        /// Starts at 1 and has no zero member, so default(InfoMessageDirection) holds 0, which
        /// matches no named value.
        /// </summary>
        public enum InfoMessageDirection
        {
            Outcoming = 1,
            Incoming = 2
        }

        public string CacheKey { get; set; }
        public int? ResourceID { get; set; }
        public string Parameters { get; set; }
        public BroadcastedChangeStatus Status { get; set; }
        public int? ServerID { get; set; }
        public BroadcastedChangeType ChangeType { get; set; }
        public string ServerIP { get; set; }
    }
}
