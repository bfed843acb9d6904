/*
 * Turns each spawned knife from ShotPosition toward the player, or toward a predicted intercept
 * when isPredict is set.
 */
using UnityEngine;

namespace Kd
{
    public class EnemyThrowKnifeTrigger : EnemyMultiGunTrigger
    {
        [SerializeField] bool isPredict;

        protected override void SetBulletHook(EnemyProjectile p, int index)
        {
            var player = SingletonMonoBehaviour<PlayingManager>.Inst.Player;

            Vector3 pos;
            if (isPredict)
            {
                pos = Utils.GetLinePredictionPos(
                    ShotPosition, player.center.position,
                    player.GetVelocity(), bulletSpeed);
            }
            else
            {
                pos = player.center.position;
            }

            // The target is flattened to the shot height so knives fly level.
            pos.y = ShotPosition.y;

            p.transform.forward = (pos - ShotPosition).normalized;
        }
    }
}
