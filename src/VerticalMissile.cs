using UnityEngine;

namespace Kd
{
    public class VerticalMissile : EnemyProjectile
    {
        [SerializeField] float riseHeight = 10f;

        public float MaxDistanceFromPlayer { get; set; }
        public Transform CircleRegion { get; set; }

        protected override void Update()
        {
            transform.position += Velocity * Time.deltaTime;

            if (Velocity.y > 0 && transform.position.y >= riseHeight)
            {
                // Turns over above a point near the player, marked by its region.
                var target = SingletonMonoBehaviour<PlayingManager>.Inst.Player.transform.position
                    + Utils.GetInsideUnitCircle() * MaxDistanceFromPlayer;
                CircleRegion.position = target;
                transform.position = target + Vector3.up * riseHeight;
                transform.forward = -Vector3.up;
                Velocity = transform.forward * bulletSpeed;
            }
            else if (Velocity.y < 0 && transform.position.y <= CircleRegion.position.y)
            {
                Pool.Effects.Despawn(CircleRegion);
                pool.Despawn(transform);
            }
        }
    }
}
