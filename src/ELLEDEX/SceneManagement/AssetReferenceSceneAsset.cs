/*
 * Serializable scene reference that holds only the scene name used for loading and unloading.
 */
using System;
using UnityEngine;

namespace ELLEDEX.SceneManagement
{
    [Serializable]
    public class AssetReferenceSceneAsset
    {
        [SerializeField]
        private string m_strSceneName;
        public string strSceneName { get { return m_strSceneName; } }
    }
}
