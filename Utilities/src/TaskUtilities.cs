using System;
using System.Threading.Tasks;

namespace Utilities
{
    public static class TaskUtilities
    {
        /// <summary>
        /// Awaits the task without blocking the caller; an exception goes to the handler instead of
        /// being lost or crashing the dispatcher.
        /// </summary>
        public static async void FireAndForgetSafeAsync(this Task task, IErrorHandler handler = null)
        {
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                handler?.HandleError(ex);
            }
        }
    }
}
