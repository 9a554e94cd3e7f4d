/*
 * Pools byte arrays of 16384 bytes or more in one static list so that large buffers can be reused
 * instead of reallocated. GetBuffer takes an exact-size buffer, or the smallest one no more than
 * 64K larger than the request. If none fits, it allocates a new one, rounded up to a multiple of
 * 64K unless ExactSize is set. ReleaseBuffer puts the caller's array at the front of the list with
 * a one-minute expiry and keeps at most 50 entries by dropping the oldest. Both calls then run
 * PurgeExpiredBuffers. The list, byte total and next-expiry time are shared state guarded by
 * lock(m_BufferList), and logging happens only once the base instance exists and its log is
 * active.
 */
using System;
using System.Collections.Generic;

namespace LandaRia
{
    /// <summary>
    /// Pool of large byte buffers that can be re-used.
    /// </summary>
    public class BufferManager
    {
        /// <summary>
        /// Size threshold: GetBuffer allocates smaller requests directly, and ReleaseBuffer
        /// discards smaller arrays.
        /// </summary>
        private static int m_MinBuffsizeToPool = 16384;
        /// <summary>
        /// Newest releases are added at the front, so Last is always the oldest entry; the list
        /// also serves as the lock object for all pool state.
        /// </summary>
        private static LinkedList<BufferDefn> m_BufferList = new LinkedList<BufferDefn>();
        /// <summary>
        /// Earliest Expiration among pooled entries, or DBDateMax when nothing is pending, so a
        /// purge can skip the walk; GetBuffer does not lower it when it removes an entry, and the
        /// next purge walk recomputes it.
        /// </summary>
        private static DateTime m_NextExpire = MELRADEXBase.DBDateMax;
        /// <summary>
        /// Running total of the Bytes lengths in the list, adjusted on every add, reuse, eviction
        /// and purge.
        /// </summary>
        private static long m_BytesInPool;

        private class BufferDefn
        {
            public DateTime Expiration;
            public byte[] Bytes;
        }

        /// <summary>
        /// Get a buffer of at least the given size, from the pool when possible.
        /// </summary>
        /// <param name="BytesNeeded"></param>
        /// <param name="ExactSize"></param>
        /// <returns></returns>
        public static byte[] GetBuffer(int BytesNeeded, bool ExactSize = false)
        {
            byte[] aBuffer = null;

            // Zero or negative requests get a fresh empty array, which never touches the pool.
            if (BytesNeeded <= 0)
            {
                aBuffer = new byte[0];
                return aBuffer;
            }

            //-- small buffers are not pooled
            if (BytesNeeded < m_MinBuffsizeToPool)
            {
                aBuffer = new byte[BytesNeeded];
                if (MELRADEXBaseSource.IsMELRADEXCommonInitialized && MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive)
                {
                    MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg(string.Format("GetBuffer created non-pooled buffer with Bytes={0:n0}", BytesNeeded), true);
                }
                return aBuffer;
            }

            // Upper size bound for non-exact reuse; for example, a request for 20000 bytes accepts
            // a pooled buffer of 20000 to 85536 bytes.
            int aMaxBytes = BytesNeeded + 65536;
            lock (m_BufferList)
            {
                //-- find exact match or smallest buffer that fits
                BufferDefn aFound = null;
                // An exact length match ends the scan at once; otherwise the smallest fitting
                // buffer wins, and on ties the first found (most recently released) is kept. With
                // ExactSize only an exact match is taken.
                foreach (BufferDefn aDefn in m_BufferList)
                {
                    if (aDefn.Bytes.Length >= BytesNeeded)
                    {
                        if (aDefn.Bytes.Length == BytesNeeded)
                        {
                            aFound = aDefn;
                            break;
                        }
                        if (!ExactSize && aDefn.Bytes.Length <= aMaxBytes)
                        {
                            if (aFound == null || aDefn.Bytes.Length < aFound.Bytes.Length)
                            {
                                aFound = aDefn;
                            }
                        }
                    }
                }

                if (aFound != null)
                {
                    // Removing the entry hands the array to the caller; its bytes are returned as
                    // they are, so earlier contents may remain.
                    m_BufferList.Remove(aFound);
                    aBuffer = aFound.Bytes;
                    m_BytesInPool -= aBuffer.Length;
                    if (MELRADEXBaseSource.IsMELRADEXCommonInitialized && MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive)
                    {
                        MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg(string.Format("GetBuffer re-using buffer with Bytes={0:n0}, BytesNeeded={1:n0}, Pool Count={2:n0}, Pool Bytes={3:n0}", aFound.Bytes.Length, BytesNeeded, m_BufferList.Count, m_BytesInPool), true);
                    }
                }
                else
                {
                    // With no match, ExactSize allocates exactly the request; otherwise the size
                    // is rounded up to 64K, so 70000 gives ((70000+65535)>>16)<<16 = 2<<16 =
                    // 131072, while 65536 stays 65536.
                    if (ExactSize)
                    {
                        aBuffer = new byte[BytesNeeded];
                    }
                    else
                    {
                        //-- round up to multiple of 64K
                        aBuffer = new byte[((BytesNeeded + 65536 - 1) >> 16) << 16];
                    }
                    if (MELRADEXBaseSource.IsMELRADEXCommonInitialized && MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive)
                    {
                        MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg(string.Format("GetBuffer created new buffer. Bytes={0:n0}, BytesNeeded={1:n0}, Pool Count={2:n0}, Pool Bytes={3:n0}", aBuffer.Length, BytesNeeded, m_BufferList.Count, m_BytesInPool), true);
                    }
                }

                // The purge runs inside the same lock, which Monitor lets the same thread enter
                // again.
                PurgeExpiredBuffers();
            }
            return aBuffer;
        }

        /// <summary>
        /// Return a buffer to the pool.
        /// </summary>
        /// <param name="Buffer"></param>
        public static void ReleaseBuffer(ref byte[] Buffer)
        {
            // A null argument is ignored; every other path sets the caller's variable to null,
            // because ref lets the pool take the array away from the caller.
            if (Buffer == null)
            {
                return;
            }

            // Arrays under 16384 bytes are never pooled, and once the pool holds 50 or more
            // entries only arrays of at least 262144 bytes are accepted, which then evict the
            // oldest.
            lock (m_BufferList)
            {
                //-- small buffers, or pool full and buffer not large, are not pooled
                if (Buffer.Length < m_MinBuffsizeToPool || (m_BufferList.Count >= 50 && Buffer.Length < 262144))
                {
                    if (MELRADEXBaseSource.IsMELRADEXCommonInitialized && MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive)
                    {
                        MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg(string.Format("ReleaseBuffer released non-pooled buffer with Bytes={0:n0}", Buffer.Length), true);
                    }
                    Buffer = null;
                    return;
                }

                BufferDefn aDefn = new BufferDefn();
                aDefn.Bytes = Buffer;
                // Uses UTC time, matching the comparison in PurgeExpiredBuffers.
                aDefn.Expiration = DateTime.UtcNow.AddMinutes(1);
                m_BytesInPool += aDefn.Bytes.Length;
                if (MELRADEXBaseSource.IsMELRADEXCommonInitialized && MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive)
                {
                    MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg(string.Format("ReleaseBuffer Bytes={0:n0}, Pool Count={1:n0}, Pool Bytes={2:n0}", aDefn.Bytes.Length, m_BufferList.Count + 1, m_BytesInPool), true);
                }

                // Keeps m_NextExpire at the earliest pending expiry so that the purge wakes up in
                // time.
                if (aDefn.Expiration < m_NextExpire)
                {
                    m_NextExpire = aDefn.Expiration;
                }
                m_BufferList.AddFirst(aDefn);

                //-- drop oldest buffer when pool is over its limit
                if (m_BufferList.Count > 50)
                {
                    // Adding at the front left 51 entries, so the tail (the oldest release) is
                    // removed to bring the count back to 50.
                    LinkedListNode<BufferDefn> aLast = m_BufferList.Last;
                    m_BufferList.Remove(aLast);
                    m_BytesInPool -= aLast.Value.Bytes.Length;
                    if (MELRADEXBaseSource.IsMELRADEXCommonInitialized && MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive)
                    {
                        MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg(string.Format("Released old buffer. Bytes={0:n0}, Pool Count={1:n0}, Pool Bytes={2:n0}", aLast.Value.Bytes.Length, m_BufferList.Count, m_BytesInPool), true);
                    }
                    // Clears the evicted entry's reference to its array.
                    aLast.Value.Bytes = null;
                }

                Buffer = null;
                PurgeExpiredBuffers();
            }
        }

        /// <summary>
        /// Release pooled buffers whose expiration has passed.
        /// </summary>
        public static void PurgeExpiredBuffers()
        {
            lock (m_BufferList)
            {
                // Fast path: the list is walked only once the earliest known expiry has passed.
                if (DateTime.UtcNow >= m_NextExpire)
                {
                    // Entries expiring at or before the snapshot are dropped, and m_NextExpire is
                    // rebuilt from the survivors. Example: entries expire at 10:00:30 and 10:01:10
                    // and the purge runs at 10:00:40; the first is removed and m_NextExpire
                    // becomes 10:01:10.
                    DateTime aExpire = m_NextExpire;
                    m_NextExpire = MELRADEXBase.DBDateMax;
                    if (m_BufferList.Count > 0)
                    {
                        LinkedListNode<BufferDefn> aNode = m_BufferList.First;
                        do
                        {
                            if (aNode.Value.Expiration <= aExpire)
                            {
                                LinkedListNode<BufferDefn> aRemove = aNode;
                                // Moves to the next node before Remove, because a removed node no
                                // longer links to the rest of the list.
                                aNode = aNode.Next;
                                m_BufferList.Remove(aRemove);
                                m_BytesInPool -= aRemove.Value.Bytes.Length;
                                if (MELRADEXBaseSource.IsMELRADEXCommonInitialized && MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive)
                                {
                                    MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg(string.Format("PurgeExpiredBuffers released old buffer. Bytes={0:n0}, Pool Count={1:n0}, Pool Bytes={2:n0}", aRemove.Value.Bytes.Length, m_BufferList.Count, m_BytesInPool), true);
                                }
                                aRemove.Value.Bytes = null;
                            }
                            else
                            {
                                // A surviving entry can lower the rebuilt next-expiry time.
                                if (aNode.Value.Expiration < m_NextExpire)
                                {
                                    m_NextExpire = aNode.Value.Expiration;
                                }
                                aNode = aNode.Next;
                            }
                        } while (aNode != null);
                    }
                }
            }
        }
    }
}
