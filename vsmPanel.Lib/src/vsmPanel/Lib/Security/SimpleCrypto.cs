namespace vsmPanel.Lib.Security
{
    /// <summary>
    /// Provides simple XOR encryption with a known key.
    /// Used for security through obscurity for sensitive keys
    /// and credentials stored in persistent data.
    /// </summary>
    public class SimpleCrypto
    {
        /// <summary>
        /// The well known key (placeholder value).
        /// </summary>
        protected byte[] m_aKey = new byte[16] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Creates a new SimpleCrypto instance which encrypts
        /// and decrypts using a well known key.
        /// </summary>
        public SimpleCrypto()
        {
        }
        /// <summary>
        /// Creates a new SimpleCrypto instance which encrypts
        /// and decrypts using the given key.
        /// </summary>
        /// <param name="aKey">The encryption key</param>
        public SimpleCrypto(byte[] aKey)
        {
            // The array is used as given. Encrypt cycles through its bytes, so its length sets the
            // repeat period.
            m_aKey = aKey;
        }

        /// <summary>
        /// Encrypts the given data using the given key.
        /// </summary>
        /// <param name="aData">The data to encrypt</param>
        /// <returns>The encrypted data</returns>
        public byte[] Encrypt(byte[] aData)
        {
            // The output always has the same length as the input.
            byte[] aRet = new byte[aData.Length];

            int n = 0;

            // Simple XOR encryption to prevent accidental cleartext key reading in persistent storage
            for(int i = 0; i < aData.Length; i++)
            {
                // Byte i uses key byte i mod key length. With a 16-byte key, data byte 17 reuses
                // key byte 1.
                aRet[i] = (byte)((aData[i] ^ m_aKey[n]) & 0xFF);
                n++;
                if(n == m_aKey.Length)
                {
                    n = 0;
                }
            }

            return aRet;
        }

        /// <summary>
        /// Decrypts the given encrypted data using the given key.
        /// </summary>
        /// <param name="aData">The data to decrypt</param>
        /// <returns>The clear data</returns>
        public byte[] Decrypt(byte[] aData)
        {
            // XOR with the same key stream is its own inverse, so decryption is the same
            // operation.
            return Encrypt(aData);
        }
    }
}
