using System;

namespace ELLEDEX.SaveLoad
{
    /// <summary>
    /// Interface defining the implementation of a load/save asynchronous operation.
    /// </summary>
    public interface ISaveLoadOperation
    {
        /// <summary>
        /// Stays None until the operation completes, then holds Succeeded or Failed.
        /// </summary>
        LoadingOperationStatus eStatus { get; }
        string strErrorMessage { get; }
        /// <summary>
        /// Must be called to begin the work; creating an operation does not start it.
        /// </summary>
        void Start();
    }

    /// <summary>
    /// Interface defining the implementation of a load/save asynchronous operation for a given type of object.
    /// </summary>
    public interface ISaveLoadOperation< TObject > : ISaveLoadOperation
    {
        /// <summary>
        /// If the loading operation is successful, this will contain the loaded object.
        /// </summary>
        TObject Result { get; }
        /// <summary>
        /// Raised at most once, with Result passed in; handlers added after completion are never
        /// called.
        /// </summary>
        event System.Action< TObject > OnCompleted;
    }
}
