namespace NationalInstruments.Tdms.Internal
{
    using System.Collections.Generic;

    /// <summary>
    /// Named, counted lock objects: every caller that acquires a name gets the same object to lock
    /// on until the last holder releases it. A null name is one name of its own.
    /// </summary>
    internal static class ResourceLocks
    {
        private sealed class Entry
        {
            public int Count;
        }

        private static readonly Dictionary<string, Entry> locks = new Dictionary<string, Entry>();

        internal static object Acquire(string name)
        {
            lock (locks)
            {
                Entry entry;
                if (!locks.TryGetValue(name ?? string.Empty, out entry))
                {
                    entry = new Entry();
                    locks.Add(name ?? string.Empty, entry);
                }
                entry.Count++;
                return entry;
            }
        }

        internal static void Release(string name)
        {
            lock (locks)
            {
                Entry entry;
                if (locks.TryGetValue(name ?? string.Empty, out entry) && --entry.Count == 0)
                {
                    locks.Remove(name ?? string.Empty);
                }
            }
        }

        // The callers name the same two operations in several ways.
        internal static object Lock(string name) { return Acquire(name); }
        internal static object GetLock(string name) { return Acquire(name); }
        internal static object AcquireLock(string name) { return Acquire(name); }
        internal static object GetLockObject(string name) { return Acquire(name); }
        internal static object GetLockObjectFor(string name) { return Acquire(name); }
        internal static object GetLockForObject(string name) { return Acquire(name); }
        internal static object GetLockingObject(string name) { return Acquire(name); }
        internal static void Unlock(string name) { Release(name); }
        internal static void ReleaseLock(string name) { Release(name); }
        internal static void ReleaseLockObject(string name) { Release(name); }
        internal static void UnlockOnObject(string name) { Release(name); }
        internal static void ReleaseLockingObject(string name) { Release(name); }
    }
}
