using System;
using UnityEngine;

namespace Kd
{
    [Serializable]
    public class EffectDefine
    {
        public ParticleSystem effect;
        public AudioClip clip;

        public bool IsMute { get; set; }

        public void Play(Vector3 position, Vector3 direction, float volume, float pitch)
        {
            // A zero vector leaves the effect where it is, e.g. riding on its parent.
            if (position != Vector3.zero) effect.transform.position = position;
            if (direction != Vector3.zero) effect.transform.forward = direction;
            effect.Play();
            if (!IsMute) SingletonMonoBehaviour<SoundManager>.Inst.PlaySE(clip, volume, pitch);
        }
    }
}
