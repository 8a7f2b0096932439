/*
 * Keeps player preferences in two separate stores: an in-memory dictionary saved as one JSON file
 * through the platform client, and Unity's PlayerPrefs. The private Internal methods read and
 * write the dictionary, SaveInternal serializes the whole map and queues it, and
 * LoadPrefsFromBytesInternal replaces the map with the loaded file. The public static methods
 * forward straight to PlayerPrefs and never touch the dictionary. A load should come before reads
 * and writes on the dictionary, because it replaces the map and drops any unsaved sets.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Newtonsoft.Json;
using BradeVik.KillerQueenX;

[Serializable]
public class PlatformPrefData
{
    /// <summary>
    /// Values go in as boxed float, int or string, but after a JSON round trip Newtonsoft returns
    /// numbers as double or long, so the getters accept both forms.
    /// </summary>
    public Dictionary<string, System.Object> _prefsMap = new Dictionary<string, System.Object>();
}

// This class is responsible for saving and loading the PlatformPrefData.
public class PlatformPlayerPrefs
{
    // Prefs are merged into one file
    const string SAVE_DATA_FILE = "game.playerprefs";
    /// <summary>
    /// Replaced as a whole, not merged, when a load returns non-empty data.
    /// </summary>
    private PlatformPrefData prefs = new PlatformPrefData();

    private void DeleteAllInternal()
    {
        prefs._prefsMap.Clear();
    }

    private void DeleteKeyInternal(string key)
    {
        prefs._prefsMap.Remove(key);
    }

    private float GetFloatInternal(string key, float defaultValue = 0f)
    {
        float result = defaultValue;

        if (prefs._prefsMap.ContainsKey(key))
        {
            var val = prefs._prefsMap[key];
            // A value set in this session is still a float, while one read back from JSON is a
            // double that is narrowed to the nearest float.
            if (val is float)
            {
                result = (float)val;
            }
            else if (val is double)
            {
                result = (float)(double)val;
            }
        }
        return result;
    }

    private int GetIntInternal(string key, int defaultValue = 0)
    {
        int result = defaultValue;

        if (prefs._prefsMap.ContainsKey(key))
        {
            var val = prefs._prefsMap[key];
            if (val is int)
            {
                result = (int)val;
            }
            else if (val is long)
            {
                // The unchecked narrowing keeps only the low 32 bits, so a stored 4294967297 reads
                // back as 1.
                result = (int)(long)val;
            }
        }
        return result;
    }

    private string GetStringInternal(string key, string defaultValue = "")
    {
        string result = defaultValue;

        if (prefs._prefsMap.ContainsKey(key))
        {
            var val = prefs._prefsMap[key];
            // Any non-string value under the key, such as a stored int, gives the default.
            if (val is string)
            {
                result = (string)val;
            }
        }
        return result;
    }

    private bool HasKeyInternal(string key)
    {
        return prefs._prefsMap.ContainsKey(key);
    }

    private void SaveInternal(Action onSuccess, Action<SaveOpResult> onFailure)
    {
        // The whole map is written each time, so one save covers every key.
        string json = JsonConvert.SerializeObject(prefs);
        byte[] jsonBytes = Encoding.UTF8.GetBytes(json);
        // The bytes are captured before queuing, so sets made after this call are not part of this
        // save.
        GameManager.GMInstance.platformClient.QueueSave(SAVE_DATA_FILE, jsonBytes, onSuccess, onFailure);
    }

    private void SetFloatInternal(string key, float value)
    {
        // Either branch leaves one entry for the key and replaces a value of any other type.
        if (prefs._prefsMap.ContainsKey(key))
        {
            prefs._prefsMap[key] = value;
        }
        else
        {
            prefs._prefsMap.Add(key, value);
        }
    }

    private void SetIntInternal(string key, int value)
    {
        if (prefs._prefsMap.ContainsKey(key))
        {
            prefs._prefsMap[key] = value;
        }
        else
        {
            prefs._prefsMap.Add(key, value);
        }
    }

    private void SetStringInternal(string key, string value)
    {
        if (prefs._prefsMap.ContainsKey(key))
        {
            prefs._prefsMap[key] = value;
        }
        else
        {
            prefs._prefsMap.Add(key, value);
        }
    }

    private void LoadPrefsFromBytesInternal(Action onSuccess, Action<LoadOpResult> onFailure)
    {
        GameManager.GMInstance.platformClient.LoadSave(SAVE_DATA_FILE,
            bytes =>
            {
                // Null or empty content leaves the current map as it is but still reports success.
                if (bytes != null)
                {
                    string json = Encoding.UTF8.GetString(bytes);
                    if (!string.IsNullOrEmpty(json))
                    {
                        prefs = JsonConvert.DeserializeObject<PlatformPrefData>(json);
                    }
                }

                onSuccess();
            },
            failureReason =>
            {
                if (onFailure != null)
                {
                    onFailure(failureReason);
                }
            });
    }


    // These functions bail out directly to PlayerPrefs

    #region Nonvirtual functions

    public static void DeleteAll()
    {
        PlayerPrefs.DeleteAll();
    }

    public static void DeleteKey(string key)
    {
        PlayerPrefs.DeleteKey(key);
    }

    public static float GetFloat(string key, float defaultValue = 0f)
    {
        return PlayerPrefs.GetFloat(key, defaultValue);
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public static string GetString(string key, string defaultValue = "")
    {
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public static bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    public static void Save()
    {
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Always reports success right after PlayerPrefs.Save, and onFailure is never called.
    /// </summary>
    public static void Save(Action onSuccess, Action<SaveOpResult> onFailure)
    {
        PlayerPrefs.Save();
        onSuccess();
    }

    public static void SetFloat(string key, float value)
    {
        PlayerPrefs.SetFloat(key, value);
    }

    public static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
    }

    public static void SetString(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
    }
    #endregion

    /// <summary>
    /// Does no loading and calls onSuccess at once, so callers of the callback form carry on
    /// immediately.
    /// </summary>
    public static void LoadPrefsFromBytes(Action onSuccess, Action<LoadOpResult> onFailure)
    {
        onSuccess();
    }
}
