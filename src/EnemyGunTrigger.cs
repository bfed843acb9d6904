/*
 * Base for enemy guns. A subclass's Shot coroutine, started by StartShot, aims with CalcShotVector
 * and spawns bullets from the EnemyAttacks pool with SpawnBullet. Aim and spawn both use
 * ShotPosition, the shot point projected through the camera onto the y 1 plane. The delays become
 * WaitForSeconds only once, in Awake, so they must be set before Awake; later changes to the
 * floats have no effect.
 */
using System.Collections;
using UnityEngine;

namespace Kd
{
    public abstract class EnemyGunTrigger : MonoBehaviour
    {
        public Transform bulletPrefab;
        public Transform muzzleFlashPrefab;
        public Transform shotPoint;
        public LightEffect lightEffect;
        public Enemy attackReaction;
        public float bulletSpeed;
        public float startDelay;
        public float coolTime;
        public float endDelay;

        protected WaitForSeconds startDelayWait;
        protected WaitForSeconds coolTimeWait;
        protected WaitForSeconds endDelayWait;

        public Vector3 ShotForward { get; set; }

        // The shot point seen from the camera, on the default y plane.
        protected Vector3 ShotPosition => Utils.GetCameraPoint(shotPoint.position, Consts.defaultYPlane);

        void Awake()
        {
            startDelayWait = MakeWait(startDelay);
            coolTimeWait = MakeWait(coolTime);
            endDelayWait = MakeWait(endDelay);
        }

        /// <summary>
        /// A delay of zero or less gives null, which Shot coroutines skip instead of waiting a
        /// frame.
        /// </summary>
        static WaitForSeconds MakeWait(float time) => time > 0 ? new WaitForSeconds(time) : null;

        public void StartShot() => StartCoroutine(Shot());

        protected abstract IEnumerator Shot();

        protected void CalcShotVector()
        {
            // Height is dropped, so bullets fly level toward the player's center even when it sits
            // above or below the shot position.
            var dir = SingletonMonoBehaviour<PlayingManager>.Inst.Player.center.position - ShotPosition;
            dir.y = 0;
            ShotForward = dir.normalized;
        }

        protected Transform SpawnBullet()
        {
            var t = Pool.EnemyAttacks.Spawn(bulletPrefab, ShotPosition, Quaternion.LookRotation(ShotForward));
            // Speed is handed to the bullet; its velocity is set only when its Shot runs.
            t.GetComponent<EnemyProjectile>().bulletSpeed = bulletSpeed;
            return t;
        }

        /// <summary>
        /// The trigger's own position is the ray offset, so its y becomes the height at which the
        /// bullet checks for hits.
        /// </summary>
        protected Vector3 GetRayOffset() => transform.position;

        protected void PlayMuzzleFlash() => Pool.Effects.Spawn(muzzleFlashPrefab, shotPoint.position, shotPoint.rotation);
        /// <summary>
        /// Delay 0 and duration -1, so the light uses its own duration.
        /// </summary>
        protected void PlayLightEffect() => lightEffect.ManualStart(0, -1);
    }
}
