using System;
using System.Threading;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Service
{
    /// <summary>
    /// A service task that <see cref="ServiceTaskManager"/> runs on a background thread: its
    /// instance, the exception it ended with, and whether it is left for disposal when it ends.
    /// </summary>
    public class AsyncTask
    {
        private readonly ManualResetEvent _completed = new ManualResetEvent(false);

        internal AsyncTask(IServiceTask instance, string name, bool autoDispose)
        {
            ID = Guid.NewGuid();
            Instance = instance;
            Name = name;
            AutoDispose = autoDispose;
        }

        public Guid ID { get; }

        public IServiceTask Instance { get; }

        public string Name { get; }

        /// <summary>What the task's Start returned.</summary>
        public object Result { get; internal set; }

        /// <summary>The exception the task's Start ended with; null while it runs or when it ended well.</summary>
        public Exception ThrownException { get; internal set; }

        /// <summary>When set, the task is removed from the manager as soon as it ends, even after an exception.</summary>
        public bool AutoDispose { get; set; }

        public bool IsCompleted
        {
            get { return _completed.WaitOne(0); }
        }

        /// <summary>Waits for the task to end; false when it is still running after the time.</summary>
        public bool Wait(int millisecondsTimeout)
        {
            return _completed.WaitOne(millisecondsTimeout);
        }

        internal void Complete()
        {
            _completed.Set();
        }
    }
}
