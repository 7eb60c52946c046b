/*
 * Lives in a database scene and, on Awake, initializes its database asset and optionally marks the
 * scene persistent. It then announces itself through a static event, which GameDatabaseLoader uses
 * to mark the database loaded.
 */
using ELLEDEX.Database;
using ELLEDEX.SceneManagement;
using UnityEngine;

/// <summary>
/// Stores the runtime-version of a scriptable object and its content.
/// </summary>
public class GameDatabaseInitializer : MonoBehaviour
{
    public delegate void DatabaseInitializerLoadedEvent(GameDatabaseInitializer _databaseInitializer);
    public static event DatabaseInitializerLoadedEvent OnDatabaseInitializerLoaded;

    [SerializeField]
    private ScriptableObjectDatabase m_databaseSO;
    internal ScriptableObjectDatabase DatabaseSO { get { return m_databaseSO; } }

    [SerializeField]
    private bool m_bPersistent;

    private void Awake()
    {
        // With no asset assigned, no event is raised and the database never counts as loaded.
        if (m_databaseSO != null)
        {
            m_databaseSO.Initialize();

            if (m_bPersistent)
            {
                UnitySceneManager.AddPersistentScene(gameObject.scene);
            }

            OnDatabaseInitializerLoaded?.Invoke(this);
        }
    }
}
