/*
 * Tracks which promotion containers have been redeemed and which promotion items they unlocked.
 * Redeemed container guids come from the game settings save. The unlocked item set lives only in
 * memory and is rebuilt at construction by loading the promotion container database and replaying
 * each redeemed container. UnlockPromotionCode looks a code up in that database, loading it if
 * needed, then records a new redemption, unlocks its items, saves the guid list and reports the
 * outcome through a callback.
 */
using WelroRix.Unity;
using ELLEDEX.Database;
using ELLEDEX.SaveLoad;
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class PromotionItemUnlocker
{
    /// <summary>
    /// Result handed to the UnlockPromotionCode callback; the title is filled only for a newly
    /// redeemed valid code.
    /// </summary>
    public struct PromotionItemUnlockData
    {
        public bool m_bAlreadyUnlocked;
        public bool m_bValidCode;
        public string m_strContainerTitle;

        public PromotionItemUnlockData(bool _bAlreadyUnlocked, bool _bValidCode, string _strContainerTitle)
        {
            this.m_bAlreadyUnlocked = _bAlreadyUnlocked;
            this.m_bValidCode = _bValidCode;
            this.m_strContainerTitle = _strContainerTitle;
        }
    }

    /// <summary>
    /// Holds the unlocked promotion code guids
    /// </summary>
    private List<string> m_liRedeemedPromotionContainerGUIDs;

    /// <summary>
    /// Guids of unlocked promotion items; the set is created on the first unlock, so null means
    /// none.
    /// </summary>
    private HashSet<string> m_hashUnlockedPromotionItems;

    public PromotionItemUnlocker()
    {
        // Falls back to an empty list when nothing is saved under the key.
        m_liRedeemedPromotionContainerGUIDs = WelroRix.Singletons.MonoBehaviourSingleton<SaveLoadManager>.Instance.LoadGameSettingsDataWithKey<List<string>>(SaveLoadManager.c_strUnlockedPromotionContainerGUIDs, new List<string>());
        Initialize();
    }

    private void Initialize()
    {
        // Nothing redeemed means there are no items to unlock, so the database is not loaded at
        // all.
        if (m_liRedeemedPromotionContainerGUIDs.Count == 0)
        {
            return;
        }

        GameDatabaseLoader.LoadDatabase(ScriptableObjectDatabaseType.PromotionItemContainers, (ScriptableObjectDatabase _databaseSO) =>
        {
            DebugHelper.Log("Initializing Promotional Items", LogPrefix.SaveLoad);

            foreach (string strRedeemedCodeGuid in m_liRedeemedPromotionContainerGUIDs)
            {
                PromotionItemContainer promotionItemContainer = GetPromotionItemContainerWithGuid(_databaseSO, strRedeemedCodeGuid);
                DebugHelper.Log("Loading Promo code " + promotionItemContainer.strContainerCode + " with guid " + strRedeemedCodeGuid + ".", LogPrefix.SaveLoad);

                foreach (IPromotionItem promotionItem in promotionItemContainer.arPromotionItems)
                {
                    UnlockIPromotionItem(promotionItem);
                }
            }

            // With false, nothing is written, since the list was not changed here.
            TrySaveCodes(false);
            // The database was loaded only for this replay and is released once it ends.
            UnloadDatabase();
        });
    }

    public void UnlockPromotionCode(string _strCode, Action<PromotionItemUnlockData> _callback)
    {
        // Runs synchronously if the database is already loaded, otherwise when GameDatabaseLoader
        // reports the load.
        GameDatabaseLoader.DatabaseLoadedEvent onDatabaseLoaded = (ScriptableObjectDatabase _databaseSO) =>
        {
            // Codes must match exactly, and stored codes are upper-cased in the editor, so "promo"
            // does not match a container whose code is "PROMO".
            PromotionItemContainer promotionItemContainer = GetPromotionItemContainerWithCode(_databaseSO, _strCode);
            bool bIsCodeAlreadyUnlocked = promotionItemContainer == null ? false : bIsPromotionCodeUnlocked(promotionItemContainer.strGuid);
            // Outcomes: an unknown code gives (false, false, empty); an already redeemed code
            // gives (true, true, empty) and returns early; a new valid code continues below and
            // gets a title.
            PromotionItemUnlockData unlockData = new PromotionItemUnlockData(bIsCodeAlreadyUnlocked, promotionItemContainer != null, string.Empty);

            if (unlockData.m_bAlreadyUnlocked)
            {
                _callback.Invoke(unlockData);
                return;
            }

            if (unlockData.m_bValidCode)
            {
                AddRedeemedPromotionCode(promotionItemContainer.strGuid, _strCode);
                unlockData.m_strContainerTitle = promotionItemContainer.strContainerTitle;

                foreach (IPromotionItem promotionItem in promotionItemContainer.arPromotionItems)
                {
                    if (!bIsPromotionItemUnlocked(promotionItem.strGuid))
                    {
                        UnlockIPromotionItem(promotionItem);
                    }
                }
            }

            // Saves to storage only for a new valid redemption; an unknown code writes nothing.
            TrySaveCodes(unlockData.m_bValidCode);
            _callback?.Invoke(unlockData);
        };

        // Neither path unloads the database afterwards; callers release it with UnloadDatabase.
        ScriptableObjectDatabase databaseSO = GameDatabaseLoader.GetLoadedDatabase(ScriptableObjectDatabaseType.PromotionItemContainers);
        if (databaseSO == null)
        {
            GameDatabaseLoader.LoadDatabase(ScriptableObjectDatabaseType.PromotionItemContainers, onDatabaseLoaded);
            return;
        }

        onDatabaseLoaded(databaseSO);
    }

    private void AddRedeemedPromotionCode(string _strGuid, string _strCode)
    {
        // Keeps the saved list free of repeated guids.
        if (m_liRedeemedPromotionContainerGUIDs.Contains(_strGuid))
        {
            return;
        }

        m_liRedeemedPromotionContainerGUIDs.Add(_strGuid);
        DebugHelper.Log("PromotionCode " + _strCode + " was unlocked", LogPrefix.SaveLoad);
    }

    private void TrySaveCodes(bool _bSaveToStorage)
    {
        if (_bSaveToStorage)
        {
            SaveLoadManager.SaveGameSettingValue(SaveLoadManager.c_strUnlockedPromotionContainerGUIDs, m_liRedeemedPromotionContainerGUIDs);
            SaveLoadManager.SaveGameSettingsToStorage();
        }
    }

    public void UnloadDatabase()
    {
        GameDatabaseLoader.UnloadDatabase(ScriptableObjectDatabaseType.PromotionItemContainers);
    }

    private PromotionItemContainer GetPromotionItemContainerWithCode(ScriptableObjectDatabase _databaseSO, string _strCode)
    {
        PromotionItemContainer promotionItemContainer;
        // Linear scan resolving each cached reference in turn; if two containers share a code, the
        // first in cache order wins.
        for (int i = 0; i < _databaseSO.CachedReferences.Count; i++)
        {
            if (_databaseSO.bTryGetScriptableObject<PromotionItemContainer>(_databaseSO.CachedReferences[i].strGuid, out promotionItemContainer)
                && promotionItemContainer.strContainerCode == _strCode)
            {
                return promotionItemContainer;
            }
        }

        return null;
    }

    private PromotionItemContainer GetPromotionItemContainerWithGuid(ScriptableObjectDatabase _databaseSO, string _strGuid)
    {
        PromotionItemContainer promotionItemContainer;
        for (int i = 0; i < _databaseSO.CachedReferences.Count; i++)
        {
            // The guid is compared before resolving, so only the matching reference is resolved as
            // a container.
            if (_strGuid == _databaseSO.CachedReferences[i].strGuid
                && _databaseSO.bTryGetScriptableObject<PromotionItemContainer>(_databaseSO.CachedReferences[i].strGuid, out promotionItemContainer))
            {
                return promotionItemContainer;
            }
        }

        return null;
    }

    /// <summary>
    /// Checks the container guid against the stored guids of redeemed promotion containers.
    /// </summary>
    public bool bIsPromotionCodeUnlocked(string _strContainerGuid)
    {
        return m_liRedeemedPromotionContainerGUIDs.Contains(_strContainerGuid);
    }

    private void UnlockIPromotionItem(IPromotionItem _iPromotionItem)
    {
        if (m_hashUnlockedPromotionItems == null)
        {
            m_hashUnlockedPromotionItems = new HashSet<string>();
        }

        m_hashUnlockedPromotionItems.Add(_iPromotionItem.strGuid);
    }

    public bool bIsPromotionItemUnlocked(string _strGuid)
    {
        if (m_hashUnlockedPromotionItems == null)
        {
            // Before any unlock the set does not exist, which counts as nothing unlocked.
            return false;
        }

        return m_hashUnlockedPromotionItems.Contains(_strGuid);
    }
}
