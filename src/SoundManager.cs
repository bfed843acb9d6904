/*
 * Plays one-shot sound effects on a single AudioSource. The pitch is set on the source itself, so
 * it stays in place for later sounds.
 */
using UnityEngine;

namespace Kd
{
    public class SoundManager : SingletonMonoBehaviour<SoundManager>
    {
        [SerializeField] AudioSource source;

        public void PlaySE(AudioClip clip, float volume = 1, float pitch = 1)
        {
            source.pitch = pitch;
            source.PlayOneShot(clip, volume);
        }

        public void PlaySEForce(AudioClip clip) => PlaySE(clip);
    }
}
