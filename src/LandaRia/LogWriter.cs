using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LandaRia
{
    /// <summary>
    /// Manages background log writing.
    /// </summary>
    internal class LogWriter : IDisposable
    {
        /// <summary>
        /// One worker thread drains the queue into a single file. All queue access happens under
        /// lock(m_LockQueue).
        /// </summary>
        private StreamWriter m_LogStream = null;
        private const int m_MsgQueueCapacity = 200;
        private readonly MELRADEXLog m_MELRADEXLog;

        internal Guid ClassGuid
        {
            get { return _ClassGuid; }
        }

        internal ManualResetEvent MsgsCanBeQueued = new ManualResetEvent(true);
        private ManualResetEvent m_WorkToProcess = new ManualResetEvent(false);
        private Queue<string> m_MsgQueue = new Queue<string>(m_MsgQueueCapacity);
        private readonly object m_LockQueue = new object();
        private Thread m_WorkerThread = null;
        private bool m_Terminate = false;
        private Guid _ClassGuid = Guid.NewGuid();

        /// <summary>
        /// Create new instance of LogWriter
        /// </summary>
        /// <param name="LogFullPath">Path from which to (re)open sole log file</param>
        /// <param name="MELRADEXLog"></param>
        internal LogWriter(string LogFullPath, MELRADEXLog MELRADEXLog)
        {
            // Save log
            m_MELRADEXLog = MELRADEXLog;

            // Open stream to file.            
            m_LogStream = new StreamWriter(LogFullPath, false, new UTF8Encoding(true), (1024 * 128)) { AutoFlush = false };

            // Create worker thread.
            m_WorkerThread = new Thread(() => { LogWriterWorker(); }) { IsBackground = true };
            // The file is overwritten (append false) and starts with a UTF-8 BOM. The 128 KB
            // buffer has AutoFlush off, and the worker flushes after each batch. Because the
            // thread is background, it does not keep the process alive.
            m_WorkerThread.Start();
        }

        /// <summary>
        /// Prepare message to be written to disk.
        /// </summary>
        /// <param name="Msg"></param>
        internal void WriteLine(string Msg)
        {
            // Once the stream is closed, new messages are dropped silently.
            lock (m_LockQueue)
            {
                // Enqueue if log is open
                if (m_LogStream != null)
                {
                    // Enqueue new message.
                    m_MsgQueue.Enqueue(Msg);

                    // Create thread if thread not already created
                    if (m_WorkerThread == null)
                    {
                        // Starts a new worker if Dispose cleared the old one while the stream was
                        // still open.
                        m_WorkerThread = new Thread(() => { LogWriterWorker(); }) { IsBackground = true };
                        m_WorkerThread.Start();
                    }

                    // Throttle for max 200 msgs queued.
                    if (m_MsgQueue.Count >= m_MsgQueueCapacity)
                    {
                        //--xxx Can't write to log here, locks may be held causing deadlock

                        // Throttle, too many messages in queue not being dequeued and written.
                        MsgsCanBeQueued.Reset();
                    }

                    // Tell Worker thread there is work to do.
                    m_WorkToProcess.Set();
                }
            }
        }

        /// <summary>
        /// Log File Worker thread.
        /// </summary>
        /// <remarks></remarks>
        private void LogWriterWorker()
        {
            try
            {
                DateTime NextFlush = DateTime.UtcNow.AddSeconds(15);
                Queue<string> aMsgsToWrite = null;
                while (true)
                {
                    // Wait for work to process or 8 seconds, whichever comes first. 
                    m_WorkToProcess.WaitOne(8000);

                    // Time to flush buffered lines?
                    if (DateTime.UtcNow >= NextFlush && !m_Terminate)
                    {
                        NextFlush = DateTime.UtcNow.AddSeconds(15);
                        if (m_MELRADEXLog.BufferedLineCount > 0)
                        {
                            //--xxx Since this thread doesn't respond to termination command while 'FlushBuffered' thread is running, 
                            //          create new threading doing FlushBuffered.
                            Task.Factory.StartNew(() =>
                            {
                                try { m_MELRADEXLog.FlushBufferedLinesSince(6); }
                                catch (Exception) { }
                            });
                        }
                    }

                    //--xxx Speculate that other threads are in process of enqueueing and get
                    //        whatever we have now and write. 

                    //-- 1. Get list of messages to write (deal with access management), 
                    //     2. Reset WorkToProcess => Makes ready to sleep on shutdown
                    //     3. Write each msg in list through stream writer
                    //     4. Flush stream writer
                    //     5. Repeat 1 till left
                    lock (m_LockQueue)
                    {
                        // Reset happens under the lock, so a Set from WriteLine afterwards is not
                        // lost. During termination the event stays set, and the loop keeps going
                        // until the queue is empty.
                        if (!m_Terminate) m_WorkToProcess.Reset();

                        //-- 1. Get list.
                        if (m_MsgQueue.Count == 0)
                        {
                            // The worker exits only once the queue is empty, so messages queued
                            // before Dispose still get written.
                            if (m_Terminate) break;
                            MsgsCanBeQueued.Set(); //--ready to be queued
                            continue;
                        }

                        //--xxx give reader worker everything downloaded so far.
                        aMsgsToWrite = m_MsgQueue;
                        // Swapping in a fresh queue lets writers continue while this thread writes
                        // outside the lock.
                        m_MsgQueue = new Queue<string>(m_MsgQueueCapacity);

                        //--ready to be queued
                        MsgsCanBeQueued.Set();
                    }

                    //-- 3. Write each msg
                    while (aMsgsToWrite.Count > 0)
                    {
                        m_LogStream.WriteLine(aMsgsToWrite.Dequeue());
                    }

                    //-- 4. Flush stream
                    m_LogStream.Flush();
                }
            }
            catch (Exception)
            {
                // Any write error ends the worker. finally then closes the stream, and WriteLine
                // drops all later messages.
                m_Terminate = true;
            }
            finally
            {
                if (m_Terminate && m_LogStream != null)
                {
                    try
                    {
                        m_LogStream.Flush();
                        m_LogStream.Close();
                        m_LogStream.Dispose();
                        m_LogStream = null;
                    }
                    catch (Exception) { }
                }
            }
        }

        #region IDisposable Support

        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                try
                {
                    if (disposing)
                    {
                        //-- remove reference
                        Thread aTempThread = null;
                        lock (m_LockQueue)
                        {
                            aTempThread = m_WorkerThread;
                            m_WorkerThread = null;

                            //--xxx Mark log for termination ... if worker not done before 15s, shutdown is as expedient as can be, regardless.
                            m_Terminate = true;
                            //--xxx Need to wake worker for termination.
                            m_WorkToProcess.Set();
                        }

                        //-- wait for it to end (up to 15 sec)
                        if (aTempThread != null)
                        {
                            // Waits up to 15 seconds. After that the stream is closed regardless.
                            aTempThread.Join(15000);
                        }

                        // Close and dispose file stream 
                        if (m_LogStream != null)
                        {
                            m_LogStream.Flush();
                            m_LogStream.Close();
                            m_LogStream.Dispose();
                            m_LogStream = null;
                        }

                        //dispose events
                        if (m_WorkToProcess != null)
                        {
                            m_WorkToProcess.Dispose();
                            m_WorkToProcess = null;
                        }
                        if (MsgsCanBeQueued != null)
                        {
                            MsgsCanBeQueued.Dispose();
                            MsgsCanBeQueued = null;
                        }
                    }

                    //-- remove reference
                    lock (m_LockQueue)
                    {
                        m_MsgQueue.Clear();
                    }
                }
                catch (Exception) { }
            }
            // Set even when an exception was swallowed, so cleanup runs at most once.
            disposedValue = true;
        }

        // Dispose() added to implement allow MyDisposable : IDisposable 'using' construct
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
