namespace ELLEDEX.SaveLoad
{
    /// <summary>
    /// Implement this interface if you wish to listen to load/save events.
    /// </summary>
    public interface ICustomSerializationCallbackReceiver
    {
        /// <summary>
        /// Called once the data has been read back, so the receiver can rebuild state derived from
        /// the loaded fields.
        /// </summary>
        void OnAfterCustomDeserialize();
        void OnBeforeCustomSerialize();
    }
}
