using System;
using cyviRix.Framework.Util;
using Neo.Core;

namespace cyviRix.Framework.NeoWrapper
{
    /// <summary>
    /// Makes object contexts that work beside an existing one.
    /// </summary>
    public static class ObjectContextFactory
    {
        /// <summary>
        /// A new, empty context on the same data store as <paramref name="parent"/>, so it sees what
        /// the parent has saved but none of its unsaved changes. The caller disposes it.
        /// </summary>
        /// <param name="parent">The context whose data store is shared.</param>
        /// <param name="name">A name for the child context, used in the log.</param>
        public static ObjectContext CreateChildContext(ObjectContext parent, string name)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            Logging.MyLogger.DebugFormat("Creating child object context '{0}'.", name);
            return parent.DbDataStore == null
                ? new ObjectContext()
                : new ObjectContext(parent.DbDataStore);
        }
    }
}
