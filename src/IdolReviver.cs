/*
 * Links an idol to its revivers. Awake subscribes OnSing to the idol's SingCallback and builds one
 * aura, one circle and one line effect per reviver. Each song starts SpawnOnpu for every dead
 * reviver, and SpawnOnpu plays the line, then the circle, then calls Revive. OnTrigger, registered
 * with KdSubject while enabled, hides a reviver's aura when it dies and cleans everything up when
 * the idol dies.
 */
using System.Collections;
using UnityEngine;

namespace Kd
{
    /// <summary>
    /// Each time the idol sings, dead revivers are revived after a note line and a circle effect;
    /// if the idol dies first, living revivers are killed and rewarded.
    /// </summary>
    public class IdolReviver : MonoBehaviour, IObserver<TargetEventData>
    {
        [SerializeField] Idol idol;
        [SerializeField] Enemy[] revivers;
        [SerializeField] GameObject auraEffectPrefab;
        [SerializeField] float lineDuration = 2f;
        [SerializeField] float circleDuration = 1f;
        [SerializeField] float lineDurationMargin = 0.2f;
        [SerializeField] EffectDefine reviveEffect;
        [SerializeField] Transform circleOnpuPrefab;
        [SerializeField] Transform lineOnpuPrefab;
        [SerializeField] AudioClip singClip;
        /// <summary>
        /// The per-reviver arrays have two slots, so revivers must hold no more than two entries.
        /// </summary>
        GameObject[] auras = new GameObject[2];

        Transform[] circleTs = new Transform[2];
        ParticleSystem[] circles = new ParticleSystem[2];
        ParticleSystem[] lines = new ParticleSystem[2];
        Coroutine[] reviveCoroutines = new Coroutine[2];

        void Awake()
        {
            idol.SingCallback += OnSing;
            for (int i = 0; i < revivers.Length; i++)
            {
                auras[i] = Instantiate(auraEffectPrefab,
                    revivers[i].transform.position,
                    Quaternion.identity,
                    revivers[i].transform);
                auras[i].SetActive(false);
                circleTs[i] = Instantiate(circleOnpuPrefab.gameObject, transform).transform;
                // circleTs moves the instantiated circle, while circles controls the particle
                // system found on its child.
                circles[i] = circleTs[i].GetComponentInChildren<ParticleSystem>(); // child is effect.
                lines[i] = Instantiate(lineOnpuPrefab, transform).GetComponent<ParticleSystem>();
            }
        }

        void OnSing()
        {
            // SE
            SingletonMonoBehaviour<SoundManager>.Inst.PlaySEForce(singClip);

            for (int i = 0; i < revivers.Length; i++)
            {
                if (revivers[i].IsDead())
                {
                    // Living revivers are skipped; each started coroutine is stored so the idol's
                    // death can stop it.
                    reviveCoroutines[i] = StartCoroutine(SpawnOnpu(i));
                }
            }
        }

        IEnumerator SpawnOnpu(int index)
        {
            var reviver = revivers[index];

            var line = lines[index];
            line.transform.position = idol.center.position;

            var targetPosition = reviver.center.position;
            // The line aims 2 units left of the reviver's center, at the reviver's height.
            targetPosition.x -= 2f;
            var point = idol.center.position;
            point.y = targetPosition.y;

            line.transform.forward = targetPosition - idol.transform.position;

            // This speed lets a particle living lineDuration cover the distance; 8 units over 2 s
            // gives 4 per second.
            var lineSpeed = Vector3.Distance(point, targetPosition) / lineDuration;

            var main = line.main;
            main.startLifetime = lineDuration;
            main.startSpeed = lineSpeed;

            line.Play();

            yield return new WaitForSeconds(lineDuration + lineDurationMargin);

            line.Stop();

            circles[index].Play();
            circleTs[index].transform.position = reviver.center.position;

            yield return new WaitForSeconds(circleDuration);

            circles[index].Stop();

            Revive(reviver);
        }

        void Revive(Enemy enemy)
        {
            if (idol.IsDead()) return;

            // Revival turns that reviver's aura back on, finding its slot with Array.IndexOf.
            auras[System.Array.IndexOf(revivers, enemy)].SetActive(true);
            reviveEffect.Play(enemy.transform.position, Vector3.forward, 1f, 1f);
            enemy.Revive();
        }

        public void OnTrigger(TargetEventData eventData)
        {
            if (eventData.eventType != EnemyEventType.Dead) return;

            // The event data is cast to Enemy, so Dead events must carry one.
            var enemy = (Enemy)eventData.data;

            if (enemy == idol)
            {
                foreach (var x in circles)
                {
                    x.gameObject.SetActive(false);
                }
                foreach (var x in lines)
                {
                    x.gameObject.SetActive(false);
                }
                foreach (var x in revivers)
                {
                    // Killing the living revivers gives exp and money for each one, like normal kills.
                    if (x.IsDead()) continue;
                    x.Kill();
                    StageStatus.Current.AddExp();
                    SingletonMonoBehaviour<DropItemSpawner>.Inst.DropMoney(x.transform.position, 1);
                }
                foreach (var x in reviveCoroutines)
                {
                    // Slots for revivers that never started a revival are still null here.
                    this.StopCoroutineNullOK(x);
                }
            }
            else
            {
                for (int i = 0; i < revivers.Length; i++)
                {
                    if (revivers[i] == enemy)
                    {
                        // A reviver's own death only turns its aura off, and the idol's next song
                        // can bring it back.
                        auras[i].SetActive(false);
                        break;
                    }
                }
            }
        }

        protected virtual void OnEnable()
        {
            // Listens only while enabled, and OnDisable unregisters, so a disabled instance
            // receives no death events.
            KdSubject.AddListener(this);
        }

        protected virtual void OnDisable()
        {
            KdSubject.RemoveListener(this);
        }
    }
}
