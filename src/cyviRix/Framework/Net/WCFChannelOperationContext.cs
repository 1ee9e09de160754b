using System;

namespace cyviRix.Framework.Net
{
    /// <summary>
    /// While it is open (a using block) on a thread, every channel that <see cref="WCFConnectionCache"/>
    /// hands out on that thread gets its faulted and closed handlers, so a long call learns when its
    /// channel faults or is closed under it. Contexts nest; disposing one restores the outer one.
    /// </summary>
    public sealed class WCFChannelOperationContext : IDisposable
    {
        [ThreadStatic]
        private static WCFChannelOperationContext _current;

        private readonly WCFChannelOperationContext _outer;
        private bool _disposed;

        public WCFChannelOperationContext(EventHandler faulted, EventHandler closed)
        {
            Faulted = faulted;
            Closed = closed;
            _outer = _current;
            _current = this;
        }

        internal static WCFChannelOperationContext Current
        {
            get { return _current; }
        }

        internal EventHandler Faulted { get; }

        internal EventHandler Closed { get; }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (_current == this)
            {
                _current = _outer;
            }
        }
    }
}
