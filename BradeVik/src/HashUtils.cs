/*
 * Hashes a string with 32-bit FNV-1a over its UTF-16 chars; null hashes to 0.
 */
using System;

internal sealed class HashUtils {
	internal static uint ComputeStringHash(String s) {
		uint hash = 0;
        if (s != null) {
            hash = 0x811C9DC5;
            for (int i = 0; i < s.Length; ++i) {
                hash = (s[i] ^ hash) * 0x1000193;
            }
        }
		return hash;
	}
}
