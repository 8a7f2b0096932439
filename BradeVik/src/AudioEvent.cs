/*
 * Base for audio assets: subclasses decide how to play on a given AudioSource and which mixer
 * group they report.
 */
using UnityEngine;

public abstract class AudioEvent : ScriptableObject
{
    public abstract void Play(AudioSource source);
    public abstract void PlaySound(AudioSource source, MatchManager.EntityRelation entityRelation = MatchManager.EntityRelation.None);
    public abstract SoundManager.MixerGroup GetMixerGroup();
}
