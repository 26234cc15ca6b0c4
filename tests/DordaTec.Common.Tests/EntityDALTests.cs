/*
 * Tests CommonEntityDAL through TestDAL against the database: add, read, update and delete, the
 * library's own error log table, stamping of the base fields, the JSON column helpers, and
 * TruncateTable with a table name that contains a backtick. Each test creates its own rows, so one
 * test does not depend on data from another.
 */
using DordaTec.Common.Data;
using DordaTec.Common.Entities;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace DordaTec.Common.Tests
{
    public class EntityDALTests
    {
        readonly TestDAL<TestPatient> _dal = new TestDAL<TestPatient>();

        static TestPatient NewPatient(string name)
        {
            // The user number 7 is what the read-back test expects as CreatedBy. Details is left
            // unset, so the JSON tests start from a NULL column.
            var patient = new TestPatient { Name = name, Phone = "050-1234567", Kind = TestPatient.EnmKind.Vip, Secret_Encrypted = new byte[] { 1, 2, 3 } };
            CommonEntityDAL<TestPatient>.UpdateBaseEntityFields(patient, 7);
            return patient;
        }

        [Fact]
        public async Task Crud_AddGetSelectUpdateDelete()
        {
            var patient = NewPatient("Dana");
            // AddAsync returns the new ID and also writes it into patient.ID.
            long id = await _dal.AddAsync(patient);

            Assert.True(id > 0);
            Assert.Equal(id, patient.ID);
            var read = await _dal.GetByID(patient.ID);
            Assert.Equal(("Dana", "050-1234567", TestPatient.EnmKind.Vip, 7), (read.Name, read.Phone, read.Kind, read.CreatedBy));
            Assert.Equal(new byte[] { 1, 2, 3 }, read.Secret_Encrypted);

            read.Phone = "03-7654321";
            Assert.True(await _dal.UpdateAsync(read));
            Assert.Equal("03-7654321", (await _dal.GetByID(patient.ID)).Phone);
            Assert.Contains(await _dal.SelectAllAsync(), p => p.ID == patient.ID && p.Phone == "03-7654321");

            Assert.True(await _dal.DeleteAsync(read));
            Assert.Null(await _dal.GetByID(patient.ID));
            // The row is already gone, so a second delete reports false.
            Assert.False(await _dal.DeleteAsync(read));
        }

        [Fact]
        public async Task ErrorLogDAL_WritesTheLibrarysOwnTable()
        {
            var dal = new TestErrorLogDAL();
            var log = new AuditErrorLog { Name = "probe", Message = "m", Data = "{}", CreatedOn = DateTime.UtcNow, ModifiedOn = DateTime.UtcNow };
            await dal.AddAsync(log);

            var read = await dal.GetByID(log.ID);
            // Proceed was never set, so it reads back as false.
            Assert.Equal(("probe", "m", "{}", false), (read.Name, read.Message, read.Data, read.Proceed));
        }

        [Fact]
        public void UpdateBaseEntityFields_KeepsCreatorOnce_RefreshesModified()
        {
            var entity = new TestPatient();
            // The first call sets both the creator and the modifier to 3. The second call changes
            // only the modifier and the modified time. A null entity must not throw.
            CommonEntityDAL<TestPatient>.UpdateBaseEntityFields(entity, 3);
            DateTime createdOn = entity.CreatedOn;
            Assert.Equal((3, 3), (entity.CreatedBy, entity.ModifiedBy));
            Assert.NotEqual(DateTime.MinValue, createdOn);

            CommonEntityDAL<TestPatient>.UpdateBaseEntityFields(entity, 4);
            Assert.Equal((3, 4, createdOn), (entity.CreatedBy, entity.ModifiedBy, entity.CreatedOn));
            Assert.True(entity.ModifiedOn >= createdOn);

            CommonEntityDAL<TestPatient>.UpdateBaseEntityFields(null, 4);
        }

        [Fact]
        public async Task JsonValue_NullColumnMissingPathAndExistingPath()
        {
            var patient = NewPatient("Json");
            await _dal.AddAsync(patient);

            // The embedded quotes must survive the write and the read.
            await _dal.UpdateJsonValue(patient.ID, "Details", "Phone", "050 \"home\"");
            Assert.Equal("050 \"home\"", await _dal.GetJsonValue(patient.ID, "Details", "Phone"));

            await _dal.UpdateJsonValue(patient.ID, "Details", "City", "Haifa");
            await _dal.UpdateJsonValue(patient.ID, "Details", "Phone", "03");
            Assert.Equal("03", await _dal.GetJsonValue(patient.ID, "Details", "Phone"));
            Assert.Equal("Haifa", await _dal.GetJsonValue(patient.ID, "Details", "City"));
            Assert.Null(await _dal.GetJsonValue(patient.ID, "Details", "Missing"));
            // Adding City and overwriting Phone leaves exactly two keys, and a missing path reads
            // as null.
            Assert.Equal(2, TestDatabase.Scalar<int>("SELECT JSON_LENGTH(Details) FROM TestPatient WHERE ID = @ID", new { patient.ID }));
        }

        [Fact]
        public async Task JsonValue_EntityWithoutTableAttribute_DoesNothing()
        {
            var dal = new TestDAL<ICDData>();

            // For ICDData, the test expects null on read and no exception on update.
            Assert.Null(await dal.GetJsonValue(1, "Details", "Phone"));
            await dal.UpdateJsonValue(1, "Details", "Phone", "x");
        }

        [Fact]
        public void TruncateTable_QuotesANameWithABacktick()
        {
            // The backtick is doubled inside the quoted name. TruncateTable receives the raw name
            // and must quote it the same way.
            TestDatabase.Scalar<int>("INSERT INTO `Odd``Name` () VALUES (); SELECT COUNT(*) FROM `Odd``Name`");

            _dal.TruncateTable("Odd`Name");

            Assert.Equal(0, TestDatabase.Scalar<int>("SELECT COUNT(*) FROM `Odd``Name`"));
        }
    }
}
