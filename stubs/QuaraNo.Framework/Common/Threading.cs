// Replacement of part of the maker's framework (QuaraNo.Common.Threading): keyed locks and serialised execution.
namespace QuaraNo.Common.Threading;

/// <summary>A lock per key within the domain TOwner.</summary>
public interface ILock<TOwner, TKey>
{
    /// <summary>Runs the action while holding the lock for key; returns without running it when the lock isn't got within the default wait.</summary>
    void DefaultWaitForLock(TKey key, Action<CancellationToken> action);
}

/// <summary>Keyed lock shared by every instance with the same TOwner and TKey.</summary>
public class KeyedLock<TOwner, TKey> : ILock<TOwner, TKey>
{
    private sealed class Entry
    {
        public readonly SemaphoreSlim Semaphore = new(1, 1);
        public int Users;
    }

    private static readonly Dictionary<TKey, Entry> Locks = new();
    private readonly TimeSpan _defaultWait;

    public KeyedLock(TimeSpan? defaultWait = null)
    {
        _defaultWait = defaultWait ?? TimeSpan.FromSeconds(10);
    }

    public void DefaultWaitForLock(TKey key, Action<CancellationToken> action)
    {
        Entry entry;
        lock (Locks)
        {
            if (!Locks.TryGetValue(key, out entry))
            {
                Locks[key] = entry = new Entry();
            }
            entry.Users++;
        }
        try
        {
            if (!entry.Semaphore.Wait(_defaultWait))
            {
                return;
            }
            try
            {
                action(CancellationToken.None);
            }
            finally
            {
                entry.Semaphore.Release();
            }
        }
        finally
        {
            lock (Locks)
            {
                if (--entry.Users == 0)
                {
                    Locks.Remove(key);
                }
            }
        }
    }
}

/// <summary>Runs one action at a time.</summary>
public class Interlocker
{
    private readonly object _sync = new();

    public void Execute(Action action)
    {
        lock (_sync)
        {
            action();
        }
    }
}
