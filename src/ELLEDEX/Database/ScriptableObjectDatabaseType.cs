/*
 * Names the content types a ScriptableObjectDatabase can be tagged with.
 */
namespace ELLEDEX.Database
{
    public enum ScriptableObjectDatabaseType
    {
        AppSettings,
        Item,
        PromotionItemContainers
    }
}
