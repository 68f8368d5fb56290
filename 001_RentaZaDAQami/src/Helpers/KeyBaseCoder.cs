using System;

namespace RentaZa.DAQami.Helpers
{
    /// <summary>
    /// Decodes a licence key part written in the 32-letter key alphabet (A to Z and 2 to 9 without
    /// I, O, 0 and 1). Each character is one base-32 digit, the first character the most
    /// significant, so five characters give a value of 25 bits.
    /// </summary>
    public static class KeyBaseCoder
    {
        private const string ALPHABET = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        public static Int32 DecodeInt32(String keyPart)
        {
            Int32 value = 0;
            foreach (Char ch in keyPart)
            {
                // The caller has already checked the alphabet and upper-cased the part.
                int digit = ALPHABET.IndexOf(ch);
                value = value * ALPHABET.Length + digit;
            }
            return value;
        }
    }
}
