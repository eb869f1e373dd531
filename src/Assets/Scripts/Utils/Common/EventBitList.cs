/*
 * Stores a set of integer event ids as bits packed into a list of 32-bit words, loaded from text
 * and written back to text through XmlUtils.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Utils.Common
{
    class EventBitList
    {
        private List<int> lst;

        public EventBitList(string str)
        {
            lst = XmlUtils.ConvertToList(str);
        }

        public void Init(string str)
        {
            lst = XmlUtils.ConvertToList(str);
        }

        public void Add(int eventId)
        {
            // The word index is eventId / 32 and the bit is eventId % 32, so id 70 sets bit 6
            // (flag 64) of word 2, after the list is first padded with zero words up to three
            // entries.
            int longNumber = eventId / 32;
            int flag = 1 << (eventId % 32);
            for (int i = lst.Count; i < longNumber + 1; i++)
                lst.Add(0);

            lst[longNumber] |= flag;
        }

        public bool HaveEvent(int eventId)
        {
            int longNumber = eventId / 32;
            int flag = 1 << (eventId % 32);
            // Ids beyond the stored words count as absent rather than indexing past the list.
            if (lst.Count < longNumber + 1)
                return false;

            return (lst[longNumber] & (flag)) == flag;
        }

        public override string ToString()
        {          
            return XmlUtils.ConvertToString(lst);
        }
    }
}
