/*
 * Audio event that plays one randomly chosen clip with random volume and pitch. It then adjusts
 * the volume and may swap the clip according to the given entity relation.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Audio Events/Simple")]
public class SimpleAudioEvent : AudioEvent
{
    public AudioClip[] clips;

    public string notes = "";
    public SoundManager.MixerGroup mixerGroupInt;
    public RangedFloat volume;
    [MinMaxRangeAttribute(0.0f,2.0f)]
    public RangedFloat pitch;

    public float delayBeforeStart;
    public bool loop;
    public bool monophonic;

    public bool disableFadeOnSceneChange;

    // def needs better var names but a list of values affected by if the current sprite is your own player, your teams, or the opposing teams.
    public float volumeAdjustmentPlayer;
    public AudioClip clipOverridePlayer;
    public float volumeAdjustmentSameTeam;
    public AudioClip clipOverrideSameTeam;
    public float volumeAdjustmentOpposingTeam;
    public AudioClip clipOverrideOpposingTeam;
    public float volumeAdjustmentSpectator;
    public AudioClip clipOverrideSpectator;

    public override void Play(AudioSource source)
    {
        if (clips.Length == 0)
            return;

        // Forwards with EntityRelation.None, which lands in the default case, so the spectator
        // settings apply.
        PlaySound(source);
    }

    public override void PlaySound(AudioSource source, MatchManager.EntityRelation entityRelation = MatchManager.EntityRelation.None)
    {
        if (clips.Length == 0)
            return;

        // Volume, pitch and clip are drawn first, and the integer Random.Range excludes
        // clips.Length, so every index is valid. For example, a volume range of 0.8 to 1.0 that
        // rolls 0.9, with volumeAdjustmentSameTeam at -0.3, ends at 0.6.
        source.volume = UnityEngine.Random.Range(volume.minValue, volume.maxValue);
        source.pitch = UnityEngine.Random.Range(pitch.minValue, pitch.maxValue);
        source.clip = clips[UnityEngine.Random.Range(0, clips.Length)];

        switch (entityRelation)
        {
            case MatchManager.EntityRelation.ThisPlayer:
                {
                    source.volume += volumeAdjustmentPlayer;
                    if(clipOverridePlayer != null)
                    {
                        source.clip = clipOverridePlayer;
                    }
                    break;
                }
            case MatchManager.EntityRelation.SameTeam:
                {
                    source.volume += volumeAdjustmentSameTeam;

                    if (clipOverrideSameTeam != null)
                    {
                        source.clip = clipOverrideSameTeam;
                    }
                    break;
                }
            case MatchManager.EntityRelation.OpposingTeam:
                {
                    source.volume += volumeAdjustmentOpposingTeam;

                    if (clipOverrideOpposingTeam != null)
                    {
                        source.clip = clipOverrideOpposingTeam;
                    }
                    break;
                }
            // Spectator values cover every relation not listed above, including None.
            default:
                {
                    source.volume += volumeAdjustmentSpectator;

                    if (clipOverrideSpectator != null)
                    {
                        source.clip = clipOverrideSpectator;
                    }
                    break;
                }

        }

        // Only turns loop on; it never sets it back to false.
        if (this.loop)
        {
            source.loop = true;
        }

        // A null entry in clips that no override replaced leaves no clip, and then nothing plays.
        if (source.clip != null)
            source.Play();
    }

    public override SoundManager.MixerGroup GetMixerGroup()
    {
        return mixerGroupInt;
    }
}
