/*
 * Checks when MELRADEXLog lines reach the file. Held lines come after direct ones until they are
 * handed on, lines are dropped while no log is open, and an error hands on the lines other code
 * held.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace LandaRia.Tests
{
    [Collection("MELRADEXBaseSource")]
    public class MELRADEXLogTests
    {
        //-- opens cMELRADEX's log in the temporary folder, runs Body, closes the log and returns what the file holds
        internal static string WithLog(Action Body)
        {
            // A fresh name for each call keeps one test's file apart from another's.
            string aPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".log");
            MELRADEXLog aLog = MELRADEXBaseSource.cMELRADEX.cMELRADEXLog;
            aLog.LogOpen(aPath);
            try
            {
                Body();
            }
            finally
            {
                // Closing in finally hands on the held lines and releases the file even when Body
                // fails an assertion.
                aLog.LogClose();
            }
            string aText = File.ReadAllText(aPath);
            File.Delete(aPath);
            return aText;
        }

        [Fact]
        public void HeldAndDirectLinesReachTheFile()
        {
            MELRADEXLog aLog = MELRADEXBaseSource.cMELRADEX.cMELRADEXLog;
            string aText = WithLog(() =>
            {
                aLog.InsertMsg("held line", true);
                aLog.InsertMsg("direct line", false);
                Assert.True(aLog.LogIsActive);
            });
            Assert.False(aLog.LogIsActive);
            // The held line is written only at LogClose, so the direct line comes first.
            Assert.InRange(aText.IndexOf("direct line"), 0, aText.IndexOf("held line"));
        }

        [Fact]
        public void FlushSinceHandsOnOnlyOlderLines()
        {
            MELRADEXLog aLog = MELRADEXBaseSource.cMELRADEX.cMELRADEXLog;
            // No log is open yet, so this line is dropped.
            aLog.InsertMsg("no log open", false);
            string aText = WithLog(() =>
            {
                aLog.InsertMsg("older line", true);
                // Waiting over a second puts the older line past the cutoff of
                // FlushBufferedLinesSince(1). The newer line stays held, so the file reads older,
                // direct, newer.
                Thread.Sleep(1100);
                aLog.InsertMsg("newer line", true);
                aLog.FlushBufferedLinesSince(1);
                Assert.Equal(1, aLog.BufferedLineCount);
                aLog.InsertMsg("direct line", false);
            });
            Assert.DoesNotContain("no log open", aText);
            Assert.InRange(aText.IndexOf("older line"), 0, aText.IndexOf("direct line"));
            Assert.InRange(aText.IndexOf("direct line"), 0, aText.IndexOf("newer line"));
        }

        [Fact]
        public void BufferAndErrorLinesReachTheOpenLog()
        {
            MELRADEXLog aLog = MELRADEXBaseSource.cMELRADEX.cMELRADEXLog;
            string aText = WithLog(() =>
            {
                BufferManager.GetBuffer(20000);
                MELRADEXBaseSource.MELRADEX_AssertErrAttach(new IOException("disk full"), "Copy failed");
                //-- an error hands on every held line
                Assert.Equal(0, aLog.BufferedLineCount);
            });
            // GetBuffer is expected to leave a line naming itself in the log.
            Assert.Contains("GetBuffer", aText);
            Assert.Contains("Copy failed", aText);
        }
    }
}
