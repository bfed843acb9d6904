/*
 * A pooled effect that widens in x and z from 0 to 1 with Show and shrinks back with Hide, keeping
 * y at 1. Hide then despawns it into the pool that spawned it. Each of Show and Hide runs at most
 * once per spawn, and both store their length in the one shared duration field.
 */
using System.Collections;
using PathologicalGames;
using UnityEngine;


namespace Kd
{
    public class TeleportShotEffect : MonoBehaviour
    {
        float duration;
        private SpawnPool pool;
        private bool isShowing;
        private bool isHiding;

        private void OnSpawned(SpawnPool pool)
        {
            this.pool = pool;
            // Resetting both flags on spawn lets a reused instance show and hide again.
            isShowing = isHiding = false;
        }
        
        
        public void Show(float duration)
        {
            if (isShowing) return;

            this.duration = duration;
            isShowing = true;
            
            StartCoroutine(Show());
        }

        IEnumerator Show()
        {
            var tmpTime = 0F;
            while (tmpTime < duration)
            {
                // At half the duration, the scale is (0.5, 1, 0.5).
                var scale = Vector3.one * (tmpTime / duration);
                scale.y = 1f;
                transform.localScale = scale;
                tmpTime += Time.deltaTime;
            
                yield return null;
                // Frames where TimeManager reports a zero time scale are waited out.
                while(SingletonMonoBehaviour<TimeManager>.Inst.IsTimeScale0())
                {
                    yield return null;
                }
            }
        }
        
        public void Hide(float duration)
        {
            if (isHiding) return;
            
            isHiding = true;
            this.duration = duration;
            
            StartCoroutine(Hide());
        }

        IEnumerator Hide()
        {
            var tmpTime = 0F;
            while (tmpTime < duration)
            {
                var scale = Vector3.one * (1 - tmpTime / duration);
                scale.y = 1f;
                transform.localScale = scale;
                tmpTime += Time.deltaTime;
            
                yield return null;
                while(SingletonMonoBehaviour<TimeManager>.Inst.IsTimeScale0())
                {
                    yield return null;
                }
            }

            // Despawn is skipped if the object has already been deactivated.
            if (gameObject.activeSelf)
            pool.Despawn(transform);
        }
    }
}
