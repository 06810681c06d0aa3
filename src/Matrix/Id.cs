using System;
using System.Threading;

namespace Matrix
{
    /// <summary>
    /// Provides a unique ID.
    /// </summary>
    public class Id
    {
        /// <summary>
        /// Shared by every caller in the process. The value grows until Reset is called.
        /// </summary>
        private static long id;
        private static string prefix = StringLookup.smethod_1(674317848);
        private static IdType idType = IdType.Numeric;
        private static readonly object syncRoot = new object();

        /// <summary>
        /// The type of the id.
        /// </summary>
        public static IdType Type
        {
            get { return idType; }
            set { idType = value; }
        }

        /// <summary>
        /// Gets a new unique (for the instance) id.
        /// </summary>
        /// <returns>A one time string id.</returns>
        /// <example>
        /// <code>
        /// string id = Id.GetNextId();
        /// </code>
        /// </example>
        public static string GetNextId()
        {
            // The lock keeps the type check and the id creation together when Type or Prefix
            // change at the same time.
            lock (syncRoot)
            {
                if (idType == IdType.Numeric)
                    return prefix + Interlocked.Increment(ref id);

                // Guid mode ignores the counter, so Reset has no effect on these ids.
                return prefix + Guid.NewGuid();
            }
        }

        /// <summary>
        /// Resets the id to zero. This is not necessary and should be used carefully.
        /// </summary>
        public static void Reset()
        {
            // This write is outside the lock. After a reset, numeric ids issued earlier can
            // repeat.
            id = 0;
        }

        /// <summary>
        /// Gets or sets the prefix for the id.
        /// </summary>
        public static string Prefix
        {
            get { return prefix; }
            // A null prefix is stored as empty, so ids never start with null text.
            set { prefix = value ?? string.Empty; }
        }
    }
}
