/*
 * Drains unread input from the instrument session by reading with a short timeout until a read
 * returns nothing or fails.
 */
using System;

namespace ZENRORIX.Models
{
    public partial class InstrModel
    {
        /// <summary>
        /// 丢弃仪器留下未读的数据
        /// </summary>
        public void Flush()
        {
            if (Simulate || Session == null) return;
            lock (this)
            {
                int timeout = Session.TimeoutMilliseconds;
                try
                {
                    Session.TimeoutMilliseconds = 50;
                    // The loop ends on an empty read or on any exception, such as a timeout; the
                    // finally restores the original timeout either way.
                    while (RawIO.ReadString().Length > 0)
                    {
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    Session.TimeoutMilliseconds = timeout;
                }
            }
        }
    }
}
