using System.Collections.Generic;

namespace Matrix
{
    /// <summary>
    /// Orders Jids by their bare form only, so two Jids that share a bare form compare equal.
    /// </summary>
    public class BareJidComparer : IComparer<Jid>
    {
        public int Compare(Jid x, Jid y)
        {
            if (x != null && y != null)
            {
                // An equal bare form returns 0 before the ordinal-insensitive culture compare
                // runs.
                if (x.Bare == y.Bare)
                    return 0;

                return string.Compare(x.Bare, y.Bare);
            }

            // A null Jid sorts before any non-null Jid.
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
