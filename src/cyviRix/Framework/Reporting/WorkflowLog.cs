using System.Collections.Generic;
using System.Text;

namespace cyviRix.Framework.Reporting
{
    /// <summary>
    /// A tree of messages that records how a workflow ran: each node has a description, its
    /// messages and child nodes in the order they were added. <see cref="ToString"/> gives the
    /// indented text that is audited.
    /// </summary>
    public class WorkflowLog
    {
        private const int DefaultIndentSize = 2;

        private readonly string _description;
        private readonly int _indentSize;
        private readonly List<object> _entries = new List<object>();

        private WorkflowLog(string description, int indentSize)
        {
            _description = description;
            _indentSize = indentSize < 0 ? 0 : indentSize;
        }

        /// <summary>
        /// Starts a workflow log whose nested levels are indented by <paramref name="indentSize"/>
        /// spaces in the written text.
        /// </summary>
        public static WorkflowLog Create(string description, int indentSize)
        {
            return new WorkflowLog(description, indentSize);
        }

        /// <summary>
        /// Starts a node under <paramref name="parent"/>; with no parent, a log of its own.
        /// </summary>
        public static WorkflowLog Create(string description, WorkflowLog parent)
        {
            if (parent == null)
            {
                return new WorkflowLog(description, DefaultIndentSize);
            }

            var node = new WorkflowLog(description, parent._indentSize);
            lock (parent._entries)
            {
                parent._entries.Add(node);
            }
            return node;
        }

        /// <summary>
        /// Adds a message to this node.
        /// </summary>
        public void Add(string message)
        {
            lock (_entries)
            {
                _entries.Add(message);
            }
        }

        /// <summary>
        /// The log as indented text, one line per node and message.
        /// </summary>
        public override string ToString()
        {
            var text = new StringBuilder();
            Write(text, 0);
            return text.ToString();
        }

        private void Write(StringBuilder text, int level)
        {
            text.Append(' ', level * _indentSize).AppendLine(_description);
            lock (_entries)
            {
                foreach (object entry in _entries)
                {
                    var node = entry as WorkflowLog;
                    if (node != null)
                    {
                        node.Write(text, level + 1);
                    }
                    else
                    {
                        text.Append(' ', (level + 1) * _indentSize).AppendLine((string)entry);
                    }
                }
            }
        }
    }
}
