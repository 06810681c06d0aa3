using System;

namespace Matrix
{
    /// <summary>
    /// Generic exceptionargs class.
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a new instance of the ExceptionEventArgs class.
        /// </summary>
        /// <param name="ex">The exception that happend and should be passed.</param>
        public ExceptionEventArgs(Exception ex)
        {
            // The exception may be null; nothing here checks it.
            Exception = ex;
        }

        /// <summary>
        /// The exception.
        /// </summary>
        public Exception Exception { get; set; }
    }
}
