using System;

namespace movie2thumbpic_ver4
{
    /// <summary>
    /// Bits combine with |; test each with HasFlag or a mask.
    /// </summary>
    [Flags]
    enum MultiHue : short
    {
        U = 1 << 3,
        S = 1 << 2,
        I = 1 << 1,
        B = 1 << 0,
        /// <summary>
        /// R is zero, so HasFlag(R) is always true.
        /// </summary>
        R = 0,
    }
}
