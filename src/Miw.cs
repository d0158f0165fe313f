/*
 * Keeps a running average over the last MiwCnt integers, using a ring buffer and a running sum.
 */
using System;

namespace _817_WPF
{
    public class Miw
    {
        public int[] aMiw = new int[100];
        public int aMiwIdx = 0;
        public int MiwCnt = 10;
        public long MiwSum = 0;
        public int AddedCnt = 0;

        public void Init(int Cnt)
        {
            MiwCnt = Cnt;
            aMiw = new int[Cnt];
            aMiwIdx = 0;
            MiwSum = 0;
            AddedCnt = 0;
            for (int i = 0; i < MiwCnt; i++)
                aMiw[i] = 0;
        }

        /// <summary>
        /// Overwrites the oldest slot and adjusts the sum. Get divides by the number of filled
        /// slots, e.g. Cnt 3 after 10 and 20 gives 15, and after 10, 20, 30, 40 gives 30.
        /// </summary>
        public void AddVal(int Val)
        {
            MiwSum -= aMiw[aMiwIdx];
            aMiw[aMiwIdx] = Val;
            MiwSum += aMiw[aMiwIdx];

            aMiwIdx++;
            if (aMiwIdx >= MiwCnt) aMiwIdx = 0;
            if (AddedCnt < MiwCnt) AddedCnt++;
        }

        public Int32 Get()
        {
            return (int)Math.Round((double)MiwSum / AddedCnt);
        }
    }
}
