/*
 * Checks that BufferManager hands a released buffer to the next request it fits, and how exact,
 * small and zero sizes are met. The shared collection keeps these tests from running beside the
 * other tests that use MELRADEXBaseSource.
 */
using Xunit;

namespace LandaRia.Tests
{
    [Collection("MELRADEXBaseSource")]
    public class BufferManagerTests
    {
        [Fact]
        public void ReleasedBufferIsHandedToTheNextFittingRequest()
        {
            byte[] aBuffer = BufferManager.GetBuffer(100000);
            byte[] aReleased = aBuffer;
            // The buffer can be larger than asked: 100000 bytes are met with 131072.
            Assert.Equal(131072, aBuffer.Length);
            BufferManager.ReleaseBuffer(ref aBuffer);
            // ReleaseBuffer clears the caller's reference, so the caller keeps no handle to the
            // pooled buffer.
            Assert.Null(aBuffer);
            Assert.Same(aReleased, BufferManager.GetBuffer(100000));
        }

        [Fact]
        public void ExactSizeSmallAndZeroRequests()
        {
            byte[] aExact = BufferManager.GetBuffer(200000, true);
            byte[] aReleased = aExact;
            Assert.Equal(200000, aExact.Length);
            BufferManager.ReleaseBuffer(ref aExact);
            Assert.Equal(199999, BufferManager.GetBuffer(199999, true).Length);
            Assert.Same(aReleased, BufferManager.GetBuffer(200000, true));

            Assert.Equal(1000, BufferManager.GetBuffer(1000).Length);
            Assert.Empty(BufferManager.GetBuffer(0));
        }
    }
}
