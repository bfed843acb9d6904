/*
 * Straight bullet taken from a SpawnPool. OnSpawned remembers the pool, turns the ray back on and
 * stops the bullet. Shot then sets a fixed velocity along its forward and fixes the ray height.
 * Each Update moves the bullet and despawns it if the stretch it just moved passes within
 * hitRadius of the player's center. Otherwise it is despawned once outside the room's x and z
 * bounds.
 */
using PathologicalGames;
using UnityEngine;

namespace Kd
{
    public class EnemyProjectile : MonoBehaviour
    {
        [SerializeField] float hitRadius = 0.6f;

        public float bulletSpeed;
        public bool rayEnabled;
        public Vector3 Velocity { get; set; }

        protected SpawnPool pool;
        /// <summary>
        /// Height at which hits are tested; both ends of each move are put at it.
        /// </summary>
        float rayY;

        protected virtual void Awake() { }

        protected virtual void OnSpawned(SpawnPool pool)
        {
            this.pool = pool;
            rayEnabled = true;
            Velocity = Vector3.zero;
        }

        public virtual void Shot(Vector3 rayOffset)
        {
            rayY = rayOffset.y;
            // The velocity uses the forward at the moment of Shot; turning the bullet afterwards
            // does not steer it.
            Velocity = transform.forward * bulletSpeed;
        }

        /// <summary>
        /// Uses the bullet's own height as the ray height.
        /// </summary>
        public void Shot() => Shot(transform.position);

        protected virtual void Update()
        {
            var from = transform.position;
            transform.position += Velocity * Time.deltaTime;
            var to = transform.position;

            // A hit despawns the bullet and skips the room check for that frame.
            if (rayEnabled && HitsPlayer(from, to))
            {
                pool.Despawn(transform);
                return;
            }

            var room = SingletonMonoBehaviour<PlayingManager>.Inst.Room;
            if (to.x < room.minCorner.x || to.x > room.maxCorner.x || to.z < room.minCorner.z || to.z > room.maxCorner.z)
            {
                pool.Despawn(transform);
            }
        }

        // The stretch moved this frame, at the ray's height, against the player's center.
        bool HitsPlayer(Vector3 from, Vector3 to)
        {
            from.y = to.y = rayY;
            var target = SingletonMonoBehaviour<PlayingManager>.Inst.Player.center.position;
            var line = to - from;
            var length = Vector3.Dot(line, line);
            // The closest point on the move to the target. For example, from (0,1,0) to (2,1,0)
            // with target (1,1,0.5): the line is (2,0,0), its squared length is 4 and the dot
            // product is 2, so t is 0.5. The closest point is (1,1,0), at distance 0.5, which is
            // below 0.6 and counts as a hit. A zero move tests only its start.
            var t = length > 0 ? Mathf.Clamp01(Vector3.Dot(target - from, line) / length) : 0;
            return Vector3.Distance(from + line * t, target) < hitRadius;
        }
    }
}
