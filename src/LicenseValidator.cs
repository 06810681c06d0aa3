/*
 * Derives a 64-bit integrity key from the assembly's identity and from the metadata tokens of
 * nested types, and caches it in encrypted form. ComputeIntegrityKey is the entry point: after its
 * guards pass, it asks the shared XteaCipher for the cached value and builds and stores the key
 * only when that value is zero. The KeySeed classes call one another and MixFunctions to fold
 * several type tokens into one seed. Every public path runs the calling-assembly check and the
 * stack-frame check, and all cache access happens under a lock on the cipher instance.
 */
using System;
using System.Text;
using System.IO.Compression;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using System.Security.Principal;
using System.Windows.Forms;
using System.ComponentModel.Design;

internal static class LicenseValidator
{
    /// <summary>
    /// Holds the only copy of the cached key as two encrypted ints; ComputeIntegrityKey locks on
    /// this instance before every read and write.
    /// </summary>
    private static LicenseValidator.XteaCipher cipher = new LicenseValidator.XteaCipher();

    /// <summary>
    /// Returns 0 when either guard fails; otherwise returns the cached key, computing it on the
    /// first call that finds the cache at zero.
    /// </summary>
    internal static long ComputeIntegrityKey()
    {
        if (Assembly.GetCallingAssembly() != typeof(LicenseValidator).Assembly || !LicenseValidator.CheckCaller()) return 0;
        // The lock makes the read-compute-store sequence atomic, so two threads cannot both
        // compute and store the key.
        lock (LicenseValidator.cipher)
        {
            long key = cipher.Decrypt();
            // Zero stands for "not yet computed" because the constructor encrypts 0L; any other
            // value returned by Decrypt, including its guard-failure value, is returned unchanged.
            if (key == 0L)
            {
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                List<byte> arrayBuilder = new List<byte>();
                AssemblyName an;
                try
                {
                    an = executingAssembly.GetName();
                }
                catch
                {
                    // GetName can throw, so the name is parsed from FullName instead; both paths
                    // should give the same Name and token.
                    an = new AssemblyName(executingAssembly.FullName);
                }
                byte[] publicKeyToken = an.GetPublicKeyToken();
                // An empty token is treated like a missing one, so unsigned assemblies contribute
                // only their name bytes.
                if (publicKeyToken != null && publicKeyToken.Length == 0) publicKeyToken = null;
                if (publicKeyToken != null)
                {
                    arrayBuilder.AddRange(publicKeyToken);
                }
                arrayBuilder.AddRange(Encoding.Unicode.GetBytes(an.Name));
                int typeToken = LicenseValidator.GetTypeToken(typeof(LicenseValidator));
                // The seed comes from a chain of nested Derive calls (Four, One, Five, Two, Three,
                // Six) that ends in pure token arithmetic. Adding, removing or reordering types
                // can change these tokens and therefore the key.
                int seed = LicenseValidator.KeySeedFour.Derive();
                // Bytes of the type token and the seed are interleaved in this fixed order;
                // changing the order changes the key.
                arrayBuilder.Add((byte)(typeToken >> 24));
                arrayBuilder.Add((byte)(seed >> 16));
                arrayBuilder.Add((byte)(typeToken >> 8));
                arrayBuilder.Add((byte)seed);
                arrayBuilder.Add((byte)(typeToken >> 16));
                arrayBuilder.Add((byte)(seed >> 8));
                arrayBuilder.Add((byte)typeToken);
                arrayBuilder.Add((byte)(seed >> 24));
                int count = arrayBuilder.Count;
                // Each byte goes through an add-shift-xor step; for example, one byte of 1 gives
                // 1, then 1048577 after the << 20 add, then 1048833 after the >> 12 xor.
                ulong hash = 0UL;
                for (int i = 0; i != count; i++)
                {
                    hash += (ulong)arrayBuilder[i];
                    hash += hash << 20;
                    hash ^= hash >> 12;
                    // Each input byte is zeroed once it has been hashed, so the list does not keep
                    // the plain input.
                    arrayBuilder[i] = 0;
                }
                // Final avalanche steps; ulong arithmetic wraps silently, so the overflow here is
                // intended arithmetic.
                hash += hash << 6;
                hash ^= hash >> 22;
                hash += hash << 30;
                key = (long)hash;
                key ^= -5563885110440050371L;
                // Stores the finished key, so later calls return it through Decrypt without
                // hashing again.
                cipher.Encrypt(key);
            }
            return key;
        }
    }

    private static bool CheckCaller()
    {
        if (!LicenseValidator.IsTrustedCaller()) return false;
        return true;
    }

    private static bool IsTrustedCaller()
    {
        // Frame 0 is this method, 1 is CheckCaller and 2 is the guarded method, so frame 3 is
        // whoever called that method. A missing frame or method gives a null type and fails the
        // check.
        StackFrame frame = new StackTrace().GetFrame(3);
        MethodBase method = frame == null ? null : frame.GetMethod();
        Type type = method == null ? null : method.DeclaringType;
        if (type == typeof(RuntimeMethodHandle)) return false;
        if (type == null) return false;
        if (type.Assembly != typeof(LicenseValidator).Assembly) return false;
        return true;
    }

    private static int GetTypeToken(Type target)
    {
        Type type = target;
        return type.MetadataToken;
    }

    private sealed class KeySeedOne
    {
        internal static int Derive()
        {
            return LicenseValidator.MixFunctions.SubtractXor(LicenseValidator.GetTypeToken(typeof(LicenseValidator.KeySeedOne)), LicenseValidator.MixFunctions.NestedXor(LicenseValidator.MixFunctions.AddXor(typeof(LicenseValidator.KeySeedFive).MetadataToken, typeof(LicenseValidator.KeySeedFour).MetadataToken), LicenseValidator.MixFunctions.NestedXor(LicenseValidator.GetTypeToken(typeof(LicenseValidator.KeySeedTwo)) ^ 2001092219, LicenseValidator.KeySeedFive.Derive())));
        }
    }

    private sealed class KeySeedTwo
    {
        internal static int Derive()
        {
            return LicenseValidator.MixFunctions.NestedXor(LicenseValidator.MixFunctions.SubtractXor(527758446 ^ LicenseValidator.KeySeedThree.Derive(), typeof(LicenseValidator.KeySeedSix).MetadataToken), LicenseValidator.MixFunctions.AddXor(typeof(LicenseValidator.KeySeedFour).MetadataToken ^ typeof(LicenseValidator.KeySeedOne).MetadataToken, 1721367877));
        }
    }

    /// <summary>
    /// Keeps one 64-bit value encrypted across the low and high fields; Encrypt and Decrypt use the
    /// same key words and round count so that each undoes the other.
    /// </summary>
    private sealed class XteaCipher
    {
        private int low, high;

        /// <summary>
        /// Encrypts zero at construction so that, when the guards pass, an unused cache decrypts to
        /// 0L.
        /// </summary>
        internal XteaCipher()
        {
            Encrypt(0L);
        }

        /// <summary>
        /// When the guards fail it returns a fixed nonzero value instead of the stored one, and
        /// ComputeIntegrityKey passes that value straight back.
        /// </summary>
        internal long Decrypt()
        {
            // locking is done at the caller
            if (Assembly.GetCallingAssembly() != typeof(LicenseValidator.XteaCipher).Assembly
                || !LicenseValidator.CheckCaller()) return 2918384L;

            int[] key = new int[4] { 0x11111111, 0x22222222, 0x33333333, 0x44444444 };
            int s = low;
            int u = high;

            int sum = -1640531527;
            // The starting value equals 32 times the per-round step modulo 2^32, so the decrypt
            // loop walks back over exactly the values that Encrypt used.
            int i = -957401312;
            for (int _ = 0; _ != 32; _++)
            {
                u -= ((s << 4 ^ s >> 5) + s) ^ (i + key[(i >> 11 & 3)]);
                i -= sum;
                s -= ((u << 4 ^ u >> 5) + u) ^ (i + key[(i & 3)]);
            }
            // The local key words are cleared after use, and Encrypt does the same.
            for (int _ = 0; _ != 4; _++)
            {
                key[_] = 0;
            }

            // The cast to uint stops s from sign-extending into the high half; u becomes the high
            // 32 bits and s the low 32 bits, matching how Encrypt splits the value.
            ulong value = (ulong)u << 32;
            value |= (uint)s;
            return (long)value;
        }

        /// <summary>
        /// Does nothing when the guards fail, leaving the previous ciphertext in place.
        /// </summary>
        internal void Encrypt(long value)
        {
            // locking is done at the caller
            if (Assembly.GetCallingAssembly() != typeof(LicenseValidator.XteaCipher).Assembly
                || !LicenseValidator.CheckCaller()) return;

            int[] key = new int[4] { 0x11111111, 0x22222222, 0x33333333, 0x44444444 };
            int sum = -1640531527;
            // The low 32 bits go to s and the high 32 bits to u, so Decrypt must pack them back in
            // the same order.
            int s = (int)value;
            int u = (int)(value >> 32);
            for (int i = 0, _ = 0; _ != 32; _++)
            {
                s += ((u << 4 ^ u >> 5) + u) ^ (i + key[(i & 3)]);
                i += sum;
                u += ((s << 4 ^ s >> 5) + s) ^ (i + key[(i >> 11 & 3)]);
            }

            for (int _ = 0; _ != 4; _++)
            {
                key[_] = 0;
            }

            low = s;
            high = u;
        }
    }

    /// <summary>
    /// Int helpers that the KeySeed classes combine; they rely on default unchecked overflow, so
    /// the additions and subtractions wrap rather than throw.
    /// </summary>
    private static class MixFunctions
    {
        internal static int SubtractXor(int first, int second)
        {
            // Subtracting a negative constant is the same as adding 1877030748, with wraparound.
            return first ^ (second - -1877030748);
        }
        internal static int AddXor(int first, int second)
        {
            return (first - 176742770) ^ (second - 542570720);
        }
        internal static int NestedXor(int first, int second)
        {
            return first ^ ((second + 378985350) ^ (first - second));
        }
    }

    private sealed class KeySeedThree
    {
        internal static int Derive()
        {
            return LicenseValidator.MixFunctions.SubtractXor(LicenseValidator.GetTypeToken(typeof(LicenseValidator.KeySeedTwo)), LicenseValidator.GetTypeToken(typeof(LicenseValidator.KeySeedSix)) ^ LicenseValidator.MixFunctions.AddXor(LicenseValidator.GetTypeToken(typeof(LicenseValidator.KeySeedThree)), LicenseValidator.MixFunctions.NestedXor(LicenseValidator.GetTypeToken(typeof(LicenseValidator.KeySeedOne)), LicenseValidator.KeySeedSix.Derive())));
        }
    }

    private sealed class KeySeedFour
    {
        internal static int Derive()
        {
            return LicenseValidator.MixFunctions.NestedXor(LicenseValidator.MixFunctions.AddXor(LicenseValidator.GetTypeToken(typeof(LicenseValidator.KeySeedThree)), LicenseValidator.MixFunctions.NestedXor(LicenseValidator.GetTypeToken(typeof(LicenseValidator.KeySeedFour)), LicenseValidator.GetTypeToken(typeof(LicenseValidator.KeySeedFive)))), LicenseValidator.KeySeedOne.Derive());
        }
    }

    private sealed class KeySeedFive
    {
        internal static int Derive()
        {
            return LicenseValidator.MixFunctions.AddXor(LicenseValidator.MixFunctions.AddXor(LicenseValidator.KeySeedTwo.Derive(), LicenseValidator.MixFunctions.SubtractXor(LicenseValidator.GetTypeToken(typeof(LicenseValidator.KeySeedFive)), LicenseValidator.KeySeedThree.Derive())), LicenseValidator.GetTypeToken(typeof(LicenseValidator.KeySeedOne)));
        }
    }

    /// <summary>
    /// Uses only type tokens and calls no other Derive, which ends the chain of Derive calls.
    /// </summary>
    private sealed class KeySeedSix
    {
        internal static int Derive()
        {
            return LicenseValidator.MixFunctions.NestedXor(LicenseValidator.GetTypeToken(typeof(LicenseValidator.KeySeedSix)), LicenseValidator.MixFunctions.SubtractXor(LicenseValidator.GetTypeToken(typeof(LicenseValidator.KeySeedFour)), LicenseValidator.MixFunctions.AddXor(LicenseValidator.GetTypeToken(typeof(LicenseValidator.KeySeedThree)), LicenseValidator.MixFunctions.NestedXor(LicenseValidator.GetTypeToken(typeof(LicenseValidator.KeySeedTwo)), LicenseValidator.MixFunctions.SubtractXor(LicenseValidator.GetTypeToken(typeof(LicenseValidator.KeySeedFive)), LicenseValidator.GetTypeToken(typeof(LicenseValidator.KeySeedOne)))))));
        }
    }
}
