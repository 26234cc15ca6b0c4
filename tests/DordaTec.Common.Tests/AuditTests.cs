/*
 * Tests the audit pipeline. TestAuditInfo turns either a previous and current pair of entities, or
 * a bulk list of IDs with new values, into a CommonAuditData with one SubData row per recorded
 * field. TestAuditTracker batches these infos and either writes them through TestAuditDAL or hands
 * them to AuditTaskJob as one JSON job. The tests read AuditData, AuditSubData and AuditErrorLog
 * back through TestDatabase. Previous() builds a new entity on each call, so a test can change one
 * copy without touching the other.
 */
using Dapper;
using DordaTec.Common.Data;
using DordaTec.Common.Entities;
using DordaTec.Common.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace DordaTec.Common.Tests
{
    /// <summary>
    /// A host's audit info: entity type numbers, metadata from CommonMetadata, and its own stamp.
    /// </summary>
    public class TestAuditInfo : CommonAuditInfo<CommonAuditData>
    {
        /// <summary>
        /// UpdateAuditData writes this value into auditData.Name. The rollback test sets it to 300
        /// characters so that the write of that record fails.
        /// </summary>
        public string AuditName { get; set; } = "test-audit";

        /// <summary>
        /// Gives 11 for TestPatient, which the first test expects as EntityType, and 0 for any
        /// other entity.
        /// </summary>
        protected override int GetEntityType(string entityName) => entityName == nameof(TestPatient) ? 11 : 0;

        /// <summary>
        /// Looked up by type name in MetadataTests' shared metadata.
        /// </summary>
        protected override CommonEntityMetadata GetEntityMetadata(string typeName) => MetadataTests.Metadata[typeName];

        protected override void UpdateAuditData(CommonAuditData auditData) => auditData.Name = AuditName;
    }

    public class TestAuditTracker : CommonAuditTracker<CommonAuditData>
    {
        public TestAuditTracker(int userID) : base(userID) { }

        public void Track(CommonAuditInfo<CommonAuditData> auditInfo) => AddAuditInfo(auditInfo);

        public bool PushComplex(CommonAuditInfo<CommonAuditData> auditInfo) => PushComplexAuditData(auditInfo);

        /// <summary>
        /// ID 17 is the value the complex-push test expects in the created job's ResourceID.
        /// </summary>
        protected override Resource GetResource() => new Resource { ID = 17 };

        protected override CommonAuditDAL<CommonAuditData> GetAuditDAL() => new TestAuditDAL();

        protected override CommonEntityDAL<P> GetDAL<P>() => new TestDAL<P>();
    }

    /// <summary>
    /// The host's task type named in PluginDefinitions.AuditTask.
    /// </summary>
    public class AuditTaskJob
    {
        /// <summary>
        /// This static list grows across tests, so a test reads only the last entry it added.
        /// </summary>
        public static readonly List<(int ResourceID, string Json, int UserID)> Created = new List<(int, string, int)>();

        public static bool CreateTaskJob(Resource resource, string json, int userID)
        {
            // Returning true makes PushComplexAuditData report success, which the complex-push
            // test asserts.
            Created.Add((resource.ID, json, userID));
            return true;
        }
    }

    public class AuditTests
    {
        /// <summary>
        /// The asserts below trace these values. ID 40 becomes EntityID, ClinicID 4 becomes
        /// ParentID, ModifiedBy 8 becomes CreatedBy, and Secret_Encrypted {1} appears in Base64 as
        /// "AQ==".
        /// </summary>
        static TestPatient Previous() => new TestPatient
        {
            ID = 40, Name = null, Phone = "050", Kind = TestPatient.EnmKind.Regular, Details = "{\"a\":1}", ClinicID = 4,
            Remark = "old remark", Secret = "s1", Secret_Encrypted = new byte[] { 1 }, Label = "L1", Revision = 3, ModifiedBy = 8
        };

        /// <summary>
        /// ToDictionary throws on a repeated field name, so these tests also check that each field
        /// yields at most one sub row.
        /// </summary>
        static Dictionary<string, (string Prev, string Data)> Changes(CommonAuditData audit) => audit.SubData.ToDictionary(s => s.FieldName, s => (s.PrevData, s.Data));

        [Fact]
        public void GetAuditData_RecordsChangedFieldsByTheirRules()
        {
            var previous = Previous();
            var current = Previous();
            // Name changes from null to an empty string, and the test expects no sub row for it,
            // so null and empty count as equal.
            current.Name = "";
            current.Phone = "051";
            // The expected row "1" → "0" shows that the enum is recorded by its number.
            current.Kind = TestPatient.EnmKind.None;
            // The expected value 20240305140709 shows that dates are recorded in yyyyMMddHHmmss
            // form.
            current.BirthDate = new DateTime(2024, 3, 5, 14, 7, 9);
            // The expected Secret row is "AQ==" → "Ag==", the Base64 of Secret_Encrypted, so the
            // plain Secret text is not recorded.
            current.Secret = "s2";
            current.Secret_Encrypted = new byte[] { 2 };
            current.Label = "L2";
            var info = new TestAuditInfo { Action = CommonAuditData.ActionType.Update, previous = previous, current = current };

            var audit = info.GetAuditData("uid-1");
            var changes = Changes(audit);

            Assert.Equal(("uid-1", CommonAuditData.ActionType.Update, 40, 11, (int?)4, "TestPatient", "test-audit", 8), (audit.AuditUID, audit.ActionTypeID, audit.EntityID, audit.EntityType, audit.ParentID, audit.SourceTableName, audit.Name, audit.CreatedBy));
            Assert.Equal(("050", "051"), changes["Phone"]);
            Assert.Equal(("1", "0"), changes["Kind"]);
            Assert.Equal(((string)null, "20240305140709"), changes["BirthDate"]);
            // Remark is the same in both entities, yet the test expects a row whose new value is
            // null.
            Assert.Equal(("old remark", (string)null), changes["Remark"]);
            Assert.Equal(("AQ==", "Ag=="), changes["Secret"]);
            Assert.Equal(("L1", "L2"), changes["Label"]);
            // Revision is recorded even though both values are 3. The next step shows that it is
            // dropped when both are null.
            Assert.Equal(("3", "3"), changes["Revision"]);
            foreach (var unchanged in new[] { "Name", "Details", "ClinicID", "Active", "ID", "ModifiedBy" })
            {
                Assert.False(changes.ContainsKey(unchanged), unchanged);
            }

            previous.Revision = current.Revision = null;
            Assert.DoesNotContain(info.GetAuditData("uid-2").SubData, s => s.FieldName == "Revision");

            // The lowercase "phone" still matches Phone, so the match ignores case. Setting the
            // list also limits the sub rows to the fields it names.
            info.SpecifiedFields = new List<string> { "phone" };
            Assert.Equal(new[] { "Phone" }, info.GetAuditData("uid-2").SubData.Select(s => s.FieldName));
        }

        [Fact]
        public void GetAuditData_DeleteTakesThePreviousEntity()
        {
            // With only previous set, its values go to Data. The expected prior values differ by
            // field: the string "null" for the JSON Details column, null for Phone, and "" for
            // Secret.
            var info = new TestAuditInfo { Action = CommonAuditData.ActionType.Delete_Hard, previous = Previous() };

            var audit = info.GetAuditData("uid-3");
            var changes = Changes(audit);

            Assert.Equal(40, audit.EntityID);
            // Details is written as a JSON string, with its inner quotes escaped.
            Assert.Equal(("null", "\"{\\\"a\\\":1}\""), changes["Details"]);
            Assert.Equal(((string)null, "050"), changes["Phone"]);
            Assert.Equal(("", "AQ=="), changes["Secret"]);

            // Setting ObjectType explicitly gives the same EntityID and Phone value.
            var typed = new TestAuditInfo { Action = CommonAuditData.ActionType.Delete_Hard, ObjectType = typeof(TestPatient), previous = Previous() }.GetAuditData("uid-5");
            Assert.Equal((40, "050"), (typed.EntityID, Changes(typed)["Phone"].Data));

            // An info with no entities yields an empty record, with a null AuditUID and no sub
            // rows.
            var empty = new TestAuditInfo().GetAuditData("uid-4");
            Assert.Null(empty.AuditUID);
            Assert.Empty(empty.SubData);
        }

        [Fact]
        public void Push_WritesAuditDataAndSubDataRows_DroppingRecordsWithoutChanges()
        {
            var tracker = new TestAuditTracker(8);
            var changed = Previous();
            changed.Phone = "052";
            tracker.Track(new TestAuditInfo { Action = CommonAuditData.ActionType.Update, previous = Previous(), current = changed, SpecifiedFields = new List<string> { "Phone" } });
            // This info's entities are identical, so it has no changes, and Single below expects
            // only the first info's row.
            tracker.Track(new TestAuditInfo { Action = CommonAuditData.ActionType.Update, previous = Previous(), current = Previous(), SpecifiedFields = new List<string> { "Phone" } });

            Assert.True(tracker.Push());

            using (var con = TestDatabase.Connect())
            {
                var rows = con.Query("SELECT ID, EntityID, EntityType, ActionTypeID FROM AuditData WHERE AuditUID = @uid", new { uid = tracker.UIDAction }).ToList();
                Assert.Single(rows);
                // The test expects Update to be stored as ActionTypeID 2.
                Assert.Equal((40, 11, 2), ((int)rows[0].EntityID, (int)rows[0].EntityType, (int)rows[0].ActionTypeID));
                var sub = con.QuerySingle("SELECT FieldName, PrevData, Data FROM AuditSubData WHERE AuditDataID = @id", new { id = (int)rows[0].ID });
                Assert.Equal(("Phone", "050", "052"), ((string)sub.FieldName, (string)sub.PrevData, (string)sub.Data));
            }
        }

        [Fact]
        public void Push_FailedWrite_RollsBackTheBatch_AndLogsItAsErrors()
        {
            var tracker = new TestAuditTracker(8);
            var changed = Previous();
            changed.Phone = "053";
            tracker.Track(new TestAuditInfo { previous = Previous(), current = changed });
            // The two infos share one UIDAction. The test expects neither row to stay in the
            // database even though Push returns true, so the batch is written as one unit.
            tracker.Track(new TestAuditInfo { previous = Previous(), current = changed, AuditName = new string('x', 300) });

            Assert.True(tracker.Push());

            Assert.Equal(0, TestDatabase.Scalar<int>("SELECT COUNT(*) FROM AuditData WHERE AuditUID = @uid", new { uid = tracker.UIDAction }));
            int logged = 0;
            // Polls up to 50 times, 100 ms apart, until both records appear in the error log,
            // because they are logged without blocking Push.
            for (int i = 0; i < 50 && logged < 2; i++, Thread.Sleep(100))
            {
                logged = TestDatabase.Scalar<int>("SELECT COUNT(*) FROM AuditErrorLog WHERE Data LIKE @uid", new { uid = "%" + tracker.UIDAction + "%" });
            }
            Assert.Equal(2, logged);
        }

        [Fact]
        public void PushComplexAuditData_CallsTheConfiguredTaskType()
        {
            var tracker = new TestAuditTracker(9);
            var changed = Previous();
            changed.Phone = "054";

            Assert.True(tracker.PushComplex(new TestAuditInfo { previous = Previous(), current = changed }));

            var job = AuditTaskJob.Created.Last();
            Assert.Equal((17, 9), (job.ResourceID, job.UserID));
            // The job's JSON carries the batch UID and the changed value in the form "Data":"054".
            Assert.Contains(tracker.UIDAction, job.Json);
            Assert.Contains("\"Data\":\"054\"", job.Json);
        }

        [Fact]
        public void UpdateWithAudit_KeepsOldValues_AppliesAndStampsAcrossChunks()
        {
            var ids = new List<int>();
            using (var con = TestDatabase.Connect())
            {
                // 502 rows each get a distinct old Phone, "p0" to "p501". A ModifiedOn of
                // 2000-01-01 makes the later stamp easy to check.
                for (int i = 0; i < 502; i++)
                {
                    ids.Add(con.ExecuteScalar<int>("INSERT INTO TestPatient (Phone, CreatedOn, ModifiedOn) VALUES (@phone, UTC_TIMESTAMP(), '2000-01-01'); SELECT LAST_INSERT_ID();", new { phone = "p" + i }));
                }
            }
            // In bulk mode, SpecifiedFields and NewValues pair up by position: Phone gets "999"
            // and Remark gets null.
            var info = new TestAuditInfo
            {
                Action = CommonAuditData.ActionType.Update, ObjectType = typeof(TestPatient), IDs = ids,
                SpecifiedFields = new List<string> { "Phone", "Remark" }, NewValues = new List<object> { "999", null }
            };
            var audit = info.GetAuditData("uid-bulk");
            // The test expects this modifier to be written into every updated row.
            audit.ModifiedBy = 42;
            Assert.Equal(("Phone", "999", "Remark", (string)null), (audit.SubData[0].FieldName, audit.SubData[0].Data, audit.SubData[1].FieldName, audit.SubData[1].Data));

            Assert.True(new TestAuditDAL().UpdateWithAudit(audit));

            using (var con = TestDatabase.Connect())
            {
                int auditID = con.ExecuteScalar<int>("SELECT ID FROM AuditData WHERE AuditUID = 'uid-bulk' ORDER BY ID DESC LIMIT 1");
                var prev = con.Query<string>("SELECT PrevData FROM AuditSubData WHERE AuditDataID = @auditID AND FieldName = 'Phone' ORDER BY PrevData", new { auditID }).ToList();
                // Every row's old Phone must be stored as PrevData, compared after sorting.
                Assert.Equal(ids.Select((_, i) => "p" + i).OrderBy(p => p, StringComparer.Ordinal), prev);
                // 502 rows times 2 fields gives 1004 sub rows.
                Assert.Equal(1004, con.ExecuteScalar<int>("SELECT COUNT(*) FROM AuditSubData WHERE AuditDataID = @auditID", new { auditID }));
                // All 502 rows must carry the new values, the modifier 42 and the audit record's
                // own ModifiedOn.
                Assert.Equal(502, con.ExecuteScalar<int>(@"SELECT COUNT(*) FROM TestPatient t JOIN AuditData ad ON ad.ID = @auditID
                    WHERE t.ID IN @ids AND t.Phone = '999' AND t.Remark IS NULL AND t.ModifiedBy = 42 AND t.ModifiedOn = ad.ModifiedOn", new { auditID, ids }));
            }

            // A record with no IDs or sub rows must return false.
            Assert.False(new TestAuditDAL().UpdateWithAudit(new CommonAuditData()));
        }
    }
}
