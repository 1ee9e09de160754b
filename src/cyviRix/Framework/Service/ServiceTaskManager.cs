using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Service
{
    /// <summary>
    /// Runs service tasks of this application server on background threads and keeps the running
    /// ones, and those that ended with an exception until they are disposed, so they can be found
    /// by type, cancelled and disposed. A task that ends well leaves the list.
    /// </summary>
    public class ServiceTaskManager
    {
        private static readonly List<AsyncTask> Tasks = new List<AsyncTask>();

        /// <summary>The tasks whose instance is of the type (running, or ended with an exception).</summary>
        public static AsyncTask[] GetAsyncTask(Type type)
        {
            lock (Tasks)
            {
                return Tasks.Where(t => type.IsInstanceOfType(t.Instance)).ToArray();
            }
        }

        /// <summary>
        /// Creates the service task of that type (an assembly-qualified name) and starts it with the
        /// parameters and contexts on a thread of its own.
        /// </summary>
        public AsyncTask StartServerAsyncTask(string typeName, object[] parameters, bool autoDispose, IContext[] contexts)
        {
            Type type = Type.GetType(typeName, true);
            var instance = (IServiceTask)Activator.CreateInstance(type);
            return Run(new AsyncTask(instance, type.FullName, autoDispose), parameters, contexts);
        }

        /// <summary>
        /// Starts the service task instance again with the parameters and contexts, on a thread of its
        /// own, beside any run of it that is still going on.
        /// </summary>
        public AsyncTask StartServerAsyncTask(object instance, object[] parameters, bool autoDispose, IContext[] contexts, string name)
        {
            return Run(new AsyncTask((IServiceTask)instance, name, autoDispose), parameters, contexts);
        }

        /// <summary>Asks the task to stop (its Cancel is set).</summary>
        public void Cancel(Guid id)
        {
            AsyncTask task = Find(id);
            if (task != null)
            {
                task.Instance.Cancel = true;
            }
        }

        /// <summary>Asks the task to stop and removes it from the list.</summary>
        public void Dispose(Guid id)
        {
            AsyncTask task = Find(id);
            if (task == null)
            {
                return;
            }
            if (!task.IsCompleted)
            {
                task.Instance.Cancel = true;
            }
            lock (Tasks)
            {
                Tasks.Remove(task);
            }
        }

        private static AsyncTask Find(Guid id)
        {
            lock (Tasks)
            {
                return Tasks.FirstOrDefault(t => t.ID == id);
            }
        }

        private static AsyncTask Run(AsyncTask task, object[] parameters, IContext[] contexts)
        {
            lock (Tasks)
            {
                Tasks.Add(task);
            }
            var thread = new Thread(() =>
            {
                try
                {
                    task.Result = task.Instance.Start(parameters, contexts);
                }
                catch (Exception exception)
                {
                    task.ThrownException = exception;
                }
                finally
                {
                    if (task.ThrownException == null || task.AutoDispose)
                    {
                        lock (Tasks)
                        {
                            Tasks.Remove(task);
                        }
                    }
                    task.Complete();
                }
            });
            thread.IsBackground = true;
            thread.Name = task.Name;
            thread.Start();
            return task;
        }
    }
}
