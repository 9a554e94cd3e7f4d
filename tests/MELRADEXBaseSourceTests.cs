/*
 * Exercises MELRADEXBaseSource's process-wide state: how its base instance is made and kept, how
 * messages are looked up and filled in, how errors are attached per thread, and the program
 * folder, versions and token check. Several tests read the log file through
 * MELRADEXLogTests.WithLog. The shared collection keeps them from running beside other tests that
 * open the same log.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace LandaRia.Tests
{
    [Collection("MELRADEXBaseSource")]
    public class MELRADEXBaseSourceTests
    {
        [Fact]
        public void FirstInstanceStaysAndALaterOneIsRefusedAndLogged()
        {
            // Clearing cMELRADEX lets the next read build a fresh instance, and
            // IsMELRADEXCommonInitialized stays false until that read.
            MELRADEXBaseSource.cMELRADEX = null;
            Assert.False(MELRADEXBaseSource.IsMELRADEXCommonInitialized);
            MELRADEXBase aFirst = MELRADEXBaseSource.cMELRADEX;
            Assert.True(MELRADEXBaseSource.IsMELRADEXCommonInitialized);

            MELRADEXBase aOther = new MELRADEXBase("Other", MELRADEXBase.ProductIds.None, "1", "1", false, MELRADEXBase.MELRADEXProgramIds.Unknown);
            // The assignment runs with a log open because the refused instance is expected to be
            // logged by its InstanceId, while cMELRADEX keeps the first one.
            string aText = MELRADEXLogTests.WithLog(() => MELRADEXBaseSource.cMELRADEX = aOther);
            Assert.Same(aFirst, MELRADEXBaseSource.cMELRADEX);
            Assert.Contains(aOther.InstanceId.ToString(), aText);
        }

        [Fact]
        public void MessagesFormatOrAppendInserts()
        {
            // Message 1 holds no placeholders, so its inserts are appended with spaces, while
            // message 2 fills {0} and {1}.
            Assert.Equal("Copied 3 files", MELRADEXBaseSource.MELRADEX_Msg(1, "3", "files"));
            Assert.Equal("3 of 5 files copied", MELRADEXBaseSource.MELRADEX_Msg(2, "3", "5"));
            Assert.True(MELRADEXBaseSource.MELRADEX_MsgEnabled);
        }

        [Fact]
        public void MessagesByKeyCultureAndMissing()
        {
            Assert.Equal("Copied", MELRADEXBaseSource.MELRADEX_Msg("1"));
            // The English text comes back even when a French culture is asked for.
            Assert.Equal("Copied", MELRADEXBaseSource.MELRADEX_Msg("1", new CultureInfo("fr-FR")));
            Assert.Equal("Undefined Msg: 99", MELRADEXBaseSource.MELRADEX_Msg("99"));
            Assert.Equal("Undefined Msg: 99", MELRADEXBaseSource.MELRADEX_Msg(99));
            // An insert that is not given leaves its placeholder as it stands.
            Assert.Equal("3 of {1} files copied", MELRADEXBaseSource.MELRADEX_Msg(2, "3"));
        }

        [Fact]
        public void EnglishTextIsLoggedUnderAnotherUICulture()
        {
            CultureInfo aCulture = CultureInfo.CurrentUICulture;
            // The UI culture is restored in finally, so later tests in the collection see the one
            // they started with.
            CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
            try
            {
                // MELRADEX_Msg is expected to write the filled-in English text to the open log.
                string aText = MELRADEXLogTests.WithLog(() => MELRADEXBaseSource.MELRADEX_Msg(1, "3", "files"));
                Assert.Contains("Copied 3 files", aText);
            }
            finally
            {
                CultureInfo.CurrentUICulture = aCulture;
            }
        }

        [Fact]
        public void ErrorIsTheCallingThreadsException()
        {
            Exception aInner = new IOException("disk full");
            MELRADEXException aErr = MELRADEXBaseSource.MELRADEX_AssertErrAttach(aInner, "Copy failed");
            Assert.Equal(MELRADEXBase.EventSeverity.Event_Error, aErr.EventSeverity);
            Assert.Equal("Copy failed", aErr.Message);
            Assert.Same(aInner, aErr.InnerException);
            Assert.Same(aErr, MELRADEXBaseSource.cMELRADEX.MELRADEX_ThreadException);

            // The error is the calling thread's MELRADEX_ThreadException. A new thread reads null
            // because the value is kept per thread.
            MELRADEXException aOtherThreads = aErr;
            Thread aThread = new Thread(() => aOtherThreads = MELRADEXBaseSource.cMELRADEX.MELRADEX_ThreadException);
            aThread.Start();
            aThread.Join();
            Assert.Null(aOtherThreads);
        }

        [Fact]
        public void BlankDescTakesTheExceptionsMessageAndSuffix()
        {
            // A blank description is replaced by the exception's message, and Suffix is appended
            // to it.
            Assert.Equal("disk full (retry)", MELRADEXBaseSource.MELRADEX_AssertErrAttach(new IOException("disk full"), "", " (retry)").Message);
        }

        [Fact]
        public void AppPathAndVersions()
        {
            Assert.Equal(Path.GetDirectoryName(typeof(MELRADEXBaseSourceTests).Assembly.Location) + Path.DirectorySeparatorChar, MELRADEXBaseSource.AppPath);
            Assert.Equal(typeof(BufferManager).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version, MELRADEXBaseSource.MELRADEX_AssemblyFileVersion());
            // The file version is expected from the library's assembly, and the product version
            // from the test assembly's informational version.
            Assert.Equal(typeof(MELRADEXBaseSourceTests).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion, MELRADEXBaseSource.MELRADEX_ProductVersion());
        }

        [Fact]
        public void MsgTokenRefusesThisUnsignedBuild()
        {
            Assert.ThrowsAny<Exception>(() => MELRADEXBaseSource.MELRADEX_MsgToken(0x0123456789ABCDEF));
        }
    }
}
