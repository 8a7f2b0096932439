/*
 * Audio event that plays one of several child events, chosen at random in proportion to each
 * entry's weight.
 */
using UnityEngine;


[CreateAssetMenu(menuName = "Audio Events/Composite")]
public class CompositeAudioEvent : AudioEvent
{
    [System.Serializable]
    public struct CompositeEntry
    {
        public AudioEvent Event;
        public float Weight;
    }


    public CompositeEntry[] Entries;

    public override void Play(AudioSource source)
    {
        float totalWeights = 0;
        for (int i = 0; i < Entries.Length; ++i)
        {
            totalWeights += Entries[i].Weight;
        }

        // Walks the entries, subtracting weights until the roll fits one. With weights 1 and 3 the
        // total is 4; a roll of 2.5 exceeds 1 and leaves 1.5, which fits 3, so the second entry
        // plays. A roll equal to an entry's weight picks that entry, and with no entries nothing
        // plays.
        float weight = UnityEngine.Random.Range(0, totalWeights);
        for (int i = 0; i < Entries.Length; ++i)
        {
            if (weight > Entries[i].Weight)
            {
                weight -= Entries[i].Weight;
            }
            else
            {
                Entries[i].Event.Play(source);
                return;
            }
        }
    }

    public override void PlaySound(AudioSource source, MatchManager.EntityRelation entityRelation = MatchManager.EntityRelation.None)
    {
        float totalWeights = 0;
        for (int i = 0; i < Entries.Length; ++i)
        {
            totalWeights += Entries[i].Weight;
        }

        // Same weighted choice as Play; the chosen entry is started with Play.
        float weight = UnityEngine.Random.Range(0, totalWeights);
        for (int i = 0; i < Entries.Length; ++i)
        {
            if (weight > Entries[i].Weight)
            {
                weight -= Entries[i].Weight;
            }
            else
            {
                Entries[i].Event.Play(source);
                return;
            }
        }
    }

    public override SoundManager.MixerGroup GetMixerGroup()
    {
        return SoundManager.MixerGroup.None;
    }
}
