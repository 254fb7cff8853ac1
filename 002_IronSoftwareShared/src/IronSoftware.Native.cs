using System;
using System.Collections.Generic;
using System.Threading;

namespace IronSoftware.Shared
{

    /// <summary>
    /// Provides a way to store OS-native shared resources in memory.
    /// </summary>
    public abstract class SharedNativeResourceFactory
    {

        private static Mutex mutex = new Mutex(false);

        /// <summary>
        /// One process-wide table shared by every caller. Entries are only ever added, never
        /// replaced or removed.
        /// </summary>
        private static Dictionary<string, nint> resources = new Dictionary<string, nint>();

        /// <summary>
        /// Gets a resource pointer.
        /// </summary>
        /// <param name="Name">The resource name.</param>
        /// <returns>the resource pointer.</returns>
        public static nint Get(string Name)
        {
            lock (mutex)
            {
                // An unknown name yields a zero handle, so a name stored with a zero value looks
                // the same as an unregistered one. A null name makes ContainsKey throw
                // ArgumentNullException.
                if (!resources.ContainsKey(Name))
                    return IntPtr.Zero;

                return resources[Name];
            }
        }

        /// <summary>
        /// Sets a resource pointer.
        /// </summary>
        /// <param name="Name">The resource name.</param>
        /// <param name="Value">The resource pointer.</param>
        /// <exception cref="Exception">An exceptin will be thrown in caso the requested resource name is already eisisting.</exception>
        public static void Set(string Name, nint Value)
        {
            lock (mutex)
            {
                // The check and the Add run under one lock, so when two threads race on the same
                // name, the first registration wins and the second throws.
                if (resources.ContainsKey(Name))
                    throw new Exception("Error while setting shared native resource '" + Name + "': resource already exists");

                resources.Add(Name, Value);
            }
        }
    }

}
