/*
 * Runs one pass of an air strike across the room. Play places the flyer beyond one room edge and
 * starts RegionAnim. RegionAnim fades a room-wide strip in, waits, and only then sets isPlaying.
 * From then on, Update moves the flyer along x. While the flyer's aim point is inside the room,
 * Update spawns a pooled damage area every shotInterval seconds, and it deactivates the object
 * once the flyer is past the far edge.
 */
using System.Collections;
using DG.Tweening;
using PathologicalGames;
using Spine.Unity;
using UnityEngine;

namespace Kd
{
    public class AirAttack : MonoBehaviour
    {
        [SerializeField] Transform damageAreaPrefab;
        [SerializeField] Transform chara;
        [SerializeField] SkeletonAnimation skAnim;
        [SerializeField] float speed;
        [SerializeField] float shotInterval;
        [SerializeField] float xOffset;
        [SerializeField] float y;
        [SerializeField] EffectDefine shotEffect;
        [SerializeField] AudioClip hitClip;
        [SerializeField] AudioClip spawnClip;
        
        [Header("Region")]
        [SerializeField] Transform region;

        [SerializeField] float d1;
        [SerializeField] float d2;
        [SerializeField] float d3;
        
        /// <summary>
        /// Margin beyond the room edge before the pass ends; with roomMaxX 10, a rightward pass
        /// ends once x exceeds 14.
        /// </summary>
        private readonly int despawnX = 4;
        private float tmpTime;
        public bool IsMute { get; set; }

        float roomMinX;
        float roomMaxX;
        int dir;
        bool isPlaying;

        int alphaId = Shader.PropertyToID("_Alpha");
        Material regionMaterial;

        void Awake()
        {
            roomMaxX = SingletonMonoBehaviour<PlayingManager>.Inst.Room.maxCorner.x;
            roomMinX = SingletonMonoBehaviour<PlayingManager>.Inst.Room.minCorner.x;
            
            // Stretches the strip to the room width; a room from -10 to 10 gives a local x scale
            // of 2.
            region.SetLocalScaleX((roomMaxX - roomMinX) / 10f);
            var mr = region.GetComponent<MeshRenderer>();
            regionMaterial = mr.material;
        }

        void Start()
        {
            skAnim.AnimationState.SetAnimation(0, "Fly", true);
            skAnim.AnimationState.SetAnimation(1, "BoosterFrameAnimation", true);
            skAnim.AnimationState.SetAnimation(2, "BoosterAnimationNormal", true);
        }

        public void Play(float x, int dir)
        {
            this.dir = dir;
            gameObject.SetActive(true);
            tmpTime = 0;
            // dir 1 flies left to right and -1 the reverse. The start lies outside the entry edge
            // by xOffset plus x; for example, dir 1, roomMinX -10, xOffset 3 and x 1 give a start
            // x of -14.
            var startX = dir == 1 ? roomMinX : roomMaxX;
            chara.localPosition = new Vector3(startX + (-dir) * (xOffset + x), y, 0);
            skAnim.skeleton.ScaleX = dir;

            region.gameObject.SetActive(true);
            region.SetEulerAnglesY(dir == 1 ? 180 : 0);

            StartCoroutine(RegionAnim());
            
            // The shot effect's tilt is mirrored about 90 degrees for the two directions.
            shotEffect.effect.transform.SetEulerAngles(dir == 1 ? 75f : 105f, 90f, 0);
        }

        void Update()
        {
            if (!isPlaying) return;

            chara.position += new Vector3(speed * dir * Time.deltaTime, 0, 0);

            if ((dir == 1 && chara.position.x > roomMaxX + despawnX) ||         
                (dir == -1 && chara.position.x < roomMinX - despawnX))
            {
                isPlaying = false;
                gameObject.SetActive(false);
            }
            

            // The aim point leads the flyer by its height divided by 1.732 in the direction of
            // travel; at x 0, y 3.464 and dir 1, it lands at x 2.
            var xWithOffset = chara.position.x + dir * chara.position.y / 1.732f;
            // Outside the room no shots are spawned and the timer pauses, so the leftover time
            // carries over to the next shot.
            if (xWithOffset < roomMinX || xWithOffset > roomMaxX) return;
            
            tmpTime += Time.deltaTime;
            if (tmpTime >= shotInterval)
            {
                // The timer is reset rather than reduced by the interval, so at most one damage
                // area spawns per frame, at height 0 under the aim point.
                tmpTime = 0;

                // 弾を発射
                Pool.EnemyAttacks.Spawn(damageAreaPrefab,
                    new Vector3(xWithOffset, 0, transform.position.z),
                    Quaternion.identity);

                if (!IsMute)
                {
                    // SE
                    SingletonMonoBehaviour<SoundManager>.Inst.PlaySE(hitClip, 1f, Random.Range(0.8f, 1.2f));   
                }

                shotEffect.IsMute = IsMute;
                shotEffect.Play(Vector3.zero, Vector3.zero, 1f, Random.Range(0.8f, 1.2f));
            }
        }

        IEnumerator RegionAnim()
        {
            // Alpha rises from 0 to 0.5 over d1, holds for d2, then falls to 0 over d3 while the
            // flyer is already moving; with d1 of 1, the alpha at 0.4 s is 0.2.
            regionMaterial.SetFloat(alphaId, 0);
            var tmpTime = 0f;
            while (tmpTime <= d1)
            {
                tmpTime += Time.deltaTime;
                regionMaterial.SetFloat(alphaId, Mathf.Lerp(0f, 0.5f, tmpTime / d1));
                
                yield return null;
                // Waits out frames where TimeManager reports a zero time scale, holding the fade
                // where it is.
                while (SingletonMonoBehaviour<TimeManager>.Inst.IsTimeScale0())
                {
                    yield return null;
                }
            }
            
            yield return new WaitForSeconds(d2);

            if (!IsMute)
            {
                SingletonMonoBehaviour<SoundManager>.Inst.PlaySE(spawnClip);
            }

            isPlaying = true;
            tmpTime = 0f;
            while (tmpTime <= d3)
            {
                tmpTime += Time.deltaTime;
                regionMaterial.SetFloat(alphaId, Mathf.Lerp(0.5f, 0f, tmpTime / d3));
                yield return null;
                while (SingletonMonoBehaviour<TimeManager>.Inst.IsTimeScale0())
                {
                    yield return null;
                }
            }
        }

        private void OnDisable()
        {
            gameObject.SetActive(false);
        }
    }
}
