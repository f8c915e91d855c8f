using System;
using System.ComponentModel;

namespace PriroRo.Organizer.UserControls
{
    /// <summary>
    /// Provides data to the ProgressDialog's Completed event and the enclosing
    /// Execute method.
    /// </summary>
    public class ProgressDialogResult
    {       
        /// <summary>
        /// Gets the value return via the DialogResult property.  Will be null if 
        /// the Error or Cancelled property returns non-null/true values.
        /// </summary>
        public object Result { get; private set; }

        /// <summary>
        /// Gets a value indicating if the user cancelled the operation
        /// </summary>
        public bool Cancelled { get; private set; }

        /// <summary>
        /// Gets a value indicating exception if the progress dialog 
        /// operation failed with an exception.
        /// </summary>
        public Exception Error { get; private set; }
        /// <summary>
        /// This is true only when an exception was captured, so a cancelled run reports false here.
        /// </summary>
        public bool OperationFailed
        {
            get { return Error != null; }
        }

        /// <summary>
        /// Creates a new ProgressDialogResult based on a RunWorkerCompletedEventArgs
        /// object.
        /// </summary>
        /// <param name="e"></param>
        public ProgressDialogResult(
            RunWorkerCompletedEventArgs e)
        {
            // Cancellation is checked before the error, and each case returns early because
            // reading e.Result throws when the run was cancelled or failed. So exactly one of
            // Cancelled, Error or Result is set.
            if (e.Cancelled)
            {
                this.Cancelled = true;
                return;
            }

            if (e.Error != null)
            {
                this.Error = e.Error;
                return;
            }
           this.Result = e.Result; 
        }
    }
}
