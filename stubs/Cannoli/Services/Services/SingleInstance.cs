// Stand-in for Cannoli's single-instance hold (the Cannoli UI framework, which no registry serves).
using System.Threading;

namespace Cannoli.Services.Services
{
    /// <summary>
    /// One running instance of TApp, held by a named system mutex.
    /// </summary>
    public static class SingleInstance<TApp>
    {
        private static Mutex _mutex;

        /// <summary>
        /// Takes the mutex of that name; false when another process already holds it.
        /// </summary>
        public static bool InitializeAsFirstInstance(string i_UniqueName)
        {
            var mutex = new Mutex(true, i_UniqueName, out var createdNew);
            if (createdNew)
                _mutex = mutex;
            else
                mutex.Dispose();
            return createdNew;
        }

        /// <summary>
        /// Releases the mutex, so a new instance may start.
        /// </summary>
        public static void Cleanup()
        {
            _mutex?.ReleaseMutex();
            _mutex?.Dispose();
            _mutex = null;
        }
    }
}
