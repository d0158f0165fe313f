/*
 * Serializable row pairing an integer Lux value with an integer Prozent value.
 */
using System;

namespace _817_WPF
{
    [Serializable]
    public class BrightZeile
    {
        public int Lux { get; set; }
        public int Prozent { get; set; }

        public BrightZeile()
        {
        }
    }
}
