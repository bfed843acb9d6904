/*
 * Drives a four-gun enemy through its Init, Idle, Shot and Dead states. It holds eight gun points:
 * indices 0 to 3 serve the cross pattern and 4 to 7 the X pattern, chosen by isCross. The four
 * charge markers built in Init_Enter are moved onto whichever set is active. Idle_Update hands
 * over to Shot once fsm.tmpTime reaches idleDuration. Shot fires shotNum volleys and returns to
 * Idle, and Dead hides the charges and blows off parts.
 */
using Spine;
using System.Collections;

using UnityEngine;
using UnityEngine.AI;

using static Kd.Consts;

namespace Kd
{
    public class CrossShooter : Enemy
    {
        /// <summary>
        /// Gun pose and idle body animations run on separate Spine tracks so both can play at once.
        /// </summary>
        static readonly int gunDirTrack = 0;
        static readonly int idleTrack = 1;
        
        [SerializeField] bool isStrong;
        
        [SerializeField] Transform normalBulletPrefab;
        [SerializeField] Transform muzzleFlashPrefab;
        [SerializeField] Transform chargePrefab;
        [SerializeField] AudioClip shotClip;
        
        [SerializeField] float idleDuration;
        [SerializeField] float crossAnimDuration;
        [SerializeField] float bulletSpeed;
        [SerializeField] WaitPair shotWait;
        [SerializeField] int shotNum;
        [SerializeField] Transform[] gunPoints;
        [SerializeField] LightEffect shotLight;
        [SerializeField] BlownObject blowObject;
        [SerializeField] DeadPart deadPart;
        [SerializeField] Transform rayoffsetCenter;

        Transform[] charges = new Transform[4];
        
        bool isCross;

        WaitForSeconds crossAnimWait;

        Spine.Animation idleAnim;
        Spine.Animation x_Cross;
        Spine.Animation cross_X;

        protected override void Awake()
        {
            base.Awake();

            // The starting pattern comes from Utils.Lottery01, and Shot_Enter toggles it
            // afterwards.
            isCross = Utils.Lottery01();
            crossAnimWait = new WaitForSeconds(crossAnimDuration);
        }

        void Init_Enter()
        {
            if (isStrong)
            {
                // Rotation animations between the patterns are looked up only for the strong
                // variant, since only it plays them.
                x_Cross = skAnim.skeleton.Data.FindAnimation("RotateX_+");
                cross_X = skAnim.skeleton.Data.FindAnimation("Rotate+_X");
            }

            for (int i = 0; i < 4; i++)
            {
                // Charges are parented to this enemy at half scale, and SetCharge repositions them
                // before each volley.
                charges[i] = Instantiate(chargePrefab, gunPoints[i].position, Quaternion.identity, transform);
                charges[i].localScale = Vector3.one * 0.5f;
            }

            skAnim.SetSkinAndApply(skAnim.skeleton.Data.FindSkin(isStrong ? "Lv2" : "Lv1"));
            idleAnim = skAnim.skeleton.Data.FindAnimation("Idle" + (isStrong ? "Lv2" : "Lv1"));
            fsm.ChangeState(EnemyStates.Idle);
        }

        void Idle_Enter()
        {
            skAnim.AnimationState.SetAnimation(idleTrack, idleAnim, true);

            skAnim.AnimationState.SetAnimation(gunDirTrack, "Rotate", true);

            if (isStrong)
            {
                // The strong variant presets the timer to 0.5 to 1 below Idle_Update's threshold;
                // with idleDuration 3 and a draw of 0.7, it starts at 2.3.
                fsm.tmpTime = idleDuration - Random.Range(0.5f, 1f);
            }
        }

        void Idle_Update()
        {
            if (fsm.tmpTime >= idleDuration)
            {
                fsm.ChangeState(EnemyStates.Shot);
            }
        }

        IEnumerator Shot_Enter()
        {
            // Fades the idle body animation out over 0.25 s so the Shot animation can take that
            // track.
            skAnim.AnimationState.SetEmptyAnimation(idleTrack, 0.25f);

            SetCrossAnim();
            yield return null; // chargeがcamerapointになるまで数フレームかかる
            SetCharge();

            yield return shotWait.DelayWait;
            
            // Between volleys, the strong variant flips the pattern and waits for the full
            // rotation animation. Every variant re-poses and recharges before all but the last
            // volley.
            for (int i = 0; i < shotNum; i++)
            {
                FinishCharges();
                SpawnBullet();
                skAnim.AnimationState.SetAnimation(idleTrack, "Shot", false);
                
                // SE
                SingletonMonoBehaviour<SoundManager>.Inst.PlaySE(shotClip);
                
                shotLight.ManualStart(0, -1);

                yield return shotWait.CooldownWait;

                if (isStrong)
                {
                    // x_Cross plays when turning to cross, and cross_X when turning back to X.
                    isCross = !isCross;
                    TrackEntry t = skAnim.AnimationState
                                .SetAnimation(gunDirTrack, isCross ? x_Cross : cross_X, false);
                    yield return new WaitUntil(() => t.IsComplete);
                }

                if (i != shotNum - 1)
                {
                    SetCrossAnim();
                    yield return null;
                    SetCharge();
                    yield return crossAnimWait;
                }
            }

            // This final toggle makes the next Shot start from the other pattern. A normal shooter
            // alternates cross and X on each visit. A strong one with shotNum 3 that starts on
            // cross ends on X and restarts on cross.
            isCross = !isCross;

            fsm.ChangeState(EnemyStates.Idle);
        }

        void SpawnBullet()
        {
            for (int i = 0; i < 4; i++)
            {
                // The gun point index is offset by 4 for the X pattern. Bullets are projected onto
                // Consts.defaultYPlane through Utils.GetCameraPoint, the same point the charges
                // use.
                var gunPoint = gunPoints[i + (isCross ? 0 : 4)];
                var pos = Utils.GetCameraPoint(gunPoint.position, Consts.defaultYPlane);
                var p = Pool.EnemyAttacks.Spawn(normalBulletPrefab, pos, gunPoint.rotation)
                    .GetComponent<EnemyProjectile>();
                // Speed is set before Shot, which is given rayoffsetCenter's position.
                p.bulletSpeed = bulletSpeed;
                p.Shot(rayoffsetCenter.position);
                
                Pool.Effects.Spawn(muzzleFlashPrefab, pos, gunPoint.rotation);
            }
        }

        void SetCrossAnim()
        {
            if (isCross)
            {
                skAnim.AnimationState.SetAnimation(gunDirTrack, "Cross", false);
            }
            else
            {
                skAnim.AnimationState.SetAnimation(gunDirTrack, "X", false);
            }
        }

        void SetCharge()
        {
            for (int i = 0; i < charges.Length; i++)
            {
                charges[i].gameObject.SetActive(true);
                var gunPoint = gunPoints[i + (isCross ? 0 : 4)];
                charges[i].position = Utils.GetCameraPoint(
                    gunPoint.position, Consts.defaultYPlane);
                charges[i].rotation = gunPoint.rotation;
            }
        }

        void FinishCharges()
        {
            foreach (var t in charges)
            {
                t.gameObject.SetActive(false);
            }
        }

        void Dead_Enter()
        {
            FinishCharges();

            shotLight.gameObject.SetActive(false);
            skAnim.AnimationState.SetAnimation(gunDirTrack, "Dead", false);
            skAnim.AnimationState.SetEmptyAnimation(idleTrack, 0f);
            // Disabling the obstacle stops the wreck from blocking nav agents.
            GetComponent<NavMeshObstacle>().enabled = false;

            blowObject.Blow(GetDamageDir());
            // The blown object is reparented to this enemy's parent after Blow, so it no longer
            // follows this transform.
            blowObject.transform.parent = transform.parent;

            deadPart.Blow(GetDamageDir());
        }
    }
}
