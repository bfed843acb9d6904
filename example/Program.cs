// The start: does the engine's part for each job on one stage, frame by frame, and prints what came of it.
using System;
using System.Linq;
using Kd;
using UnityEngine;

Stage.Build();
KdSubject.AddListener(new Listener());

Print("== Air strike");
var air = Stage.AddAirAttack();
var region = air.transform.Find("Region");
foreach (var dir in new[] { 1, -1 })
{
    air.IsMute = dir == -1;
    air.Play(0, dir);
    Stage.Run(0.2f);
    Time.timeScale = 0;
    Stage.Run(0.2f);
    Time.timeScale = 1;
    Print($"dir {dir}, mute {air.IsMute}: region x scale {region.localScale.x}, yaw {region.eulerAngles.y:F0}, alpha {Alpha():F2} after 0.2 s and a pause");
    Stage.Run(0.4f);
    Print($"  alpha {Alpha():F2}, aircraft waits at {air.transform.Find("Chara").position}");
    var hits = Played("hit");
    Stage.Watch("DamageArea", 4, null, a => Console.Write($" {a[0].position.x:F1}"));
    Print($"\n  hit SE +{Played("hit") - hits}, spawn SE {Played("spawn")}, alpha {Alpha():F2}, active {air.gameObject.activeSelf}");
}

Print("== Cross turret");
var cross = new[] { Stage.AddCrossShooter(false, new Vector3(-6, 0, -4)), Stage.AddCrossShooter(true, new Vector3(6, 0, -4)) };
Time.Frame(Stage.dt);
foreach (var c in cross)
{
    Print($"{c.name}: skin {Skel(c).skeleton.Skin.Name}, {c.transform.Cast<Transform>().Count(t => t.name == "Charge")} charges, {Skel(c).AnimationState.GetCurrent(1).Animation.Name}");
}
Stage.Watch("CrossBullet", 5, null, b => Print($"  volley at yaw {string.Join(" ", b.Select(t => Stage.Yaw(Vector3.forward, t.forward)))}, speed {Speed(b[0]):F1}"));
cross[1].Kill();
Stage.Run(0.5f);
Print($"  shot SE {Played("cross")}; {Skel(cross[1]).AnimationState.GetCurrent(0).Animation.Name}, obstacle {cross[1].GetComponent<UnityEngine.AI.NavMeshObstacle>().enabled}, head at {Stage.Root.transform.Find("Head").position}");

Print("== Knife volley");
var walker = Stage.Player.gameObject.AddComponent<Walker>();
foreach (var predict in new[] { false, true })
{
    var knife = Stage.AddGunner<EnemyThrowKnifeTrigger>(Stage.Bullet<EnemyProjectile>("Knife"));
    knife.shotNum = 3;
    knife.Set("isPredict", predict);
    knife.gameObject.SetActive(true);
    Stage.Run(0.1f);
    Stage.Watch("Knife", 0.5f, knife.StartShot, k => Print($"  predict {predict}: player at {Stage.Player.center.position}, knife heading {k[0].forward}"));
    knife.gameObject.SetActive(false);
}
walker.enabled = false;

Print("== Vertical missiles");
var missiles = Stage.AddGunner<EnemyVerticalMissileTrigger>(Stage.Bullet<VerticalMissile>("Missile"));
missiles.shotNum = 3;
missiles.maxDistanceFromPlayer = 2;
missiles.regionPrefab = Stage.Prefab("Marker");
missiles.gameObject.SetActive(true);
Stage.Watch("Missile", 1.5f, missiles.StartShot, m => Print($"  missile from {m[0].position} heading {m[0].forward}, markers {Stage.Live("Marker", Pool.Effects).Length}"));
Print($"  markers {string.Join(" ", Stage.Live("Marker", Pool.Effects).Select(r => Vector3.Distance(r.position, Stage.Player.transform.position).ToString("F2")))} from the player");
Stage.Run(2);
Print($"  landed: missiles {Stage.Live("Missile").Length}, markers {Stage.Live("Marker", Pool.Effects).Length}");

Print("== Whip fan");
foreach (var dir in new[] { 1, -1 })
{
    var whip = Stage.AddGunner<EnemyWhipGunTrigger>(Stage.Bullet<EnemyProjectile>("Whip" + dir));
    whip.angle = 50;
    whip.multiNum = 4;
    whip.dir = dir;
    whip.addBulletSpeed = 1;
    whip.gameObject.SetActive(true);
    Stage.Watch("Whip" + dir, 0.4f, whip.StartShot, b => Print($"  dir {dir}: {Stage.Yaw(Stage.Player.center.position - b[0].position, b[0].forward):F2} deg from the aim at {Speed(b[0]):F1}"));
}

Print("== Summon bullet");
var summon = Stage.SummonPrefab();
for (int i = 0; i < 2; i++)
{
    var s = Pool.EnemyAttacks.Spawn(summon, new Vector3(-6, 1, 6), Quaternion.identity).GetComponent<HighSummonBullet>();
    s.Destination = new Vector3(-3, 1, 6);
    s.bulletSpeed = 4;
    s.Shot(s.transform.position);
    for (int j = 0; j < 4; j++)
    {
        var rotators = s.transform.Cast<Transform>().Select(t => t.GetComponent<Rotator>()?.degreePerSec.x).Where(x => x != null);
        Print($"  {j * 0.8f:F1} s: at {s.transform.position}, scale {s.transform.localScale.x:F2}, collider {s.GetComponent<Collider>().enabled}, ray {s.rayEnabled}, rotators {string.Join(" ", rotators)}, emission blue {s.GetComponent<ParticleSystemRenderer>().material.GetColor(Consts.emissionColorId).b:F2}, bullet SE {Played("summon")}, active {s.gameObject.activeSelf}");
        Stage.Run(0.8f);
    }
}

Print("== Idol reviver");
var idolReviver = Stage.AddIdol();
var idol = idolReviver.transform.parent.GetComponent<Idol>();
var revivers = idol.transform.Cast<Transform>().Select(t => t.GetComponent<Enemy>()).Where(e => e != null).ToArray();
Time.Frame(Stage.dt);
revivers[0].Kill();
Stage.Run(3.1f);
var line = idolReviver.transform.Find("LineOnpu").GetComponent<ParticleSystem>();
Print($"  sang: sing SE {Played("sing")}, line playing {line.isPlaying}, lifetime {line.main.startLifetime}, speed {line.main.startSpeed:F2}");
Stage.Run(3.3f);
Print($"  reviver 0 dead {revivers[0].IsDead()}, aura {Aura(revivers[0])}, revive SE {Played("revive")}");
revivers[0].Kill();
Print($"  aura {Aura(revivers[0])}");
idol.Kill();
Print($"  revivers dead {revivers.All(r => r.IsDead())}, exp {StageStatus.Current.Exp}, money {SingletonMonoBehaviour<DropItemSpawner>.Inst.transform.Cast<Transform>().Count()}");

Print("== Teleport beam");
var beamPrefab = Stage.TeleportPrefab();
for (int i = 0; i < 2; i++)
{
    var beam = Pool.Effects.Spawn(beamPrefab, Vector3.zero, Quaternion.identity).GetComponent<TeleportShotEffect>();
    beam.Show(0.5f);
    Stage.Run(0.26f);
    beam.Show(5);
    Time.timeScale = 0;
    Stage.Run(0.2f);
    Time.timeScale = 1;
    Print($"spawn {i} ({beam.GetHashCode()}): shown {beam.transform.localScale} after 0.26 s and a pause");
    Stage.Run(0.4f);
    beam.Hide(0.5f);
    Stage.Run(0.26f);
    Print($"  hidden {beam.transform.localScale}");
    Stage.Run(0.4f);
    Print($"  active {beam.gameObject.activeSelf}");
}

static void Print(string s) => Console.WriteLine(s);
static int Played(string clip) => Stage.Audio.played.Count(p => p.clip.name == clip);
float Alpha() => region.GetComponent<MeshRenderer>().material.GetFloat(Shader.PropertyToID("_Alpha"));
static Spine.Unity.SkeletonAnimation Skel(Component c) => c.GetComponent<Spine.Unity.SkeletonAnimation>();
static float Speed(Transform t) => t.GetComponent<EnemyProjectile>().Velocity.magnitude;
static bool Aura(Enemy e) => e.transform.Find("Aura").gameObject.activeSelf;

class Listener : Kd.IObserver<TargetEventData>
{
    public void OnTrigger(TargetEventData data) => Console.WriteLine($"  heard: {data.data} {data.eventType}");
}

class Walker : MonoBehaviour
{
    void Update() => transform.position += new Vector3(3 * Time.deltaTime, 0, 0);
}
