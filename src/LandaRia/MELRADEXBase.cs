using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace LandaRia
{
    /// <summary>
    /// The program's base instance: its log, its settings and the errors attached on each thread.
    /// The process-wide one is MELRADEXBaseSource.cMELRADEX.
    /// </summary>
    public class MELRADEXBase
    {
        /// <summary>
        /// The last day a database date holds.
        /// </summary>
        public static readonly DateTime DBDateMax = new DateTime(9999, 12, 31);

        public enum EventSeverity
        {
            Event_None,
            Event_Error
        }

        public enum EventCategory
        {
            None
        }

        public enum ProductIds
        {
            None,
            SureSync8,
            SyncLockStatus8,
            MELRADEXComService8,
            MigratePro8,
            SQLProtect8,
            SyncEndpoint8,
            SureSync9,
            SyncLockStatus9,
            MELRADEXComService9,
            SQLProtect9,
            SyncEndpoint9,
            MFTServer,
            MFTClient,
            MFTHub,
            MELRADEXSyncWeb
        }

        public enum MELRADEXProgramIds
        {
            Unknown
        }

        private readonly Guid m_InstanceId = Guid.NewGuid();
        private readonly bool m_DebugMode;
        private readonly ProductIds m_ProductId;
        private readonly MELRADEXLog m_MELRADEXLog = new MELRADEXLog();
        private readonly ThreadLocal<MELRADEXException> m_ThreadException = new ThreadLocal<MELRADEXException>();

        public MELRADEXBase(string ProgramName, ProductIds ProductId, string ProductVersion, string FileVersion, bool DebugMode, MELRADEXProgramIds ProgramId)
        {
            //-- MELRADEXBaseSource.cMELRADEX is making this instance: reading it or AppPath here would recurse.
            m_ProductId = ProductId;
            m_DebugMode = DebugMode;
        }

        public Guid InstanceId
        {
            get { return m_InstanceId; }
        }

        public bool DebugMode
        {
            get { return m_DebugMode; }
        }

        public ProductIds MELRADEX_ProductId
        {
            get { return m_ProductId; }
        }

        public MELRADEXLog cMELRADEXLog
        {
            get { return m_MELRADEXLog; }
        }

        /// <summary>
        /// The MELRADEXException last attached on the calling thread, null before any.
        /// </summary>
        public MELRADEXException MELRADEX_ThreadException
        {
            get { return m_ThreadException.Value; }
        }

        /// <summary>
        /// The current call stack, without this frame and SkipFrames more.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string StackTrace(bool NeedFileInfo, int SkipFrames)
        {
            return new System.Diagnostics.StackTrace(1 + SkipFrames, NeedFileInfo).ToString();
        }

        /// <summary>
        /// The folder of the running program, ending in a directory separator.
        /// </summary>
        public string MELRADEX_GetAppPath()
        {
            return Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Records an error as the calling thread's MELRADEX_ThreadException and logs it. ErrLine and
        /// ErrHandled are kept for the callers, who pass -1 and false.
        /// </summary>
        public void MELRADEX_ErrAttach(int ErrNumber, string Desc, bool RaiseError, int ErrLine, bool ErrHandled, EventSeverity EventSeverity, EventCategory EventCategory, Exception Exception, string Suffix = "")
        {
            string aMessage = Desc;
            if (string.IsNullOrWhiteSpace(aMessage) && Exception != null)
            {
                aMessage = Exception.Message;
            }
            //-- an exception is at least an error, so that MELRADEX_AssertErrAttach flushes the log
            EventSeverity aSeverity = EventSeverity;
            if (aSeverity == EventSeverity.Event_None && Exception != null)
            {
                aSeverity = EventSeverity.Event_Error;
            }

            MELRADEXException aErr = new MELRADEXException(aMessage + Suffix, aSeverity, Exception);
            m_ThreadException.Value = aErr;
            m_MELRADEXLog.InsertMsg(string.Format("Error {0} {1}: {2}", ErrNumber, aSeverity, aErr.Message), true);
            if (RaiseError)
            {
                throw aErr;
            }
        }
    }
}
