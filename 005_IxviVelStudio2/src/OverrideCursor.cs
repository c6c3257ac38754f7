using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace IxviVelStudio2
{
    /// <summary>
    /// A stack-like cursor override: each instance registers its cursor, and on dispose the cursor
    /// of the most recently added remaining entry is restored.
    /// </summary>
    public class OverrideCursor : IDisposable
    {
        private readonly Guid _key;
        /// <summary>
        /// Shared by all instances; every access under the lock goes through Locker.
        /// </summary>
        private static readonly Dictionary<Guid, Cursor?> CursorHistory = new();
        private static readonly ReaderWriterLockSlim Locker = new();
        /// <summary>
        /// Keys in insertion order; kept in step with CursorHistory under Locker.
        /// </summary>
        private static readonly List<Guid> KeyOrder = new();

        public OverrideCursor(Cursor newCursor)
        {
            Locker.EnterWriteLock();
            try
            {
                //Put the new cursor into History
                _key = Guid.NewGuid();
                CursorHistory.Add(_key, newCursor);
                KeyOrder.Add(_key);
            }
            finally
            {
                Locker.ExitWriteLock();
            }           

            // Skips the dispatcher round trip when the cursor is already showing.
            if (Mouse.OverrideCursor != newCursor)
            {
                SetCursor(newCursor);
            }
        }

        public void Dispose()
        {
            // This count is read outside the lock, so it only decides whether the removal is
            // attempted.
            if (CursorHistory.Count > 0)
            {
                Locker.EnterWriteLock();
                try
                {
                    //Remove this cursor from the history
                    CursorHistory.Remove(_key);
                    KeyOrder.Remove(_key);
                }
                finally
                {
                    Locker.ExitWriteLock();
                }
            }

            //Set the cursor to the previous one unless there are no held cursors
            bool apply = false;
            Cursor? target = null;
            Locker.EnterReadLock();
            try
            {
                if (CursorHistory.Count > 0)
                {
                    // KeyOrder keeps insertion order, so its last key is the newest remaining entry.
                    var lastValue = CursorHistory[KeyOrder[KeyOrder.Count - 1]];
                    if (Mouse.OverrideCursor != lastValue)
                    {
                        target = lastValue;
                        apply = true;
                    }
                    
                }
                else
                {
                    // Clear overridden cursor.
                    apply = true;
                }
            }
            finally
            {
                Locker.ExitReadLock();
            }

            if (apply)
            {
                SetCursor(target);
            }
        }

        private void SetCursor(Cursor? newCursor)
        {
            if (Application.Current != null)
            {
                // Invoke blocks until the UI thread has applied the cursor; it runs with no lock
                // held.
                Application.Current.Dispatcher.Invoke(() => { Mouse.OverrideCursor = newCursor; });
            }
            else
            {
                Mouse.OverrideCursor = newCursor;
            }
        }
    }
}
