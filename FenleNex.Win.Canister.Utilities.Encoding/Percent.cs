/*
 * Percent-encodes or decodes each backslash-separated segment of a Windows-style path by swapping
 * characters for %XX sequences. Encode and Decode both go through CreateReturnString, which splits
 * the path and sends every segment through ReplaceChars. FULL mode swaps a fixed set of reserved
 * characters plus every dot and space. LTFS mode swaps the reserved set, then only a trailing dot
 * or space on each segment.
 */
using System;
using System.Linq;
using System.Reflection;
using log4net;

namespace FenleNex.Win.Canister.Utilities.Encoding
{
    public static class Percent
    {
        public enum EncodeType
        {
            FULL,
            LTFS,
        }
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        public static string Encode(string input, EncodeType encoding = EncodeType.LTFS)
        {
            return CreateReturnString(input, encoding);
        }

        public static string Decode(string input, EncodeType encoding = EncodeType.LTFS)
        {
            return CreateReturnString(input, encoding, true);
        }

        private static string CreateReturnString(string input, EncodeType encoding, bool decode = false)
        {
            if (string.IsNullOrEmpty(input)) return input;
            // Leading backslashes are stripped and not restored, so "\\a\\b" comes back as "a\\b".
            // Because the path is split on backslashes, a segment never contains one.
            string[] directories = input.TrimStart('\\').Split('\\');
            directories = Array.ConvertAll(directories, dir => ReplaceChars(dir, encoding, decode));

            return String.Join("\\", directories);
        }

        private static string ReplaceChars(string input, EncodeType encoding, bool decode)
        {
            switch (encoding)
            {
                case EncodeType.FULL : return ReplaceFullChar(input, decode);
                // The trailing-character pass runs on text that is already encoded, so "file?."
                // becomes "file%3F." and then "file%3F%2E".
                case EncodeType.LTFS : return ReplaceLastChar(ReplaceIllegalLTFSChar(input, decode), decode);
                // Reached only for a value outside the two enum members, and that segment becomes
                // empty.
                default: return String.Empty;
            }
        }

        private static string ReplaceLastChar(string input, bool decode)
        {
            // Decoding returns the segment unchanged, so a trailing %2E or %20 stays as it is.
            if (decode) return input;
            // Only the last character is replaced, so "a.." becomes "a.%2E".
            if (input.EndsWith('.'))
            {
                input = input.Remove(input.Length -1, 1) + "%2E";
            } else if (input.EndsWith(' '))
            {
                input = input.Remove(input.Length -1, 1) + "%20";
            }
            return input;
        }

        private static string ReplaceFullChar(string input, bool decode)
        {
            if (decode)
            {
                return input.Replace("%2A", "*")
                    .Replace("%3F", "?")
                    .Replace("%3C", "<")
                    .Replace("%3E", ">")
                    .Replace("%22", "\"")
                    .Replace("%7C", "|")
                    .Replace("%5C", "\\")
                    .Replace("%3A", ":")
                    .Replace("%2F", "/")
                    .Replace("%5E", "^")
                    .Replace("%2E", ".")
                    .Replace("%20", " ");
            }

            // Every dot and space is encoded, not only trailing ones, so "a.b c" becomes
            // "a%2Eb%20c".
            return input.Replace("*", "%2A")
                .Replace("?", "%3F")
                .Replace("<", "%3C")
                .Replace(">", "%3E")
                .Replace("\"", "%22")
                .Replace("|", "%7C")
                .Replace("\\", "%5C")
                .Replace(":", "%3A")
                .Replace("/", "%2F")
                .Replace("^", "%5E")
                .Replace(".", "%2E")
                .Replace(" ", "%20");
        }
        
        private static string ReplaceIllegalLTFSChar(string input, bool decode)
        {
            // LTFS decoding turns only %5E back into ^, and other %XX sequences stay in the
            // result.
            if (decode)
            {
                return input.Replace("%5E", "^");
            }
            
            return input.Replace("*", "%2A")
                .Replace("?", "%3F")
                .Replace("<", "%3C")
                .Replace(">", "%3E")
                .Replace("\"", "%22")
                .Replace("|", "%7C")
                .Replace("\\", "%5C")
                .Replace(":", "%3A")
                .Replace("/", "%2F")
                .Replace("^", "%5E");
        }
    }
}
