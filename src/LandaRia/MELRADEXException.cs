/*
 * Carries the severity chosen by MELRADEX_ErrAttach beside the message and inner exception, so
 * callers can read it from the returned or thrown error.
 */
using System;

namespace LandaRia
{
    /// <summary>
    /// An error attached through MELRADEXBase.MELRADEX_ErrAttach, with its event severity.
    /// </summary>
    public class MELRADEXException : Exception
    {
        private readonly MELRADEXBase.EventSeverity m_EventSeverity;

        public MELRADEXException(string Message, MELRADEXBase.EventSeverity EventSeverity, Exception InnerException)
            : base(Message, InnerException)
        {
            // Set only here, so the severity cannot change after construction.
            m_EventSeverity = EventSeverity;
        }

        public MELRADEXBase.EventSeverity EventSeverity
        {
            get { return m_EventSeverity; }
        }
    }
}
