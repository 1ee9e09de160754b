using Neo.Core;

namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// A PRM database: where it is, and how to open an object context on it.
    /// </summary>
    public interface IDBContext
    {
        string Server { get; }

        string Database { get; }

        /// <summary>
        /// Opens a new object context on this database. The caller owns and disposes it.
        /// </summary>
        /// <param name="name">A name for the context, used in the log.</param>
        /// <param name="newConnection">Asks for a context of its own; every call returns a new context.</param>
        ObjectContext GetObjectContext(string name, bool newConnection = false);
    }
}
