/*
 * A ScriptableObject asset that exposes its serialized guid as an IPromotionItem.
 */
using UnityEngine;

namespace ELLEDEX.SaveLoad
{
    public class PromotionItem : ScriptableObject, IPromotionItem
    {
        [SerializeField]
        private string m_strGuid;
        public string strGuid { get { return m_strGuid; } }
    }
}
