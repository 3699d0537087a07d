/*
 * Holds a static, mutable list of code-point strings. Each is written as "U+" followed by four
 * hexadecimal digits, and any code can read or modify it.
 */
using System.Collections.Generic;

namespace MinnanoMeishi.Module
{
    public  class EmojiManager
    {
        public static List<string> EmojiUnicodeList = new List<string>()
        {
            "U+23f9",
            "U+23ef",
            "U+23fa",
            "U+27b0",
            "U+27bf",
            "U+23ea",
            "U+23f8",
            "U+23ed",
            "U+23ee",
            "U+23e9",
            "U+23eb",
            "U+23ec",
            "U+270a",
            "U+2755"
        };
    }
}
