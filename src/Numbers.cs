// The constant table that Numbers and IntConstants read is hidden and not part of this source, so
// every lookup throws; the start and every job that reads a constant end there.
using System;

namespace App
{
    internal class Numbers
    {
        private const string Hidden = "The constant table is hidden and not part of this source.";

        internal static int GetConstant(int offset)
        {
            throw new NotSupportedException(Hidden);
        }

        internal static float GetFloatConstant(int offset)
        {
            throw new NotSupportedException(Hidden);
        }
    }

    /// <summary>
    /// The same constant lookup under a second name.
    /// </summary>
    internal class IntConstants : Numbers
    {
    }
}
