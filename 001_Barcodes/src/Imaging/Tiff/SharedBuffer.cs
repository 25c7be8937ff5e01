/*
 * Keeps one lazily created 4000-byte buffer in a static field, handed out by GetInstance and
 * dropped by ReleaseInstance so that a later GetInstance builds a fresh one.
 */
using System;

namespace Imaging.Tiff
{
    class SharedBuffer
    {
        /// <summary>
        /// Both paths return null, since instance is null at each return; callers get null back
        /// either way.
        /// </summary>
        internal static SharedBuffer ReleaseInstance()
        {
            if (instance != null)
            {
                instance = null;
                return instance;
            }
            return instance;
        }

        
        internal static SharedBuffer GetInstance()
        {
            if (instance == null)
            {
                instance = new SharedBuffer();
            }
            return instance;
        }

        private static SharedBuffer instance;
        internal byte[] Buffer;
        internal int Position;
        internal SharedBuffer Previous;
        internal SharedBuffer Next;
        internal SharedBuffer Self;
        internal SharedBuffer()
        {
            this.Buffer = new byte[4000];
            this.Position = 0;
            this.Previous = null;
            this.Next = null;
            this.Self = this;
        }
    }
}
