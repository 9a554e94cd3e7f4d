using System;
using System.Collections.Generic;
using System.Threading;

namespace LandaRia
{
    /// <summary>
    /// The log of one MELRADEXBase: lines are handed to a LogWriter at once, or held in memory and
    /// handed on later, oldest first. Every member but BufferedLineCount locks m_LockLog.
    /// </summary>
    public class MELRADEXLog
    {
        //-- how long a line waits for LogWriter's throttle, so that a worker that ended cannot hang the caller
        private const int m_QueueWaitMilliseconds = 1000;

        private readonly object m_LockLog = new object();
        private readonly Queue<KeyValuePair<DateTime, string>> m_BufferedLines = new Queue<KeyValuePair<DateTime, string>>();
        private LogWriter m_LogWriter = null;

        /// <summary>
        /// Opens the log file, closing one already open.
        /// </summary>
        public void LogOpen(string LogFullPath)
        {
            lock (m_LockLog)
            {
                LogClose();
                m_LogWriter = new LogWriter(LogFullPath, this);
            }
        }

        /// <summary>
        /// Hands on every held line, then closes the log file.
        /// </summary>
        public void LogClose()
        {
            lock (m_LockLog)
            {
                FlushBufferedLinesAllThreads();
                if (m_LogWriter != null)
                {
                    //-- Dispose drains the writer's queue
                    m_LogWriter.Dispose();
                    m_LogWriter = null;
                }
            }
        }

        public bool LogIsActive
        {
            get { return m_LogWriter != null; }
        }

        /// <summary>
        /// Writes one line with the time and the thread's id, held in memory where Buffered.
        /// </summary>
        public void InsertMsg(string Msg, bool Buffered)
        {
            lock (m_LockLog)
            {
                //-- dropped while no log is open
                if (m_LogWriter == null)
                {
                    return;
                }
                string aLine = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, Thread.CurrentThread.ManagedThreadId, Msg);
                if (Buffered)
                {
                    m_BufferedLines.Enqueue(new KeyValuePair<DateTime, string>(DateTime.UtcNow, aLine));
                }
                else
                {
                    WriteLine(aLine);
                }
            }
        }

        public int BufferedLineCount
        {
            //-- read without the lock: LogWriter's worker asks for it and must not wait on a line being handed on
            get { return m_BufferedLines.Count; }
        }

        /// <summary>
        /// Hands on, oldest first, each held line inserted at least Seconds seconds ago.
        /// </summary>
        public void FlushBufferedLinesSince(int Seconds)
        {
            FlushBufferedLines(DateTime.UtcNow.AddSeconds(-Seconds));
        }

        /// <summary>
        /// Hands on every held line, whichever thread inserted it.
        /// </summary>
        public void FlushBufferedLinesAllThreads()
        {
            FlushBufferedLines(DateTime.MaxValue);
        }

        private void FlushBufferedLines(DateTime InsertedBy)
        {
            lock (m_LockLog)
            {
                while (m_BufferedLines.Count > 0 && m_BufferedLines.Peek().Key <= InsertedBy)
                {
                    WriteLine(m_BufferedLines.Dequeue().Value);
                }
            }
        }

        private void WriteLine(string Line)
        {
            //-- held under m_LockLog, which LogWriter's worker never takes
            m_LogWriter.MsgsCanBeQueued.WaitOne(m_QueueWaitMilliseconds);
            m_LogWriter.WriteLine(Line);
        }
    }
}
