/*
 * Fires shotNum bullets one by one, aiming at the player again before each. Every shot plays a
 * muzzle flash and a light, and pokes attackReaction. After the end delay, attackReaction is told
 * that the attack is over.
 */
using System.Collections;

namespace Kd
{
    public class EnemyMultiGunTrigger : EnemyGunTrigger
    {
        public int shotNum;

        // A volley from ShotPosition, one cool-time apart.
        protected override IEnumerator Shot()
        {
            if (startDelayWait != null) yield return startDelayWait;

            // With shotNum zero or less no bullet is fired, but the end delay and OnAttackEnd
            // still run.
            for (int i = 0; i < shotNum; i++)
            {
                PlayMuzzleFlash();
                PlayLightEffect();
                CalcShotVector();
                var p = SpawnBullet().GetComponent<EnemyProjectile>();
                // The hook runs before Shot, so a subclass can turn the bullet or change its speed
                // before its velocity is taken from its forward and bulletSpeed.
                SetBulletHook(p, i);
                p.Shot(GetRayOffset());
                if (attackReaction != null)
                {
                    attackReaction.OnAttack(this);
                }
                // Without a cool time, every shot of the volley is fired in the same frame.
                if (coolTimeWait != null) yield return coolTimeWait;
            }

            if (endDelayWait != null) yield return endDelayWait;

            if (attackReaction != null)
            {
                attackReaction.OnAttackEnd(this);
            }
        }

        /// <summary>
        /// Does nothing here; index counts from 0 within the volley.
        /// </summary>
        protected virtual void SetBulletHook(EnemyProjectile p, int index)
        {
        }
    }
}
