// A host's part in a few lines: an entity, its DAL on MariaDB, the audit subclasses, one change
// pushed through the audit tracker, and the audit rows read back. Run it with ./test.sh example.
using Dapper;
using DordaTec.Common;
using DordaTec.Common.Data;
using DordaTec.Common.Entities;
using DordaTec.Common.Service;
using DordaTec.Dapper.Contrib.Extensions;
using MySqlConnector;
using System;
using System.Data;

// The same user number is used for the entity's stamps and for the tracker, so the entity's
// modifier and the audit rows' creator agree.
const int userID = 7;
// Each Connect call opens a new MySqlConnection from the configured connection string. IF NOT
// EXISTS lets the script run again on a table that already exists.
using (var con = new DAL<ExamplePatient>().Connect())
{
    con.Execute(@"CREATE TABLE IF NOT EXISTS ExamplePatient (ID INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(255), Active TINYINT(1),
        CreatedBy INT, CreatedOn DATETIME, ModifiedBy INT, ModifiedOn DATETIME, Phone VARCHAR(50), City VARCHAR(100))");
}

var dal = new DAL<ExamplePatient>();
var patient = new ExamplePatient { Name = "Dana Levi", Phone = "050-1234567", City = "Haifa" };
// The first call stamps both creator and modifier. The tests show that a later call only refreshes
// the modifier and the modified time.
CommonEntityDAL<ExamplePatient>.UpdateBaseEntityFields(patient, userID);
// The tests show that AddAsync sets patient.ID, which the audit record later uses as its EntityID.
await dal.AddAsync(patient);

// The snapshot is taken before the two edits, so that the audit can compare it with patient and
// find the Phone and City changes.
var before = (ExamplePatient)patient.Clone();
patient.Phone = "052-7654321";
patient.City = "Tel Aviv";
CommonEntityDAL<ExamplePatient>.UpdateBaseEntityFields(patient, userID);
await dal.UpdateAsync(patient);

var tracker = new AuditTracker(userID);
// The tests show that an Update info gives one sub row per changed field, here Phone and City.
tracker.Track(new PatientAuditInfo { Action = CommonAuditData.ActionType.Update, previous = before, current = patient });
tracker.Push();

using (var con = dal.Connect())
{
    // Every row of the batch carries the tracker's UIDAction. The join gives one output line for
    // each changed field.
    var rows = con.Query(@"SELECT ad.ID, ad.EntityID, s.FieldName, s.PrevData, s.Data FROM AuditData ad
        JOIN AuditSubData s ON s.AuditDataID = ad.ID WHERE ad.AuditUID = @uid", new { uid = tracker.UIDAction });
    foreach (var row in rows)
    {
        Console.WriteLine($"AuditData {row.ID} (ExamplePatient {row.EntityID}): {row.FieldName}: {row.PrevData} -> {row.Data}");
    }
}

/// <summary>
/// The stub's Insert and Update SQL uses this table name, which must match the CREATE TABLE above.
/// </summary>
[Table("ExamplePatient")]
public class ExamplePatient : BaseEntity
{
    public string Phone { get; set; }
    public string City { get; set; }
}

public class DAL<T> : CommonEntityDAL<T> where T : BaseEntity
{
    /// <summary>
    /// This exposes the protected GetConnection so that the script can run raw SQL.
    /// </summary>
    public IDbConnection Connect() => GetConnection();
    protected override IDbConnection GetConnection() => new MySqlConnection(DordaTecConfigService.GetConfig().ConnectionString);
}

public class AuditDAL : CommonAuditDAL<CommonAuditData>
{
    /// <summary>
    /// The audit rows go to the same database as the entity, through the same connection string.
    /// </summary>
    protected override IDbConnection GetConnection() => new MySqlConnection(DordaTecConfigService.GetConfig().ConnectionString);
}

public class PatientAuditInfo : CommonAuditInfo<CommonAuditData>
{
    /// <summary>
    /// Built once per process from the assembly that holds ExamplePatient, then looked up by type
    /// name.
    /// </summary>
    static readonly CommonMetadata<CommonEntityMetadata> Metadata = Fill();

    static CommonMetadata<CommonEntityMetadata> Fill()
    {
        var metadata = new CommonMetadata<CommonEntityMetadata>(typeof(ExamplePatient).Assembly);
        metadata.FillEntities();
        return metadata;
    }

    /// <summary>
    /// Every entity name maps to type 1.
    /// </summary>
    protected override int GetEntityType(string entityName) => 1;
    protected override CommonEntityMetadata GetEntityMetadata(string typeName) => Metadata[typeName];
    protected override void UpdateAuditData(CommonAuditData auditData) { }
}

public class AuditTracker : CommonAuditTracker<CommonAuditData>
{
    public AuditTracker(int userID) : base(userID) { }
    public void Track(CommonAuditInfo<CommonAuditData> auditInfo) => AddAuditInfo(auditInfo);
    protected override Resource GetResource() => new Resource();
    protected override CommonAuditDAL<CommonAuditData> GetAuditDAL() => new AuditDAL();
    /// <summary>
    /// The tracker gets each entity's DAL through this method, all on the same MariaDB connection
    /// setup.
    /// </summary>
    protected override CommonEntityDAL<P> GetDAL<P>() => new DAL<P>();
}
