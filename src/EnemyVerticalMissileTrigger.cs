/*
 * Fires shotNum missiles straight up, one after another, each paired with a pooled ground circle.
 * Optional waits can come before, between and after the shots. attackReaction is notified after
 * each shot and once at the end.
 */
using System.Collections;
using UnityEngine;

namespace Kd
{
    public class EnemyVerticalMissileTrigger : EnemyGunTrigger
    {
        public int shotNum;
        public Transform regionPrefab;
        public float maxDistanceFromPlayer;
        protected override IEnumerator Shot()
        {
            if (startDelayWait != null) yield return startDelayWait;

            for (int i = 0; i < shotNum; i++)
            {
                PlayMuzzleFlash();
                PlayLightEffect();
                // Set before SpawnBullet on every shot; the missile is then moved to shotPoint.
                ShotForward = Vector3.up;
                var p = SpawnBullet().GetComponent<VerticalMissile>();
                p.transform.position = shotPoint.position;
                p.MaxDistanceFromPlayer = maxDistanceFromPlayer;
                // The circle spawns at this trigger's position, not at the shot point, and is
                // handed to the missile before Shot.
                var circle = Pool.Effects.Spawn(regionPrefab, transform.position, Quaternion.identity);
                p.CircleRegion = circle;
                p.Shot();

                if (attackReaction != null)
                {
                    attackReaction.OnAttack(this);
                }

                if (coolTimeWait != null) yield return coolTimeWait;
            }

            if (endDelayWait != null) yield return endDelayWait;

            if (attackReaction != null)
            {
                attackReaction.OnAttackEnd(this);
            }
        }
    }
}
