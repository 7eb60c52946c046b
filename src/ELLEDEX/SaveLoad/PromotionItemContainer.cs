/*
 * ScriptableObject asset describing one promotion: its display title, the redeemable code kept in
 * upper case, a guid, and the promotion items it grants.
 */
using WelroRix.Unity;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace ELLEDEX.SaveLoad
{
    public class PromotionItemContainer : SerializedScriptableObject, IAssetGuidProvider
    {
        [SerializeField]
        [TextArea]
        private string m_strContainerTitle;
        public string strContainerTitle { get { return m_strContainerTitle; } }

        [SerializeField]
        [OnValueChanged(nameof(OnContainerCodeChanged))]
        private string m_strContainerCode;
        public string strContainerCode { get { return m_strContainerCode; } }
        /// <summary>
        /// Keeps codes in upper case when edited, so a code typed in lower case still matches in
        /// GetPromotionItemContainerWithCode.
        /// </summary>
        private void OnContainerCodeChanged()
        {
            m_strContainerCode = m_strContainerCode.ToUpper();
        }

        /// <summary>
        /// PromotionItemUnlocker stores this guid to record that the container was redeemed.
        /// </summary>
        public string strGuid { get; set; }

        /// <summary>
        /// Odin serialization stores this interface-typed array, which Unity's own serializer does
        /// not handle.
        /// </summary>
        [OdinSerialize]
        private IPromotionItem[] m_arPromotionItems = new IPromotionItem[0];
        public IPromotionItem[] arPromotionItems { get { return m_arPromotionItems; } }
    }
}
