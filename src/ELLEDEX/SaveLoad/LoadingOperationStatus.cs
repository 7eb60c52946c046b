namespace ELLEDEX.SaveLoad
{
    /// <summary>
    /// Possible status of load/save operations.
    /// </summary>
    public enum LoadingOperationStatus
    {
        /// <summary>
        /// None is the default value and means the operation has not completed yet.
        /// </summary>
        None,
        Succeeded,
        Failed
    }
}
