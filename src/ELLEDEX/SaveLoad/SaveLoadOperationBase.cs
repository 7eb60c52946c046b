namespace ELLEDEX.SaveLoad
{
    /// <summary>
    /// Base class for load/save operations implementation.
    /// </summary>
    public abstract class SaveLoadOperationBase< TObject > : ISaveLoadOperation< TObject >
    {
        /// <summary>
        /// Current status of the operation.
        /// </summary>
        private LoadingOperationStatus m_eStatus;
        protected string m_strPath;
        /// <summary>
        /// Actual method starting the operation.
        /// </summary>
        protected abstract void Execute();

        /// <summary>
        /// Implementation the status interface member.
        /// </summary>
        public LoadingOperationStatus eStatus => m_eStatus;

        /// <summary>
        /// Is the operation done?
        /// </summary>
        public bool bIsDone => eStatus != LoadingOperationStatus.None;

        /// <summary>
        /// Object that was loaded.
        /// </summary>
        public TObject Result { get; private set; }

        /// <summary>
        /// Stores the error message when errors occur.
        /// </summary>
        public string strErrorMessage { get; private set; }

        /// <summary>
        /// Action triggered once the load/save operation is complete.
        /// </summary>
        public event System.Action< TObject > OnCompleted;

        /// <summary>
        /// The path is only stored here; nothing runs until Start is called.
        /// </summary>
        public SaveLoadOperationBase( string _strPath )
        {
            m_strPath = _strPath;
        }

        /// <summary>
        /// Starts the operation
        /// </summary>
        public void Start()
        {
            // Calling Start twice runs Execute twice; Complete ignores the second result.
            Execute();
        }


        /// <summary>
        /// Marks the current operation as completed
        /// </summary>
        /// <param name="_result"> Object that was loaded </param>
        /// <param name="_bSuccess"> Did the operation successfully complete?</param>
        public void Complete( TObject _result, bool _bSuccess, string _strErrorMessage = null )
        {
            // Only the first call counts, so a late or duplicate completion cannot overwrite the
            // result or the status.
            if( bIsDone )
                return;

            // Result is kept even on failure, so callers must check eStatus before trusting it.
            Result = _result;
            // Defaults to Failed so the status leaves None on every path through this method.
            m_eStatus = LoadingOperationStatus.Failed;


            if( _bSuccess )
                m_eStatus = LoadingOperationStatus.Succeeded;


            // The error message is kept only on failure; a message passed with success is dropped.
            if( !_bSuccess )
                strErrorMessage = _strErrorMessage;

            // Status and Result are set before handlers run, so a handler reading them sees the
            // final state.
            if( OnCompleted != null )
            {
                OnCompleted( Result );

                //Clear events that aren't needed.
                OnCompleted = null;
            }
        }

        public override string ToString()
        {
            // Returns the stored path so log output identifies which file the operation was for.
            return m_strPath;
        }
    }
}
