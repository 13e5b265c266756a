/*
 * Holds one Windows Forms synchronization context for the library, installs it on threads that
 * have none, and posts callbacks to it.
 */
using System.Windows.Forms;
using System.Threading;

namespace Elnerex.Wildcat.RestClient
{
    static class RestSyncronizationContext
    {
        /// <summary>
        /// Created when the class is first used. A Windows Forms context posts to the thread it was
        /// created on, so that thread must run a message loop for posted callbacks to run.
        /// </summary>
        private static readonly WindowsFormsSynchronizationContext _synchronizationContext = new WindowsFormsSynchronizationContext();

        public static bool VerifyCurrentSynchronizationContext()
        {
            return IsCorrectContext(SynchronizationContext.Current);
        }

        public static void DisposeSynchronizationContext()
        {
            if (_synchronizationContext != null)
            {
                _synchronizationContext.Dispose();
            }   
        }

        public static void SetSynchronizationContext()
        {
            // Any existing Windows Forms context is left in place, even if it is a different
            // instance.
            if(!IsCorrectContext(SynchronizationContext.Current))
            {
                SynchronizationContext.SetSynchronizationContext(_synchronizationContext);
            }
        }

        public static void Post(SendOrPostCallback callback, object state = null)
        {
            // Returns at once; the callback runs later on the context's thread.
            _synchronizationContext.Post(callback, state);
        }

        private static bool IsCorrectContext(SynchronizationContext context)
        {
            return context is WindowsFormsSynchronizationContext;
        }
    }
}
