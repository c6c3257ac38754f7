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

        public OverrideCursor(Cursor newCursor)
        {
            Locker.EnterWriteLock();
            try
            {
                //Put the new cursor into History
                _key = Guid.NewGuid();
                CursorHistory.Add(_key, newCursor);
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
                }
                finally
                {
                    Locker.ExitWriteLock();
                }
            }

            //Set the cursor to the previous one unless there are no held cursors
            Locker.EnterReadLock();
            try
            {
                if (CursorHistory.Count > 0)
                {
                    // Last() follows the dictionary's enumeration order, which the code relies on
                    // to reflect insertion order.
                    var lastValue = CursorHistory.Last().Value;
                    if (Mouse.OverrideCursor != lastValue)
                    {
                        SetCursor(lastValue);
                    }
                    
                }
                else
                {
                    // Clear overridden cursor.
                    SetCursor(null);
                }
            }
            finally
            {
                Locker.ExitReadLock();
            }
        }

        private void SetCursor(Cursor? newCursor)
        {
            if (Application.Current != null)
            {
                // Invoke blocks until the UI thread has applied the cursor, and it runs while the
                // read lock is held.
                Application.Current.Dispatcher.Invoke(() => { Mouse.OverrideCursor = newCursor; });
            }
            else
            {
                Mouse.OverrideCursor = newCursor;
            }
        }
    }
}
