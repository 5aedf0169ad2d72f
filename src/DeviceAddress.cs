/*
 * Base for addresses made of integer parts parsed from comma-separated text, where each part has a
 * fixed prefix. Comparison and equality go part by part and treat -1 in either address as matching
 * any value.
 */
using System;

namespace DaldeNor
{
    abstract class DeviceAddress : IComparable<DeviceAddress>
    {
        protected DeviceAddress(int[] addressParts)
        {
            AddressParts = addressParts;
        }

        protected int[] AddressParts { get; }

        static int ParsePart(string value, string prefix)
        {
            value = value.Trim();
            if (!value.StartsWith(prefix))
                throw new ArgumentException("Unrecognized part prefix.");
            value = value.Substring(prefix.Length);
            return Int32.Parse(value);
        }

        /// <summary>
        /// Example: "A1, B2" with prefixes A and B gives [1, 2], as each part is trimmed before its
        /// prefix is checked. A wrong part count or prefix throws ArgumentException, and
        /// non-numeric text throws from Int32.Parse.
        /// </summary>
        protected static int[] Parse(string value, params string[] prefixes)
        {
            var parts = value.Split(',');
            if (parts.Length != prefixes.Length)
                throw new ArgumentException("Wrong number of parts in address.");
            var result = new int[parts.Length];
            for(int i = 0; i < result.Length; ++i)
            {
                result[i] = ParsePart(parts[i], prefixes[i]);
            }
            return result;
        }

        /// <summary>
        /// Parts are compared in order up to the first differing pair, and positions where either
        /// side is -1 are skipped, so [1, -1] and [1, 5] compare equal.
        /// </summary>
        public int CompareTo(DeviceAddress other)
        {
            for (int i = 0; i < AddressParts.Length; ++i)
            {
                if (AddressParts[i] != -1 && other.AddressParts[i] != -1)
                {
                    if (AddressParts[i] < other.AddressParts[i])
                        return -1;
                    if (AddressParts[i] > other.AddressParts[i])
                        return 1;
                }
            }
            return 0;
        }

        public override int GetHashCode()
        {
            // Any part may be a -1 wildcard that equals every value, so no part value can take
            // part in the hash; addresses of one kind all have the same part count.
            return AddressParts.Length;
        }

        public override bool Equals(object obj)
        {
            if (obj is DeviceAddress other)
            {
                return this.CompareTo(other) == 0;
            }
            return false;
        }
    }
}
