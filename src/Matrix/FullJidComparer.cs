using System.Collections.Generic;

namespace Matrix
{
    /// <summary>
    /// Implements IComparer to compare the whole Jid
    /// </summary>
    public class FullJidComparer : IComparer<Jid>
    {
        /// <summary>
        /// Compares the full string form of each Jid, so Jids that differ only in resource are not
        /// equal.
        /// </summary>
        public int Compare(Jid x, Jid y)
        {
            if (x != null && y != null)
            {
                if (x.ToString() == y.ToString())
                    return 0;

                return string.Compare(x.ToString(), y.ToString());
            }

            // Null sorts before any non-null Jid, and two nulls are equal.
            if (x == null)
            {
                if (y == null)
                {
                    // If x is null and y is null, they're
                    // equal. 
                    return 0;
                }

                // If x is null and y is not null, y
                // is greater.
                return -1;
            }

            // If x is not null and y is null, x is greater.
            return 1;
        }
    }
}
