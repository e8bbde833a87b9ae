using System;

namespace App
{
    /// <summary>
    /// Header rule flags; their bits come from the hidden constant table, so none is named here.
    /// </summary>
    [Flags]
    internal enum AccessEntryFlags
    {
    }
}
