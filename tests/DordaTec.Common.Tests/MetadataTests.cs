/*
 * Checks entity metadata read by reflection from the test assembly and a metadata service that
 * varies it by subject and caches it per resource. Fill scans the assembly once into a shared,
 * read-only instance used by the first two tests. The service test subclass counts loads and
 * disables one field for subject 5, so the tests can see when the cache is used, how several
 * subjects are merged and when a broadcast drop forces a reload.
 */
using DordaTec.Common.Entities;
using DordaTec.Common.Service;
using DordaTec.Dapper.Contrib.Extensions;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace DordaTec.Common.Tests
{
    /// <summary>
    /// The table name differs from the class name, so metadata for this entity can be found under
    /// both "TestClinic" and "Clinics".
    /// </summary>
    [Table("Clinics")]
    public class TestClinic : BaseEntity
    {
    }

    /// <summary>
    /// A host's metadata service: subject 5 hides the Phone field, every other subject shows it.
    /// </summary>
    public class TestMetadataService : CommonEntityMetadataService<CommonEntityMetadata, CommonMetadata<CommonEntityMetadata>>
    {
        public const string CacheKey = "TestEntityMetadata";
        /// <summary>
        /// Built once for the process. Init must run before the instance is created and
        /// initialized, because it names the scanned assembly and the cache key that later drops
        /// use.
        /// </summary>
        public static readonly TestMetadataService Instance = Create();
        public int Loads;

        static TestMetadataService Create()
        {
            Init(typeof(TestPatient).Assembly, CacheKey);
            var service = new TestMetadataService();
            service.Initialization();
            return service;
        }

        public override System.Collections.Concurrent.ConcurrentDictionary<int, CommonMetadata<CommonEntityMetadata>> LoadMetadata(Resource resource)
        {
            // Counts each time the cache misses and metadata for a resource is built.
            Loads++;
            return base.LoadMetadata(resource);
        }

        protected override CommonEntityMetadata GetPrivateEntityMetadata(Resource resource, string TypeName, int SubjectID, bool lAddMetadata, CommonEntityMetadata ret, CommonMetadata<CommonEntityMetadata> metadata)
        {
            // On the first request for this subject and type, the entry is built from the
            // all-subjects entry; later calls for the same subject reuse the stored one.
            if (ret == null)
            {
                ret = new CommonEntityMetadata();
                // Copying, not sharing, keeps the Active change below from reaching the
                // all-subjects metadata or other subjects.
                ret.CopyFrom(GetPrivateEntityMetadata(resource, TypeName, keyAllSubjects));
                // Subject 5 sees Phone as inactive; every other field, and every field for any
                // other subject, stays active.
                ret.Fields.ForEach(f => f.Active = !(SubjectID == 5 && f.Name == "Phone"));
                metadata[TypeName] = ret;
            }
            if (lAddMetadata)
            {
                // TryAdd leaves an existing entry for the subject unchanged.
                GetMetadataPerSubject(resource).TryAdd(SubjectID, metadata);
            }
            return ret;
        }
    }

    public class MetadataTests
    {
        public static readonly CommonMetadata<CommonEntityMetadata> Metadata = Fill();

        static CommonMetadata<CommonEntityMetadata> Fill()
        {
            var metadata = new CommonMetadata<CommonEntityMetadata>(typeof(TestPatient).Assembly);
            metadata.FillEntities();
            return metadata;
        }

        [Fact]
        public void FillEntities_ReadsTableNamesAndFieldFlags()
        {
            var patient = Metadata["TestPatient"];
            EntityMetadataField Field(string name) => patient.Fields.Single(f => f.Name == name);

            Assert.Equal(("TestPatient", "TestPatient"), (patient.TableName, patient.TypeName));
            // Lookup by table name returns the same object as lookup by type name.
            Assert.Same(Metadata["TestClinic"], Metadata["Clinics"]);
            Assert.Equal("Resource", Metadata["Resource"].TableName);
            // An unknown name returns null rather than throwing.
            Assert.Null(Metadata["NoSuchEntity"]);
            Assert.All(patient.Fields, f => Assert.True(f.Active));

            var phone = Field("Phone");
            Assert.Equal((true, true, true, DataValidator.ValidationType.Phone), (phone.Required, phone.RequiredInEntity, phone.Importable, phone.ValidationType));
            // Secret is computed and encrypted but not shown encrypted; its _Encrypted companion,
            // asserted below, carries the presentation flag.
            Assert.Equal((true, true, false), (Field("Secret").Computed, Field("Secret").Encrypted, Field("Secret").EncryptPresentation));
            Assert.True(Field("Secret_Encrypted").EncryptPresentation);
            Assert.Equal((true, true, false), (Field("ID").AuditSkip, Field("ID").InBaseEntity, Field("Phone").InBaseEntity));
            Assert.True(Field("ClinicID").ParentID);
            Assert.Equal((true, true), (Field("Label").AuditForce, Field("Label").Computed));
            Assert.Equal("JsonComparator", Field("Details").AuditComparatorType);
            Assert.Equal((true, true), (Field("Revision").AuditSystem, Field("Revision").AuditSkip));
            // The audit value rule names a field and the enum value it applies on; the enum is
            // boxed so the tuple comparison matches.
            Assert.Equal(("Kind", (object)TestPatient.EnmKind.None), (Field("Remark").AuditValue.OnField, (object)Field("Remark").AuditValue.OnValue));
            Assert.Equal(typeof(System.DateTime?), Field("BirthDate").FieldBaseType);
        }

        [Fact]
        public void CopyFrom_CopiesFieldsIntoANewList()
        {
            var copy = new CommonEntityMetadata();
            copy.CopyFrom(Metadata["TestPatient"]);
            // Changing a field on the copy is used to show that field objects are copied too: the
            // original's first field stays active.
            copy.Fields[0].Active = false;

            Assert.Equal("TestPatient", copy.TableName);
            Assert.Equal(Metadata["TestPatient"].Fields.Select(f => f.Name), copy.Fields.Select(f => f.Name));
            Assert.True(Metadata["TestPatient"].Fields[0].Active);

            // Copying from null leaves an empty field list rather than throwing.
            copy.CopyFrom(null);
            Assert.Empty(copy.Fields);
        }

        [Fact]
        public void Service_ReadsPerSubjectMetadataThroughTheCache_AndMergesSubjects()
        {
            var service = TestMetadataService.Instance;
            var resource = new Resource { ID = 301 };
            bool PhoneActive(List<int> subjects) => service.GetEntityMetadata(resource, "TestPatient", subjects).Fields.Single(f => f.Name == "Phone").Active;

            Assert.Equal("TestPatient", service.GetEntityMetadata<TestPatient>().TableName);
            Assert.Same(service.GetEntityMetadata("Clinics"), service.GetEntityMetadata<TestClinic>());

            // Loads is read first, so only loads caused by this test are counted, whatever other
            // tests did to the shared instance.
            int loads = service.Loads;
            Assert.Null(service.GetEntityMetadata(resource, "NoSuchEntity", new List<int> { 0 }));
            Assert.False(PhoneActive(new List<int> { 5 }));
            Assert.True(PhoneActive(new List<int> { 7 }));
            // With subjects 5 and 7 together Phone is active, so a field inactive for one subject
            // but active for another comes out active in the merged result.
            Assert.True(PhoneActive(new List<int> { 5, 7 }));
            Assert.False(service.GetEntityMetadata<TestPatient>(resource, 5).Fields.Single(f => f.Name == "Phone").Active);
            // An empty subject list gives null, not the all-subjects metadata.
            Assert.Null(service.GetEntityMetadata(resource, "TestPatient", new List<int>()));
            // Every read above for resource 301 was served from one load, so the count rose by
            // exactly one.
            Assert.Equal(loads + 1, service.Loads);

            var before = service.GetEntityMetadata<TestPatient>(resource, 5);
            // Dropping the cache key for the resource forces a rebuild: the next read gets a new
            // object and the load count rises again.
            DrMemoryCache.Default.Broadcast_DropCachedData(resource.ID, TestMetadataService.CacheKey, null);
            Assert.NotSame(before, service.GetEntityMetadata<TestPatient>(resource, 5));
            Assert.Equal(loads + 2, service.Loads);
        }
    }
}
