/*
 * Fires multiNum bullets one after another in a fan spanning angle degrees, sweeping from one edge
 * to the other, each bullet faster than the last.
 */
using System.Collections;
using UnityEngine;

namespace Kd
{
    public class EnemyWhipGunTrigger : EnemyGunTrigger
    {
        public float addBulletSpeed;
        public int multiNum;
        public int angle;
        public int dir;

        protected override IEnumerator Shot()
        {
            if (startDelayWait != null) yield return startDelayWait;
                
            PlayMuzzleFlash();
            PlayLightEffect();

            // The sweep starts at half the angle on the dir side and steps by -dir; angle 50,
            // multiNum 4 and dir 1 give 25, 8.33, -8.33 and -25.
            var currentAngle = dir * angle / 2f;
            // Steps as a float so the last bullet reaches the far edge: angle 50 with multiNum 4
            // gives 16.67.
            var betweenAngle = angle / (multiNum - 1f);
            for (int i = 0; i < multiNum; i++)
            {
                CalcShotVector();
                var p = SpawnBullet().GetComponent<EnemyProjectile>();
                // Bullet i gains addBulletSpeed times i, so the first bullet keeps bulletSpeed.
                p.bulletSpeed = bulletSpeed + addBulletSpeed * i;
                p.transform.AddEulerAnglesY(currentAngle);
                p.Shot(GetRayOffset());
                currentAngle += -dir * betweenAngle;
                if (coolTimeWait != null) yield return coolTimeWait;
                if (attackReaction != null)
                {
                    attackReaction.OnAttack(this);
                }
            }

            if (endDelayWait != null) yield return endDelayWait;

            if (attackReaction != null)
            {
                attackReaction.OnAttackEnd(this);
            }
        }
    }
}
