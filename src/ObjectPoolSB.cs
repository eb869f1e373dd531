/*
 * Pools StringBuilder objects with one ObjectPoolSBRingBuffer per managed thread. GetObject takes
 * a builder from the calling thread's buffer or creates one, and Back clears a builder and puts it
 * into the buffer of whichever thread calls it. The public counters tally gets, returns, creations
 * and drops.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading;

class ObjectPoolSB
{
    public static int iCreated = 0;
    public static int iGot = 0;
    public static int iBack = 0;
    public static int iDrop = 0;
    private static Dictionary<int, ObjectPoolSBRingBuffer> m_poolOfQueues = new Dictionary<int, ObjectPoolSBRingBuffer>();
    public static ObjectPoolSBRingBuffer RingBuffer()
    {
        var managedThreadId = Thread.CurrentThread.ManagedThreadId;
        ObjectPoolSBRingBuffer result = null;
        // The lock covers only the shared dictionary lookup and the lazy creation of the calling
        // thread's buffer.
        lock (m_poolOfQueues)
        {
            if (!m_poolOfQueues.ContainsKey(managedThreadId))
            {
                result = new ObjectPoolSBRingBuffer();
                m_poolOfQueues.Add(managedThreadId, result);
            }
            else
            {
                result = m_poolOfQueues[managedThreadId];
            }
        }

        return result;
    }

    public static StringBuilder GetObject()
    {
        var ringBuffer = RingBuffer();
        iGot++;
        return ringBuffer.Get(ref iCreated);
    }
    public static void Back(StringBuilder obj)
    {
        if (obj == null)
            return;
        obj.Length = 0;
        var ringBuffer = RingBuffer();
        iBack++;
        ringBuffer.Put(obj, ref iDrop);
    }
}
