/*
 * Maps guids to ScriptableObjects of one content type, built from a serialized list of guid and
 * asset pairs. Initialize must run before any lookup: it fills the dictionary and writes each guid
 * into the assets that implement IAssetGuidProvider. bTryGetScriptableObject then reads only that
 * dictionary, never the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WelroRix.Unity;

namespace ELLEDEX.Database
{
    /// <summary>
    /// Holds the ScriptableObjects of one content type, each under its guid.
    /// </summary>
    public class ScriptableObjectDatabase : ScriptableObject
    {
        [Serializable]
        public class ScriptableObjectReference
        {
            [SerializeField]
            private string m_strGuid;
            public string strGuid { get { return m_strGuid; } }

            [SerializeField]
            private ScriptableObject m_scriptableObject;
            public ScriptableObject ScriptableObject { get { return m_scriptableObject; } }
        }

        [SerializeField]
        private ScriptableObjectDatabaseType m_eDatabaseType;
        public ScriptableObjectDatabaseType eDatabaseType { get { return m_eDatabaseType; } }

        [SerializeField]
        private List<ScriptableObjectReference> m_liCachedReferences = new List<ScriptableObjectReference>();
        public List<ScriptableObjectReference> CachedReferences { get { return m_liCachedReferences; } }

        /// <summary>
        /// Null until Initialize runs, so a lookup made before it throws a NullReferenceException.
        /// </summary>
        private Dictionary<string, ScriptableObject> m_dictScriptableObjects;

        /// <summary>
        /// Builds the guid lookup and gives each asset that asks for it its guid.
        /// </summary>
        public void Initialize()
        {
            // Rebuilt on each call, so calling Initialize again drops entries that were removed
            // from the list.
            m_dictScriptableObjects = new Dictionary<string, ScriptableObject>();

            foreach (ScriptableObjectReference reference in m_liCachedReferences)
            {
                // Indexer assignment, so a repeated guid does not throw and its later entry wins.
                m_dictScriptableObjects[reference.strGuid] = reference.ScriptableObject;

                if (reference.ScriptableObject is IAssetGuidProvider guidProvider)
                {
                    guidProvider.strGuid = reference.strGuid;
                }
            }
        }

        public bool bTryGetScriptableObject<T>(string _strGuid, out T o_scriptableObject) where T : ScriptableObject
        {
            m_dictScriptableObjects.TryGetValue(_strGuid, out ScriptableObject scriptableObject);
            // A guid that holds an asset of another type gives null and false, the same as a
            // missing guid.
            o_scriptableObject = scriptableObject as T;

            return o_scriptableObject != null;
        }
    }
}
