using System;

namespace Utilities
{
    /// <summary>
    /// Receives the exception of a command that was fired without being awaited.
    /// </summary>
    public interface IErrorHandler
    {
        void HandleError(Exception ex);
    }
}
