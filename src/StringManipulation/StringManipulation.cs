using System;
using System.Text;

namespace Talvitra.StringManipulation
{
    public static class StringManipulation
    {
        /// <exception cref="Exception">if isThrowExeptionInCaseOfError is set and string contains not-hex-symbols then Exception is thrown</exception>
        public static byte[] StringToByteArray(string hex, bool isThrowExeptionInCaseOfSpace = false, bool isThrowExeptionInCaseOfError = false)
        {
            var sb = new StringBuilder();
            // Input is upper-cased first, so "ab" and "AB" both give 0xAB. A null hex throws
            // NullReferenceException here.
            foreach (var c in hex.ToUpper().Trim().ToCharArray())
            {
                //symbols 0-9, a-f, A-F are considered excluding other symbols such as g-z, whitespaces (' ','\t'), line breaks ('\r','\n'), etc.
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'F'))
                    sb.Append(c);
                else if (isThrowExeptionInCaseOfError)
                {
                    // Space and tab throw only when both flags are set. With
                    // isThrowExeptionInCaseOfError false, every non-hex character is silently
                    // dropped, space or not.
                    if (c == ' ' || c == '\t')
                    {
                        if (isThrowExeptionInCaseOfSpace)
                            throw new Exception("Converting error: string contains not HEX symbols");
                    }
                    else
                        throw new Exception("Converting error: string contains not HEX symbols");

                }
            }

            var hexString = sb.ToString();
            // Returns null, not an empty array, when no hex digit remains, e.g. for "" or " -- ".
            if (string.IsNullOrEmpty(hexString))
                return null;

            // An odd digit count is padded on the left, so "ABC" becomes "0ABC" and yields { 0x0A,
            // 0xBC }.
            if (hexString.Length % 2 > 0)
                hexString = "0" + hexString;

            int numChars = (hexString.Length / 2) * 2;

            byte[] bytes = new byte[numChars / 2];
            for (int i = 0; i < numChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hexString.Substring(i, 2), 16);
            return bytes;
        }

        /// <summary>
        ///     Removes all characters except letters, digits, '.' and '_' from a given string.
        /// </summary>
        public static string RemoveSpecialCharacters(string str)
        {
            var sb = new StringBuilder();

            // Only ASCII letters and digits pass, so "Ä-b c.d" gives "bc.d". A null str throws
            // NullReferenceException.
            foreach (var c in str)
                if (c >= '0' && c <= '9' || c >= 'A' && c <= 'Z' || c >= 'a' && c <= 'z' || c == '.' || c == '_')
                    sb.Append(c);

            return sb.ToString();
        }
    }
}
