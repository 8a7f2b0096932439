/*
 * String helpers for normalising text, wrapping or splitting long strings, and converting to and
 * from UTF-8 bytes. TrimContents trims, in place, a list such as one SplitToList returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;

namespace MiteVik {
	
	//Our extension methods MUST be in a static class
	public static class StringExtensions {
		
		public static string ToStrippedLowercase(this string s)
    	{
	        // Lowercasing first leaves the A-Z range unused; anything not an ASCII letter or digit
	        // is dropped, so "Hello World!" becomes "helloworld".
	        return Regex.Replace(s.ToLower(), "[^a-zA-Z0-9]", string.Empty);
    	}

        public static bool IsNullOrWhitespace(this string s)
        {
            // Works on null because extension methods can be called on a null reference.
            return (s == null || s.Trim().Length == 0);
        }

		public static string ToTitleCase(this string str) {
			// TextInfo.ToTitleCase leaves all-caps words alone, so lowercasing first turns "ABC
			// def" into "Abc Def".
			return Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(str.ToLower());
		}

		public static string WordWrap(this string p_string, int p_maxCharsXRow){
			
			if(p_string.Length <= p_maxCharsXRow){
				return p_string;
			}
			
			// A space exactly at index p_maxCharsXRow still counts; with no space the rest stays
			// one long row. With max 5, "aaa bbb ccc" splits at 3, recurses on "bbb ccc", and
			// gives "aaa\nbbb\nccc".
			int indexToSplit = p_string.LastIndexOf(" ", p_maxCharsXRow);
			if(indexToSplit == -1){
				return p_string;
			}
			
			return p_string.Substring(0, indexToSplit) + "\n" + WordWrap(p_string.Substring(indexToSplit+1), p_maxCharsXRow);
		}

        public static List<string> SplitByLength(this string str, int maxLength, bool attemptDelimitOnNewLine = false)
        {
            if (str.Length <= maxLength) {
                return new List<string> { str };
            }

            var list = new List<string>();
            if (attemptDelimitOnNewLine) {
                str = str.Replace("\r\n", "\n").Replace("\r", "\n");
            }

            while (str.Length > maxLength) {
                int newLineIndex = attemptDelimitOnNewLine ? str.IndexOf("\n") : -1;
                // A newline at index 0 is ignored; with max 4, "ab\ncdef" gives "ab", then "\ncde"
                // and "f".
                int indexToSplit = newLineIndex > 0 ? Mathf.Min(maxLength, newLineIndex) : maxLength;

                list.Add(str.Substring(0, indexToSplit));
                str = str.Substring(indexToSplit);
            }
            if (str.Length > 0) {
                list.Add(str);
            }
            return list;
        }

        public static string GetTextWithoutBOM(this string str) {
            string text;
            // StreamReader detects and skips a UTF-8 byte order mark, so a leading U+FEFF is
            // dropped.
            using (var byteStream = new MemoryStream(str.ToByteArray())) {
                using (var reader = new StreamReader(byteStream, true)) {
                    text = reader.ReadToEnd();
                    reader.Close();
                }
                byteStream.Close();
            }
            return text;
        }

        public static byte[] ToByteArray(this string str) {
            return new UTF8Encoding().GetBytes(str);
        }

        public static string ToCombinedString(this byte[] input) {
            return new UTF8Encoding().GetString(input);
        }

        public static List<string> SplitToList(this string str, bool errorOnNullOrWhitespace, params char[] splitChars) {
            if (str.IsNullOrWhitespace()) {
                if (errorOnNullOrWhitespace) {
                    // The empty list is returned whether or not the error is logged.
                    Debug.LogError("ATTEMPTED TO SPLIT NULL OR EMPTY STRING");
                }
                return new List<string>();
            }
            return str.Split(splitChars).ToList();
        }

        public static List<string> SplitToList(this string str) {
            return str.SplitToList(true, ',');
        }

        public static void TrimContents(this List<string> list) {
            for(int i = 0; i < list.Count; i++) {
                list[i] = list[i].Trim();
            }
        }
    }
}
