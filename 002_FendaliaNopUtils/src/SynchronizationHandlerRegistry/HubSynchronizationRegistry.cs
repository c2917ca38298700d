/*
 * Process-wide registry that routes synchronization messages by string key to registered async
 * handlers. Commands go through DispatchAsync, which runs each handler of the key in registration
 * order and carries on after a failing one. Queries go through DispatchQueryAsync, which returns
 * the first non-blank answer. The dictionaries are concurrent, each handler list is locked, and
 * dispatch works on a copy taken under the lock.
 */
using System.Collections.Concurrent;

namespace Fendalia.Nop.Utils.SynchronizationHandlerRegistry
{
    /// <summary>
    /// A command handler gets the entity id, a string payload and the service provider to resolve
    /// services from.
    /// </summary>
    public delegate Task SyncHandlerDelegate(int entityId, string data, IServiceProvider serviceProvider);
    /// <summary>
    /// For a query handler, a null, empty or whitespace result counts as no answer, and the next
    /// handler is tried.
    /// </summary>
    public delegate Task<string> SyncQueryHandlerDelegate(int entityId, string data, IServiceProvider serviceProvider);

    /// <summary>
    /// Registry managing synchronization handlers by key
    /// </summary>
    public static class HubSynchronizationRegistry
    {
        /// <summary>
        /// Each key maps to a list of handlers run in registration order. The lists are plain List
        /// instances; every method locks the list it uses, and the dispatches run over a copy of it.
        /// </summary>
        private static readonly ConcurrentDictionary<string, List<SyncHandlerDelegate>> _handlers = 
            new ConcurrentDictionary<string, List<SyncHandlerDelegate>>();

        private static readonly ConcurrentDictionary<string, List<SyncQueryHandlerDelegate>> _queryHandlers =
            new ConcurrentDictionary<string, List<SyncQueryHandlerDelegate>>();

        /// <summary>
        /// The first registration for a key creates its list, and later ones append under the
        /// list's lock. Registering the same delegate twice makes it run twice.
        /// </summary>
        public static void Register(string key, SyncHandlerDelegate handler)
        {
            _handlers.AddOrUpdate(key,
                _ => new List<SyncHandlerDelegate> { handler },
                (k, list) =>
                {
                    lock (list)
                    {
                        list.Add(handler);
                    }
                    return list;
                });
        }

        /// <summary>
        /// List.Remove drops one occurrence, matched by delegate equality, and an unknown key or
        /// handler is ignored. The key stays even when its list is empty, so a later dispatch finds
        /// the key, runs nothing and prints no "No handler" message.
        /// </summary>
        public static void Unregister(string key, SyncHandlerDelegate handler)
        {
            if (_handlers.TryGetValue(key, out var list))
            {
                lock (list)
                {
                    list.Remove(handler);
                }
            }
        }

        public static async Task DispatchAsync(string key, int entityId, string data, IServiceProvider serviceProvider)
        {
            if (_handlers.TryGetValue(key, out var handlerList))
            {
                SyncHandlerDelegate[] snapshot;
                lock (handlerList)
                {
                    // Copying under the lock lets handlers be added or removed, even by a running
                    // handler, without breaking this loop. Such changes take effect from the next
                    // dispatch.
                    snapshot = handlerList.ToArray();
                }
                foreach (var handler in snapshot)
                {
                    try
                    {
                        await handler(entityId, data, serviceProvider);
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are written to the console and swallowed, so a handler
                        // failure never reaches the caller and the next handler still runs.
                        Console.WriteLine($"Exception in handler for '{key}': {ex}");
                    }
                }
            }
            else
            {
                Console.WriteLine($"No handler registered for '{key}'");
            }
        }

        public static void RegisterQuery(string key, SyncQueryHandlerDelegate handler)
        {
            _queryHandlers.AddOrUpdate(key,
                _ => new List<SyncQueryHandlerDelegate> { handler },
                (k, list) =>
                {
                    lock (list)
                    {
                        list.Add(handler);
                    }
                    return list;
                });
        }

        public static void UnregisterQuery(string key, SyncQueryHandlerDelegate handler)
        {
            if (_queryHandlers.TryGetValue(key, out var list))
            {
                lock (list)
                {
                    list.Remove(handler);
                }
            }
        }

        public static async Task<string?> DispatchQueryAsync(string key, int entityId, string data, IServiceProvider serviceProvider)
        {
            if (_queryHandlers.TryGetValue(key, out var handlerList))
            {
                SyncQueryHandlerDelegate[] snapshot;
                lock (handlerList)
                {
                    snapshot = handlerList.ToArray();
                }
                foreach (var handler in snapshot)
                {
                    try
                    {
                        // Handlers run one at a time until one answers. For results "", an
                        // exception, then "42", the call returns "42" and any later handlers are
                        // not invoked.
                        var result = await handler(entityId, data, serviceProvider);
                        if (!string.IsNullOrWhiteSpace(result))
                        {
                            return result;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Exception in query handler for '{key}': {ex}");
                    }
                }
            }
            else
            {
                Console.WriteLine($"No query handler registered for '{key}'");
            }

            // Null means either that no handler is registered for the key or that none produced a
            // non-blank answer.
            return null;
        }
    }
}
