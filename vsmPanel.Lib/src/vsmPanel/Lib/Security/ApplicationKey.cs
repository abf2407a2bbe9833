using System;

namespace vsmPanel.Lib.Security
{
    /// <summary>
    /// Represents an application key which matches an application ID.
    /// The key can either be validated or calculated depending on the constructor used.
    /// </summary>
    public class ApplicationKey
    {
        /// <summary>
        /// The separator used to print or parse application keys.
        /// </summary>
        private const string Separator = "-";

        private short[] m_aKey;

        /// <summary>
        /// Creates a new Application Key from a given application ID.
        /// </summary>
        /// <param name="nApplicationID">The application ID per vsmPanel</param>
        /// <returns>An representation of an application key
        /// which matches the application ID</returns>
        public static ApplicationKey CreateNew(short nApplicationID)
        {
            // Each part is a wrapping 16-bit value. The four parts sum to the application ID
            // modulo 65536, and the split points are random.
            Random oRand = new Random();

            short v1, v2;
            short[] aKey = new short[4];

            v1 = (short) oRand.Next();
            // For example, ID 100 with v1 = 30 gives v2 = 70. aKey[0] = 10 gives aKey[1] = 20, and
            // aKey[2] = 50 gives aKey[3] = 20; the parts sum to 100.
            v2 = (short) (nApplicationID - v1);

            aKey[0] = (short) oRand.Next();
            aKey[1] = (short) (v1 - aKey[0]);

            aKey[2] = (short) oRand.Next();
            aKey[3] = (short) (v2 - aKey[2]);

            return new ApplicationKey(aKey);
        }
        
        /// <summary>
        /// Parses the given string and tries to return a valid
        /// ApplicationKey object assuming it was previously
        /// formatted using this class.
        /// </summary>
        /// <param name="sKey">The string to parse</param>
        /// <returns>The parsed (and valid) ApplicationKey instance, or null
        /// if the given string is not a valid application key</returns>
        public static ApplicationKey Parse(string sKey)
        {
            ApplicationKey oKey = null;

            // ToString never emits uppercase A-F because it maps them to other letters. A string
            // containing them is rejected before the letters are mapped back.
            if (sKey.IndexOfAny(new char[] { 'A', 'B', 'C', 'D', 'E', 'F' }) < 0)
            {
                sKey = sKey.Replace('H', 'A');
                sKey = sKey.Replace('W', 'B');
                sKey = sKey.Replace('Y', 'C');
                sKey = sKey.Replace('G', 'D');
                sKey = sKey.Replace('K', 'E');
                sKey = sKey.Replace('R', 'F');

                // Empty entries are removed, so repeated separators are tolerated, but exactly
                // four groups of exactly four characters are accepted.
                string[] aParts = sKey.Split(new string[] { Separator }, StringSplitOptions.RemoveEmptyEntries);

                if (4 == aParts.Length)
                {
                    try
                    {
                        foreach(string sPart in aParts)
                        {
                            if (4 != sPart.Length)
                            {
                                throw new ArgumentException();
                            }
                        }

                        string[] aHex = new string[4];
                        // This undoes the byte interleaving of ToString. For keys 0x1234 and
                        // 0x5678 the groups are "3456" and "7812", and this rebuilds "12" + "34" =
                        // "1234".
                        aHex[0] = aParts[1].Substring(2, 2) + aParts[0].Substring(0, 2);
                        aHex[1] = aParts[0].Substring(2, 2) + aParts[1].Substring(0, 2);
                        aHex[2] = aParts[3].Substring(2, 2) + aParts[2].Substring(0, 2);
                        aHex[3] = aParts[2].Substring(2, 2) + aParts[3].Substring(0, 2);

                        short[] aKey = new short[aHex.Length];
                        for (int n = 0; n < aHex.Length; n++)
                        {
                            // Any non-hex text throws, and the catch below turns that into a null
                            // result. The ushort value is reinterpreted as short, so "FFFF"
                            // becomes -1.
                            aKey[n] = (short) ushort.Parse(aHex[n], System.Globalization.NumberStyles.HexNumber);
                        }

                        oKey = new ApplicationKey(aKey);
                    }
                    catch(Exception)
                    {
                    }
                }
            }

            return oKey;
        }

        /// <summary>
        /// Constructor that creates an ApplicationKey from a short[] containing
        /// 4 valid key bytes, assumed to have been calculated beforehand.
        /// </summary>
        /// <param name="aKey">The short[] key to create from</param>
        private ApplicationKey(short[] aKey)
        {
            // The array is stored as given. CreateNew and Parse each pass a fresh four-element
            // array, and the other members index only 0-3.
            m_aKey = aKey;
        }

        /// <summary>
        /// Calculates the application ID corresponding to the current key.
        /// </summary>
        /// <returns>The application ID</returns>
        public short CalculateApplicationID()
        {
            // The int sum is truncated back to 16 bits, matching the wrapping split made in
            // CreateNew.
            return (short) (m_aKey[0]+m_aKey[1]+m_aKey[2]+m_aKey[3]);
        }
        
        /// <summary>
        /// Returns the string representation of this ApplicationKey
        /// object. This string can later be passed to
        /// ApplicationKey.Parse() in order to get an
        /// ApplicationKey object back.
        /// </summary>
        /// <returns>The string representation of this object</returns>
        public override string ToString()
        {
            string[] aHex = new string[m_aKey.Length];
            for(int n = 0; n < aHex.Length; n++)
            {
                // X4 always gives four uppercase digits, so the two-character substrings below are
                // always in range.
                aHex[n] = ((ushort) m_aKey[n]).ToString("X4");
            }

            System.Text.StringBuilder oSB = new System.Text.StringBuilder();
            // Each group pairs the low byte of one key part with the high byte of its partner.
            // Parse depends on this exact order.
            oSB.Append(aHex[0].Substring(2, 2));
            oSB.Append(aHex[1].Substring(0, 2));
            oSB.Append(Separator);
            oSB.Append(aHex[1].Substring(2, 2));
            oSB.Append(aHex[0].Substring(0, 2));
            oSB.Append(Separator);
            oSB.Append(aHex[2].Substring(2, 2));
            oSB.Append(aHex[3].Substring(0, 2));
            oSB.Append(Separator);
            oSB.Append(aHex[3].Substring(2, 2));
            oSB.Append(aHex[2].Substring(0, 2));

            // The separator is not among the replaced characters, so Parse can still split on it.
            return oSB.ToString().Replace('A', 'H').Replace('B', 'W').Replace('C', 'Y').Replace('D', 'G').Replace('E', 'K').Replace('F', 'R');
        }

        /// <summary>
        /// Indicates whether this instance and the specified object are equal.
        /// </summary>
        /// <param name="obj">Another object to compare to. </param>
        /// <returns>true if obj and this instance are the same
        /// type and have equal key bytes; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            if (null == obj || this.GetType() != obj.GetType())
            {
                return false;
            }

            return Tools.ArrayCompareDeep<short>(m_aKey, ((ApplicationKey) obj).m_aKey, true) == 0;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // Equal keys give equal hashes, as Equals requires.
            return m_aKey[0] ^ m_aKey[1] ^ m_aKey[2] ^ m_aKey[3];
        }
    }
}
