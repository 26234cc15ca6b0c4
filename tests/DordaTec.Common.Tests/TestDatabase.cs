/*
 * Test-side data access: an entity annotated for the library's metadata and audit, three DALs, and
 * a helper that owns the connection string and the test tables. Every DAL's GetConnection goes
 * through TestDatabase.Connect, so the first call from any DAL triggers TestDatabase's static
 * constructor, which drops and recreates the tables before any connection is handed out.
 * Connections come back unopened, and Scalar relies on Dapper opening a closed connection for the
 * call; the using block disposes it afterwards.
 */
using Dapper;
using DordaTec.Common.Data;
using DordaTec.Common.Entities;
using DordaTec.Dapper.Contrib.Extensions;
using MySqlConnector;
using System;
using System.Data;

namespace DordaTec.Common.Tests
{
    /// <summary>
    /// A caller's entity, with the attributes that the metadata and the audit read.
    /// </summary>
    [Table("TestPatient")]
    public class TestPatient : BaseEntity
    {
        /// <summary>
        /// None is 0, which matches the Kind column's default of 0 and the clear value named on
        /// Remark.
        /// </summary>
        public enum EnmKind { None = 0, Regular = 1, Vip = 2 }

        [DWField(Required = true, Importable = true, ValidationType = DataValidator.ValidationType.Phone)]
        public string Phone { get; set; }
        public EnmKind Kind { get; set; }
        public DateTime? BirthDate { get; set; }
        [DWAudit(comparatorType: "JsonComparator")]
        public string Details { get; set; }
        [DWAudit(parentID: true)]
        public int? ClinicID { get; set; }
        [DWAuditClearValue("Kind", EnmKind.None)]
        public string Remark { get; set; }
        /// <summary>
        /// Marked Computed and with no column in the table; only Secret_Encrypted is stored.
        /// </summary>
        [DWEncrypted, Computed]
        public string Secret { get; set; }
        public byte[] Secret_Encrypted { get; set; }
        /// <summary>
        /// Also Computed, with no matching column, yet marked to be audited regardless.
        /// </summary>
        [DWAudit(force: true), Computed]
        public string Label { get; set; }
        [DWAudit(skipped: true, system: true)]
        public int? Revision { get; set; }
    }

    /// <summary>
    /// The caller's DAL: a new, unopened connection on each call, from the configured connection
    /// string.
    /// </summary>
    public class TestDAL<T> : CommonEntityDAL<T> where T : BaseEntity
    {
        /// <summary>
        /// Each call builds a fresh, unopened connection, and the caller owns and disposes it.
        /// </summary>
        protected override IDbConnection GetConnection() => TestDatabase.Connect();
    }

    public class TestAuditDAL : CommonAuditDAL<CommonAuditData>
    {
        protected override IDbConnection GetConnection() => TestDatabase.Connect();
    }

    public class TestErrorLogDAL : ErrorLoggeDAL
    {
        protected override IDbConnection GetConnection() => TestDatabase.Connect();
    }

    /// <summary>
    /// The tables of the tests' own entities, made anew once per run; the library's own tables
    /// come from src/Data/schema.sql, which the test script applies.
    /// </summary>
    public static class TestDatabase
    {
        /// <summary>
        /// C# runs this once, before the first use of any TestDatabase member, so both tables are
        /// reset before the first connection.
        /// </summary>
        static TestDatabase()
        {
            using (var con = new MySqlConnection(DordaTecConfigService.GetConfig().ConnectionString))
            {
                // The ID through ModifiedOn columns are not declared on TestPatient itself. The
                // doubled backtick inside the quotes makes a table whose name contains one
                // backtick.
                con.Execute(@"DROP TABLE IF EXISTS `TestPatient`;
                    CREATE TABLE `TestPatient` (
                      `ID` INT NOT NULL AUTO_INCREMENT PRIMARY KEY, `Name` VARCHAR(255) NULL,
                      `Active` TINYINT(1) NOT NULL DEFAULT 1, `CreatedBy` INT NOT NULL DEFAULT 0,
                      `CreatedOn` DATETIME NOT NULL, `ModifiedBy` INT NOT NULL DEFAULT 0, `ModifiedOn` DATETIME NOT NULL,
                      `Phone` VARCHAR(50) NULL, `Kind` INT NOT NULL DEFAULT 0, `BirthDate` DATETIME NULL,
                      `Details` LONGTEXT NULL, `ClinicID` INT NULL, `Remark` VARCHAR(255) NULL,
                      `Secret_Encrypted` BLOB NULL, `Revision` INT NULL);
                    DROP TABLE IF EXISTS `Odd``Name`;
                    CREATE TABLE `Odd``Name` (`ID` INT NOT NULL AUTO_INCREMENT PRIMARY KEY);");
            }
        }

        public static IDbConnection Connect() => new MySqlConnection(DordaTecConfigService.GetConfig().ConnectionString);

        public static T Scalar<T>(string sql, object prms = null)
        {
            using (var con = Connect())
            {
                // Dapper opens the closed connection for this call, and the using block disposes
                // it.
                return con.ExecuteScalar<T>(sql, prms);
            }
        }
    }
}
