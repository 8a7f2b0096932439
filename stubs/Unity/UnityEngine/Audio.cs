// Stand-in for the Unity engine: UnityEngine.Audio's mixer. Nothing is heard; the mixer keeps the values set on it.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public sealed class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }

    public sealed class AudioMixerGroup : Object
    {
        internal static readonly AudioMixerGroup master = new AudioMixerGroup { name = "Master" };
        public AudioMixer audioMixer { get; private set; } = new AudioMixer { name = "Mixer" };
    }
}
