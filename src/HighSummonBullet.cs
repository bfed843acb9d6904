/*
 * A projectile that grows in, flies to Destination and hovers there, then fires a stream of pooled
 * bullets at the player before exploding and despawning. OnSpawned resets its state and starts the
 * grow tween. Update steers it until it is within reachDistance. After that, Update ramps rotator
 * speed and emission over existDuration and starts Explosion once, which hides one rotator per
 * bullet fired.
 */
using DG.Tweening;
using PathologicalGames;
using System.Collections;
using UnityEngine;

namespace Kd
{
    public class HighSummonBullet : EnemyProjectile
    {
        [SerializeField, Header("HighSummon")] Transform bulletPrefab;
        [SerializeField] int bulletNum;
        [SerializeField] float bulletSpeed2;
        [SerializeField] float bulletInterval;
        [SerializeField] AudioClip bulletClip;
        [SerializeField] float existDuration;
        [SerializeField] EffectDefine explosionEffect;
        [SerializeField] float scaleDuration;
        [SerializeField] Collider col;
        [SerializeField] ParticleSystemRenderer mainParticle;
        [SerializeField] Rotator[] rotators;
        [SerializeField] float rotatorSpeedMin;
        [SerializeField] float rotatorSpeedMax;
        [SerializeField] float reachDistance;
        [SerializeField] float emissionPower;

        public Vector3 Destination { get; set; }

        /// <summary>
        /// Base emission color, which Update multiplies by up to emissionPower.
        /// </summary>
        readonly Color color = new Color(0.1187965f, 0, 0.7490196f);

        bool isExplosioned;
        bool reached;
        float tmpTime;
        Material mainMaterial;

        protected override void Awake()
        {
            base.Awake();
            mainMaterial = mainParticle.material;
        }

        public override void Shot(Vector3 rayOffset)
        {
            base.Shot(rayOffset);
        }

        protected override void OnSpawned(SpawnPool pool)
        {
            base.OnSpawned(pool);
            isExplosioned = false;
            reached = false;
            tmpTime = 0;
            // The collider and ray stay off until the scale tween completes, so the shrunken
            // projectile cannot hit anything while it grows; the tween is killed if the object is
            // disabled first.
            transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            rayEnabled = false;
            col.enabled = false;


            transform
                .DOScale(Vector3.one, scaleDuration)
                .SetLink(gameObject, LinkBehaviour.KillOnDisable)
                .onComplete = () =>
                {
                    col.enabled = true;
                    rayEnabled = true;
                };

            mainMaterial.SetColor(Consts.emissionColorId, color);

            for (int i = 0; i < rotators.Length; i++)
            {
                // Even-indexed rotators spin one way and odd ones the other.
                rotators[i].degreePerSec.x = (i % 2 == 0 ? -1 : 1) * rotatorSpeedMin;
                rotators[i].gameObject.SetActive(true);
            }
        }

        protected override void Update()
        {
            base.Update();

            if (!reached)
            {
                var dist = Vector3.Distance(transform.position, Destination);
                if (dist < reachDistance)
                {
                    reached = true;
                    // Once within reachDistance, velocity is zeroed and steering stops for the
                    // rest of the projectile's life.
                    Velocity = Vector3.zero;
                    return;
                }

                var dir = Destination - transform.position;
                dir.Normalize();
                // Velocity is recomputed every frame toward Destination, so a moved Destination is
                // followed.
                Velocity = dir * bulletSpeed;
            }
            else
            {
                transform.Translate(
                    Utils.GetInsideUnitCircle().normalized * Time.deltaTime * 0.001f);

                tmpTime += Time.deltaTime;
                for (int i = 0; i < rotators.Length; i++)
                {
                    // Speed ramps linearly from rotatorSpeedMin toward rotatorSpeedMax as tmpTime
                    // approaches existDuration.
                    var rotatorSpeed = Mathf.Lerp(rotatorSpeedMin, rotatorSpeedMax, tmpTime / existDuration);

                    if (rotators[i].degreePerSec.x < rotatorSpeedMax)
                    {
                        rotators[i].degreePerSec.x = (i % 2 == 0 ? -1 : 1) * rotatorSpeed;
                    }
                }

                // Emission scales from 1 to emissionPower; with emissionPower 4, halfway through
                // existDuration gives color times 2.5.
                mainMaterial.SetColor(Consts.emissionColorId,
                    color * Mathf.Lerp(1, emissionPower, tmpTime / existDuration));

                // Update keeps running during Explosion, so isExplosioned stops a second coroutine
                // from starting.
                if (!isExplosioned && existDuration <= tmpTime)
                {
                    StartCoroutine(Explosion());
                }
            }
        }

        IEnumerator Explosion()
        {
            isExplosioned = true;

            var wait = new WaitForSeconds(bulletInterval);

            var from = transform.position;
            // Bullets leave from Consts.defaultYPlaneLow under the hover point. Each is aimed flat
            // at the player's position at the moment it spawns.
            from.y = Consts.defaultYPlaneLow;
            for (int i = 0; i < bulletNum; i++)
            {
                var player = SingletonMonoBehaviour<PlayingManager>.Inst.Player;
                var dir = player.center.position - from;
                dir.y = 0;
                var p = Pool.EnemyAttacks.Spawn(bulletPrefab, from, Quaternion.LookRotation(dir))
                    .GetComponent<EnemyProjectile>();
                p.bulletSpeed = bulletSpeed2;
                p.Shot();
                SingletonMonoBehaviour<SoundManager>.Inst.PlaySE(bulletClip);
                // rotators must have at least bulletNum entries, since bullet i hides rotator i.
                rotators[i].gameObject.SetActive(false);
                yield return wait;
            }

            explosionEffect.Play(transform.position, Vector3.forward, 1f, 1f);
            if (gameObject.activeSelf)
                pool.Despawn(transform);
        }
    }
}
