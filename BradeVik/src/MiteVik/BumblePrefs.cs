using System;
using System.Collections.Generic;
using UnityEngine;

namespace MiteVik {
    /// <summary>
    /// Helper class that caches PlayerPrefs
    /// </summary>
    public static class BumblePrefs
	{
        /// <summary>
        /// Determines whether this instance has key the specified key
        /// </summary>
        /// <returns><c>true</c> if this instance has key the specified key; otherwise, <c>false</c>.</returns>
        /// <param name="key">Key.</param>
	    public static bool HasKey(string key)
        {
            // Only checks values already cached by a get or set in this session. A key present
            // only in PlayerPrefs reports false until it is read.
            return _stringDictionary.ContainsKey(key) ||
                _intDictionary.ContainsKey(key) ||
                _floatDictionary.ContainsKey(key);
        }

        #region String

        /// <summary>
        /// Gets the string.
        /// </summary>
        /// <returns>The string.</returns>
        /// <param name="key">Key.</param>
        /// <param name="defaultValue">Default value.</param>
        static public string GetString(string key, string defaultValue = null)
        {
            // After the first read, the cached value wins, even if PlayerPrefs is later changed
            // directly.
            if (_stringDictionary.ContainsKey(key))
            {
                return _stringDictionary[key];
            }

            string retVal = PlayerPrefs.GetString(key, defaultValue);
            // The default is cached as the value, so a later get with a different default still
            // returns the first one.
            _stringDictionary.Add(key, retVal);
            return retVal;
        }

        /// <summary>
        /// Sets the string.
        /// </summary>
        /// <returns><c>true</c>, if string was set, <c>false</c> otherwise.</returns>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        static public bool SetString(string key, string value)
        {
            // Writes through to PlayerPrefs only when the value changes, and returns false for an
            // unchanged value. Saving to disk is left to the caller.
            if (_stringDictionary.ContainsKey(key))
            {
                if (_stringDictionary[key] != value)
                {
                    _stringDictionary[key] = value;
                    PlayerPrefs.SetString(key, value);
                    return true;
                }
            }
            else
            {
                _stringDictionary.Add(key, value);
                PlayerPrefs.SetString(key, value);
                return true;
            }
            return false;
        }

        #endregion

        #region int

        /// <summary>
        /// Gets the int.
        /// </summary>
        /// <returns>The int.</returns>
        /// <param name="key">Key.</param>
        /// <param name="defaultValue">Default value.</param>
        static public int GetInt(string key, int defaultValue = 0)
        {
            // Same caching rule as GetString: the first value read, or the first default, sticks
            // for the session.
            if (_intDictionary.ContainsKey(key))
            {
                return _intDictionary[key];
            }

            int retVal = PlayerPrefs.GetInt(key, defaultValue);
            _intDictionary.Add(key, retVal);
            return retVal;
        }

        /// <summary>
        /// Sets the int.
        /// </summary>
        /// <returns><c>true</c>, if int was set, <c>false</c> otherwise.</returns>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        static public bool SetInt(string key, int value)
        {
            // Writes through only on change, the same as SetString.
            if (_intDictionary.ContainsKey(key))
            {
                if (_intDictionary[key] != value)
                {
                    _intDictionary[key] = value;
                    PlayerPrefs.SetInt(key, value);
                    return true;
                }
            }
            else
            {
                _intDictionary.Add(key, value);
                PlayerPrefs.SetInt(key, value);
                return true;
            }
            return false;
        }

        #endregion

        #region float

        /// <summary>
        /// Gets the float.
        /// </summary>
        /// <returns>The float.</returns>
        /// <param name="key">Key.</param>
        /// <param name="defaultValue">Default value.</param>
        static public float GetFloat(string key, float defaultValue = 0)
        {
            // Same caching rule as GetString.
            if (_floatDictionary.ContainsKey(key))
            {
                return _floatDictionary[key];
            }

            float retVal = PlayerPrefs.GetFloat(key, defaultValue);
            _floatDictionary.Add(key, retVal);
            return retVal;
        }

        /// <summary>
        /// Sets the float.
        /// </summary>
        /// <returns><c>true</c>, if float was set, <c>false</c> otherwise.</returns>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        static public bool SetFloat(string key, float value)
        {
            if (_floatDictionary.ContainsKey(key))
            {
                // Uses exact float equality, so any bit-level difference counts as a change.
                if (_floatDictionary[key] != value)
                {
                    _floatDictionary[key] = value;
                    PlayerPrefs.SetFloat(key, value);
                    return true;
                }
            }
            else
            {
                _floatDictionary.Add(key, value);
                PlayerPrefs.SetFloat(key, value);
                return true;
            }
            return false;
        }

        #endregion

        #region bool

        /// <summary>
        /// Gets the bool.
        /// </summary>
        /// <returns>The bool.</returns>
        /// <param name="key">Key.</param>
        /// <param name="defaultValue">Default value.</param>
        static public bool GetBool(string key, bool defaultValue = false)
        {
			// Bools are stored as ints under the key with "Bool" appended, for example "sound"
			// becomes "soundBool". An int stored under "soundBool" is read back as this bool.
			key += "Bool";
            // Only 1 reads as true; any other stored int reads as false.
            return GetInt(key, (defaultValue) ? 1 : 0) == 1;
        }

        /// <summary>
        /// Sets the bool.
        /// </summary>
        /// <returns><c>true</c>, if bool was set, <c>false</c> otherwise.</returns>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        static public bool SetBool(string key, bool value)
        {
			key += "Bool";
            return SetInt(key, (value) ? 1 : 0);
        }

        #endregion

        private static Dictionary<string, string> _stringDictionary = new Dictionary<string, string>();
        private static Dictionary<string, int> _intDictionary = new Dictionary<string, int>();
        private static Dictionary<string, float> _floatDictionary = new Dictionary<string, float>();
	}
}
