using System;
using System.Windows;

namespace Utilities
{
    public static class UIThreadHelper
    {
        /// <summary>
        /// Runs the action on the WPF dispatcher's thread and returns when it has run.
        /// </summary>
        public static void RunOnUIThread(Action action)
        {
            Application.Current.Dispatcher.Invoke(action);
        }
    }
}
