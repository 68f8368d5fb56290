/*
 * Collects timestamped debug lines in a capped in-memory list, with one lock shared by all three
 * methods. WriteLine starts the shared stopwatch on first use, and ClearDebugList stops it, so the
 * next write restarts timing from zero.
 */
namespace ULx
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows.Forms;

    public class DebugLogger
    {
        /// <summary>
        /// Calls to this method are compiled away unless DEBUG is defined where it is called.
        /// </summary>
        [Conditional("DEBUG")]
        public static void WriteLine(string stringFormat, params object[] args)
        {
            Monitor.Enter(m_writeLock);
            try
            {
                if (!StopWatch.IsRunning)
                {
                    StopWatch.Reset();
                    StopWatch.Start();
                }
                // The list is emptied once it reaches 500,000 (0x7a120) entries, which bounds
                // memory use.
                if (DebugList.Count >= 0x7a120)
                {
                    DebugList.Clear();
                }
                // Each entry reads as thread id, elapsed milliseconds, then the text, for example
                // "7: 1234: message".
                DebugList.Add(Thread.CurrentThread.ManagedThreadId + ": " + StopWatch.ElapsedMilliseconds + ": " + string.Format(stringFormat, args));
            }
            finally
            {
                Monitor.Exit(m_writeLock);
            }
        }

        [Conditional("DEBUG")]
        public static void DumpDebugInfo()
        {
            Monitor.Enter(m_writeLock);
            foreach (string str in DebugList)
            {
            }
            Monitor.Exit(m_writeLock);
        }

        [Conditional("DEBUG")]
        public static void ClearDebugList()
        {
            Monitor.Enter(m_writeLock);
            if (StopWatch.IsRunning)
            {
                StopWatch.Stop();
            }
            DebugList.Clear();
            Monitor.Exit(m_writeLock);
        }

        private static object m_writeLock = new object();
        internal static Stopwatch StopWatch = new Stopwatch();
        private static List<string> DebugList = new List<string>();
    }
}
