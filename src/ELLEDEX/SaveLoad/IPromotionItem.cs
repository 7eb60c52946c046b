namespace ELLEDEX.SaveLoad
{
    /// <summary>
    /// An item that a promotion code unlocks, known by its guid.
    /// </summary>
    public interface IPromotionItem
    {
        string strGuid { get; }
    }
}
