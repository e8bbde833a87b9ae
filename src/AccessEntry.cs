/*
 * Holds a name and a flag set, and answers write and delete checks by masking the flags with
 * looked-up integer constants. The four flag properties each do one mask-and-compare. CanWrite and
 * CanDelete first test a separate mask to pick which pair of properties applies, then use the
 * alternate argument to choose within that pair.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Web;

namespace App
{
    internal class AccessEntry
    {
        string name;
        AccessEntryFlags flags;
        /// <summary>
        /// Both values are stored as given and only read afterwards; nothing here checks name for
        /// null.
        /// </summary>
        internal AccessEntry(string name, AccessEntryFlags flags)
        {
            this.name = name;
            this.flags = flags;
    
        }
        
        internal bool PrimaryFlag
        {
            // Each flag property casts the enum to int, masks it and compares the result with a
            // second constant, so it is true only when the masked bits equal that exact pattern,
            // not merely when some bit is set.
            get { return ((int) flags & IntConstants.GetConstant(6955)) == IntConstants.GetConstant(6959); }
        }
        internal bool PrimaryFlagAlt
        {
            get { return ((int) flags & IntConstants.GetConstant(6963)) == IntConstants.GetConstant(6967); }
        }
        public bool SecondaryFlag
        {
            get { return ((int) flags & IntConstants.GetConstant(6971)) == IntConstants.GetConstant(6975); }
        }
        public bool SecondaryFlagAlt
        {
            get { return ((int) flags & IntConstants.GetConstant(6979)) == IntConstants.GetConstant(6983); }
        }
        public string Name
        {
            get { return name; }
        }
        public AccessEntryFlags Flags
        {
            get { return flags; }
        }
        public bool CanWrite(bool alternate)
        {
            // This masked test chooses between the primary and secondary property pairs; alternate
            // then picks the plain or Alt member of that pair.
            if (((int) flags & IntConstants.GetConstant(6987)) != IntConstants.GetConstant(6991))
            {
                if (!alternate)
                {
                    return PrimaryFlag;
                }
                return PrimaryFlagAlt;
            }
            if (!alternate)
            {
                return SecondaryFlag;
            }
            return SecondaryFlagAlt;
        }
        public bool CanDelete(bool alternate)
        {
            if (((int) flags & IntConstants.GetConstant(6995)) != IntConstants.GetConstant(6999))
            {
                // On this branch the result comes from a constant alone, so alternate and the
                // other flag bits have no effect.
                return IntConstants.GetConstant(7003) != 0;
            }
            if (!alternate)
            {
                return SecondaryFlag;
            }
            return SecondaryFlagAlt;
        }
    }
}
