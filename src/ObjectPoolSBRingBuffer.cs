/*
 * Holds up to 100 StringBuilders in first-in, first-out order. Put writes at iEnd and Get reads at
 * iStart, both wrapping modulo iSize, and iCount tells full from empty because both cases leave
 * iStart equal to iEnd.
 */
using System.Text;

class ObjectPoolSBRingBuffer
{
    private int iCount = 0;
    private int iStart = 0, iEnd = 0;
    private StringBuilder[] RingBuffer = new StringBuilder[100];
    private int iSize = 100;

    public void Put(StringBuilder elem, ref int iDrop)
    {
        // When the buffer is full, the builder is not stored and is counted in iDrop.
        if (iCount == iSize)
        {
            iDrop++;
            return; // не помещается
        }

        RingBuffer[iEnd] = elem;
        iEnd = (iEnd + 1) % iSize;
        iCount++;
    }

    public StringBuilder Get(ref int iCreated)
    {
        if (iCount == 0)
        {
            iCreated++;
            return new StringBuilder() { Length = 0 }; // очередь пуста, создаем новый элемент
        }

        StringBuilder elem = RingBuffer[iStart];
        elem.Length = 0;
        iStart = (iStart + 1) % iSize;
        iCount--;
        return elem;
    }
}
