/*
 * Serves entity metadata at two levels: one global set built from an assembly, and per-resource
 * dictionaries keyed by subject ID that are held in DrMemoryCache. A subclass calls Init once with
 * the assembly and cache key, then Initialization to register with the cache and build the global
 * set. Subject lookups read the cached dictionary and pass subject-specific building to the
 * abstract GetPrivateEntityMetadata overload. Several subjects are merged by making a field active
 * if any of them has it active.
 */
using DordaTec.Common.Entities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DordaTec.Common.Service
{
    public abstract class CommonEntityMetadataService<EMD, MD> : IDrMemoryCacheHolder
        where EMD : CommonEntityMetadata, new()
        where MD : CommonMetadata<EMD>, new()
    {
        /// <summary>
        /// Subject ID 0 stands for all subjects; its entry is created by LoadMetadata and filled
        /// lazily from the global set.
        /// </summary>
        protected const int keyAllSubjects = 0;

        private static object _locker = new Object();
        /// <summary>
        /// These static fields are shared by every instance with the same EMD and MD, while each
        /// distinct pair of type arguments has its own copies.
        /// </summary>
        private static MD _entitiesMetadata = default(MD);
        private static Assembly _sourceAssembly = null;
        private static string _memoryCacheKey = null;
        private ConcurrentDictionary<int, MD> _metadataPerSubject = null;

        protected abstract EMD GetPrivateEntityMetadata(Resource resource, String TypeName, int SubjectID, bool lAddMetadata, EMD ret, MD metadata);

        protected MD EntitiesMetadata
        {
            get { return _entitiesMetadata; }
        }

        protected ConcurrentDictionary<int, MD> GetMetadataPerSubject(Resource resource)
        {
            return DrMemoryCache.Default.GetCachedData(resource, _memoryCacheKey) as ConcurrentDictionary<int, MD>;
        }

        protected static void Init(Assembly sourceAssembly, string memoryCacheKey)
        {
            AssignParameters(sourceAssembly, memoryCacheKey);
        }
        /// <summary>
        /// Needs Init to have run first: it registers under _memoryCacheKey and builds the global
        /// set from _sourceAssembly, replacing any earlier global set.
        /// </summary>
        protected void Initialization()
        {
            DrMemoryCache.Default.Register(this, _memoryCacheKey);
            _entitiesMetadata = new MD();
            _entitiesMetadata.Init(_sourceAssembly);
            _entitiesMetadata.FillEntities();
        }

        protected static void AssignParameters(Assembly sourceAssembly, string memoryCacheKey)
        {
            // A second Init for the same type arguments throws, and the first call's assembly and
            // key stay in force.
            if (CommonEntityMetadataService<EMD, MD>._sourceAssembly != null)
                throw new DordaTecException("Singelton CommonEntityMetadataService already initialized");

            _sourceAssembly = sourceAssembly;
            _memoryCacheKey = memoryCacheKey;
        }

        public EMD GetEntityMetadata<BE>() where BE : BaseEntity
        {
            try
            {
                // Looks up by the simple type name, so entity types with the same name in
                // different namespaces share one entry.
                return EntitiesMetadata[typeof(BE).Name];
            }
            catch (Exception ex)
            {
                Logger.ExceptionLog<CommonEntityMetadataService<EMD, MD>>(ex, 394000);
                throw;
            }
        }

        public EMD GetEntityMetadata(String TypeName)
        {
            try
            {
                return EntitiesMetadata[TypeName];
            }
            catch (Exception ex)
            {
                Logger.ExceptionLog<CommonEntityMetadataService<EMD, MD>>(ex, 394001);
                throw;
            }
        }

        public EMD GetEntityMetadata<BE>(Resource resource, int SubjectID) where BE : BaseEntity
        {
            try
            {
                return GetPrivateEntityMetadata(resource, typeof(BE).Name, SubjectID);
            }
            catch (Exception ex)
            {
                Logger.ExceptionLog<CommonEntityMetadataService<EMD, MD>>(ex, 394002);
                throw;
            }
        }

        public EMD GetEntityMetadata(Resource resource, String TypeName, List<int> SubjectsIDs)
        {
            if (SubjectsIDs == null)
                throw new ArgumentNullException(nameof(SubjectsIDs));

            // No subjects gives default(EMD), and one subject is returned directly, without a copy
            // and outside the logging catch.
            if (SubjectsIDs.Count < 1)
            {
                return default(EMD);
            }
            else if (SubjectsIDs.Count == 1)
            {
                return GetPrivateEntityMetadata(resource, TypeName, SubjectsIDs[0]);
            }

            try
            {
                // The first subject's metadata is copied with CopyFrom into a new object, which
                // then takes the merge. Later subjects can only switch fields on: a field inactive
                // for subject 5 and active for subject 7 ends up active. Each later subject must
                // have every field name of the first, otherwise FirstOrDefault gives null and the
                // lookup throws.
                EMD retEMD = new EMD();
                retEMD.CopyFrom(GetPrivateEntityMetadata(resource, TypeName, SubjectsIDs[0]));

                for (int i = 1; i < SubjectsIDs.Count; i++)
                {
                    EMD mdSecond = GetPrivateEntityMetadata(resource, TypeName, SubjectsIDs[i]);
                    retEMD.Fields.ForEach((f) =>
                    {
                        f.Active |= mdSecond.Fields.FirstOrDefault((ff) => ff.Name == f.Name).Active;
                    });
                }

                return retEMD;
            }
            catch (Exception ex)
            {
                Logger.ExceptionLog<CommonEntityMetadataService<EMD, MD>>(ex, 394003);
                throw;
            }
        }

        public EMD GetEntityMetadata<BE>(Resource resource, List<int> SubjectsIDs) where BE : BaseEntity
        {
            try
            {
                return GetEntityMetadata(resource, typeof(BE).Name, SubjectsIDs);
            }
            catch (Exception ex)
            {
                Logger.ExceptionLog<CommonEntityMetadataService<EMD, MD>>(ex, 394004);
                throw;
            }
        }

        public virtual ConcurrentDictionary<int, MD> LoadMetadata(Resource resource)
        {
            // A new cache entry holds only the all-subjects key, with metadata set up from the
            // assembly; no other subject keys are created here.
            ConcurrentDictionary<int, MD> metadata = new ConcurrentDictionary<int, MD>();
            MD emd = new MD();
            emd.Init(_sourceAssembly);
            metadata.TryAdd(keyAllSubjects, emd);

            return metadata;
        }

        /// <summary>
        /// Whatever key and parameters are asked for, this builds a fresh dictionary through
        /// LoadMetadata and leaves the lifetime untouched.
        /// </summary>
        public object LoadData(Resource resource, string key, object prms, ref int? refTimeLifeinSeconds)
        {
            return LoadMetadata(resource);
        }

        public void DisposeCachedData(int resourceID, string key, object prms)
        {
            // Replaces the cached dictionary for this resource and key with null, with a lifetime
            // value of 10 * 60 = 600, and drops the instance field.
            DrMemoryCache.Default.SetCachedData(resourceID, _memoryCacheKey, null, 10 * 60);
            _metadataPerSubject = null;
        }

        #region Private

        protected EMD GetPrivateEntityMetadata(Resource resource, String TypeName, int SubjectID)
        {
            EMD ret = default(EMD);
            MD metadata = default(MD);
            bool lAddMetadata = false;

            // The per-resource dictionary must already be in the cache, because a null result here
            // throws NullReferenceException. A missing subject gets a fresh, unfilled MD, and
            // lAddMetadata tells the subclass it is not yet in the dictionary. A missing
            // all-subjects entry is an error.
            if (!GetMetadataPerSubject(resource).TryGetValue(SubjectID, out metadata))
            {
                if (SubjectID == keyAllSubjects)
                {
                    throw new DordaTecException("Undefined error, can't get metadata for all subjects");
                }

                metadata = new MD();
                metadata.Init(_sourceAssembly);
                lAddMetadata = true;
            }

            ret = metadata[TypeName];

            // relation between all subjects and specific subject
            if (SubjectID == keyAllSubjects)
            {
                // The all-subjects entry is filled lazily from the global metadata the first time
                // a known type is asked for.
                if (ret == null)
                {
                    ret = EntitiesMetadata[TypeName];
                    if (ret != null)
                        metadata[TypeName] = ret;
                }
                return ret;
            }

            // Subject-specific lookups go to the subclass along with the entry found so far and
            // the dictionary it came from.
            return GetPrivateEntityMetadata(resource, TypeName, SubjectID, lAddMetadata, ret, metadata);
        }

        #endregion
    }
}
