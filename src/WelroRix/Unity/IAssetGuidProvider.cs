namespace WelroRix.Unity
{
    /// <summary>
    /// An asset whose guid is given to it at runtime by the database that holds it.
    /// </summary>
    public interface IAssetGuidProvider
    {
        string strGuid { get; set; }
    }
}
