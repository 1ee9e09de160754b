using System;

namespace AppService.Frameworks.Core.Wrappers
{
    /// <summary>
    /// Wraps a value and disposes it on Dispose only when asked to at construction.
    /// </summary>
    public class ConditionalDisposable<T> : IDisposable where T : IDisposable
    {
        private readonly bool _dispose;

        public ConditionalDisposable(T value, bool dispose)
        {
            Value = value;
            _dispose = dispose;
        }

        public T Value { get; }

        public void Dispose()
        {
            if (_dispose && Value != null)
            {
                Value.Dispose();
            }
        }
    }
}
