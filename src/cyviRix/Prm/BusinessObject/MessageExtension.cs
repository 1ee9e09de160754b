using System;

namespace cyviRix.Prm.BusinessObject
{
    public static class MessageExtension
    {
        /// <summary>
        /// Views a message row as the message type named by T, in the same context. Null stays
        /// null.
        /// </summary>
        public static T Cast<T>(this Message message) where T : Message
        {
            if (message == null)
            {
                return null;
            }
            if (message is T typed)
            {
                return typed;
            }
            return (T)Activator.CreateInstance(typeof(T), message.Row, message.Context);
        }
    }
}
