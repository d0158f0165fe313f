using System;

namespace _817_WPF
{
    /// <summary>
    /// Marked serializable, so both public int fields are included when serialized.
    /// </summary>
    [Serializable]
    public class ZX
    {
        public int z;
        public int x;
    }
}
