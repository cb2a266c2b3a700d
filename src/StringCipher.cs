using System;

namespace DrataLin
{
    public static class StringCipher
    {
        // The owner keeps the decoding of the FTP credentials out of this source (shared/DESIGN.md).
        public static string Decrypt(string cipherText, string passPhrase)
        {
            throw new NotSupportedException("StringCipher.Decrypt is not part of this source");
        }
    }
}
