// Stand-in for the Neo ORM: disposable scopes: PerformanceTrace (a timer) and ObjectContextUnloadType.
using System;
using System.Diagnostics;

namespace Neo.Core
{
    /// <summary>Times the block it wraps and writes the elapsed time to Trace.</summary>
    public sealed class PerformanceTrace : IDisposable
    {
        private readonly string name;
        private readonly Stopwatch watch = Stopwatch.StartNew();

        public PerformanceTrace(string name)
        {
            this.name = name;
        }

        public void Dispose()
        {
            watch.Stop();
            Trace.WriteLine("PerformanceTrace " + name + ": " + watch.ElapsedMilliseconds + " ms");
        }
    }

    /// <summary>
    /// Within the block the given types are read fresh from the database; at its end their
    /// unchanged objects are removed from the context.
    /// </summary>
    public sealed class ObjectContextUnloadType : IDisposable
    {
        private readonly ObjectContext context;
        private readonly Type[] types;

        public ObjectContextUnloadType(ObjectContext context, params Type[] types)
        {
            this.context = context;
            this.types = types;
            foreach (Type type in types)
            {
                context.UnMarkAsLoaded(type);
            }
        }

        public void Dispose()
        {
            foreach (Type type in types)
            {
                context.Unload(type);
            }
        }
    }
}
