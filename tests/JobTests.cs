using System.Collections.Generic;
using System.Linq;
using Kd;
using UnityEngine;
using Xunit;

// One class, so the tests run one at a time on the one engine; each builds a new stage.
public class JobTests
{
    public JobTests() => Stage.Build();

    static int Played(string clip) => Stage.Audio.played.Count(p => p.clip.name == clip);

    [Fact]
    public void AirStrikeWarnsThenSweepsTheRoom()
    {
        var air = Stage.AddAirAttack();
        var material = air.transform.Find("Region").GetComponent<MeshRenderer>().material;
        air.Play(0, 1);
        Stage.Run(0.2f);
        var alpha = material.GetFloat(Shader.PropertyToID("_Alpha"));
        Time.timeScale = 0;
        Stage.Run(0.2f);
        Time.timeScale = 1;
        Assert.Equal(alpha, material.GetFloat(Shader.PropertyToID("_Alpha")));
        Assert.Equal(3, air.transform.Find("Region").localScale.x);
        Stage.Run(0.55f);
        Assert.Equal(-17, air.transform.Find("Chara").position.x, 3);
        Assert.Equal(0, Played("spawn"));
        var xs = new List<float>();
        Stage.Watch("DamageArea", 4, null, a => xs.Add(a[0].position.x));
        Assert.Equal(1, Played("spawn"));
        Assert.Equal(13, xs.Count);
        Assert.All(xs, x => Assert.InRange(x, -15, 15));
        Assert.Equal(2.2f, xs[1] - xs[0], 3);
        Assert.Equal(13, Played("hit"));
        Assert.False(air.gameObject.activeSelf);
        air.IsMute = true;
        air.Play(0, -1);
        Stage.Run(5);
        Assert.Equal(13, Played("hit"));
        Assert.Equal(26, Stage.Live("DamageArea").Length);
    }

    [Fact]
    public void CrossTurretIdlesShootsVolleysAndIdlesOnTheOtherPattern()
    {
        var turret = Stage.AddCrossShooter(false, new Vector3(0, 0, -4));
        Time.Frame(Stage.dt);
        Assert.Equal(4, turret.transform.Cast<Transform>().Count(t => t.name == "Charge" && t.gameObject.activeSelf));
        var volleys = new List<float[]>();
        Stage.Watch("CrossBullet", 1.9f, null, b => volleys.Add(null));
        Assert.Empty(volleys);
        Stage.Watch("CrossBullet", 3.9f, null, b => volleys.Add(b.Select(t => (Stage.Yaw(Vector3.forward, t.forward) + 360) % 90).ToArray()));
        Assert.Equal(3, volleys.Count);
        Assert.All(volleys, v => Assert.Equal(4, v.Length));
        Assert.Equal(volleys[0][0], volleys[1][0], 3);
        Assert.NotEqual(volleys[0][0], volleys[2][0], 3);
        Assert.Equal(3, Played("cross"));
        Assert.Equal(8, Stage.Live("CrossBullet")[0].GetComponent<EnemyProjectile>().Velocity.magnitude, 3);
    }

    [Fact]
    public void CrossTurretKilledMidVolleyStopsAndBreaksApart()
    {
        var heard = new Listener();
        KdSubject.AddListener(heard);
        var turret = Stage.AddCrossShooter(true, new Vector3(0, 0, -4));
        var volleys = 0;
        Stage.Watch("CrossBullet", 3, null, b => volleys++);
        turret.Kill();
        Stage.Watch("CrossBullet", 3, null, b => volleys = -1);
        KdSubject.RemoveListener(heard);
        Assert.True(volleys > 0);
        Assert.Equal(turret, heard.Dead.Single());
        Assert.Equal("Dead", turret.GetComponent<Spine.Unity.SkeletonAnimation>().AnimationState.GetCurrent(0).Animation.Name);
        Assert.False(turret.GetComponent<UnityEngine.AI.NavMeshObstacle>().enabled);
        Assert.DoesNotContain(turret.transform.Cast<Transform>(), t => t.name == "Charge" && t.gameObject.activeSelf);
        Assert.True(turret.transform.Find("DeadPart").gameObject.activeSelf);
        var head = Stage.Root.transform.Find("Head");
        Assert.True(head.position.z < -5);
    }

    [Fact]
    public void KnifeVolleyFacesThePlayerAndTheHolderReacts()
    {
        var knife = Stage.AddGunner<EnemyThrowKnifeTrigger>(Stage.Bullet<EnemyProjectile>("Knife"));
        knife.shotNum = 3;
        knife.gameObject.SetActive(true);
        var knives = new List<Transform>();
        Stage.Watch("Knife", 0.2f, knife.StartShot, k => knives.AddRange(k));
        Assert.Equal(3, knives.Count);
        var aim = Stage.Player.center.position - knives[0].position;
        Assert.All(knives, k => Assert.True(Vector3.Distance(k.forward, aim.normalized) < 1e-3f));
        Assert.Equal("Shot", knife.attackReaction.GetComponent<Spine.Unity.SkeletonAnimation>().AnimationState.GetCurrent(1).Animation.Name);
    }

    [Fact]
    public void PredictionMeetsAMovingTargetOrKeepsOneItCannotReach()
    {
        var shot = new Vector3(0, 1, 6);
        var target = new Vector3(-3, 1, 0);
        var velocity = new Vector3(3, 0, 0);
        var met = Utils.GetLinePredictionPos(shot, target, velocity, 8);
        var time = (met.x - target.x) / 3;
        Assert.Equal(8 * time, Vector3.Distance(shot, met), 3);
        Assert.Equal(target, Utils.GetLinePredictionPos(shot, target, new Vector3(0, 0, -20), 8));
    }

    [Fact]
    public void VerticalMissilesRiseAndLandNearThePlayer()
    {
        var trigger = Stage.AddGunner<EnemyVerticalMissileTrigger>(Stage.Bullet<VerticalMissile>("Missile"));
        trigger.shotNum = 3;
        trigger.maxDistanceFromPlayer = 2;
        trigger.regionPrefab = Stage.Prefab("Marker");
        trigger.gameObject.SetActive(true);
        var missiles = new List<Transform>();
        Stage.Watch("Missile", 0.3f, trigger.StartShot, m =>
        {
            Assert.Equal(trigger.shotPoint.position, m[0].position);
            Assert.True(m[0].forward.y > 0.999f);
            missiles.Add(m[0]);
        });
        Assert.Equal(3, missiles.Count);
        Assert.Equal(3, Stage.Live("Marker", Pool.Effects).Length);
        Stage.Run(1.2f);
        Assert.All(Stage.Live("Marker", Pool.Effects), r => Assert.InRange(Vector3.Distance(r.position, Stage.Player.transform.position), 0, 2));
        Assert.All(missiles, m => Assert.True(m.forward.y < 0));
        Stage.Run(2);
        Assert.Empty(Stage.Live("Missile"));
        Assert.Empty(Stage.Live("Marker", Pool.Effects));
    }

    [Fact]
    public void WhipFanReachesBothEdgesFasterEachBullet()
    {
        var whip = Stage.AddGunner<EnemyWhipGunTrigger>(Stage.Bullet<EnemyProjectile>("Whip"));
        whip.angle = 50;
        whip.multiNum = 4;
        whip.dir = 1;
        whip.addBulletSpeed = 1;
        whip.gameObject.SetActive(true);
        var fan = new List<(float angle, float speed)>();
        Stage.Watch("Whip", 0.5f, whip.StartShot, b => fan.Add((Stage.Yaw(Stage.Player.center.position - b[0].position, b[0].forward), b[0].GetComponent<EnemyProjectile>().Velocity.magnitude)));
        Assert.Equal(new[] { 25f, 8.33f, -8.33f, -25f }, fan.Select(f => (float)System.Math.Round(f.angle, 2)));
        Assert.Equal(new[] { 8f, 9f, 10f, 11f }, fan.Select(f => (float)System.Math.Round(f.speed, 3)));
    }

    [Fact]
    public void SummonBulletGrowsHoversBurstsAndStartsOverFromThePool()
    {
        var prefab = Stage.SummonPrefab();
        for (int i = 0; i < 2; i++)
        {
            var s = Pool.EnemyAttacks.Spawn(prefab, new Vector3(-6, 1, 6), Quaternion.identity).GetComponent<HighSummonBullet>();
            s.Destination = new Vector3(-3, 1, 6);
            s.bulletSpeed = 4;
            s.Shot(s.transform.position);
            Assert.Equal(0.1f, s.transform.localScale.x);
            Assert.False(s.rayEnabled || s.GetComponent<Collider>().enabled);
            Stage.Run(0.4f);
            Assert.True(s.rayEnabled && s.GetComponent<Collider>().enabled);
            Assert.Equal(1, s.transform.localScale.x);
            Stage.Run(1.2f);
            Assert.True(Vector3.Distance(s.transform.position, s.Destination) < 0.3f);
            var shots = new List<Transform>();
            Stage.Watch("SummonShot", 1.2f, null, b => shots.Add(b[0]));
            Assert.Equal(3, shots.Count);
            Assert.All(shots, b => Assert.Equal(Consts.defaultYPlaneLow, b.position.y, 3));
            Assert.Equal(3 * (i + 1), Played("summon"));
            Assert.False(s.gameObject.activeSelf);
        }
        Assert.Single(Stage.Live("Summon").Concat(Pool.EnemyAttacks.transform.Cast<Transform>().Where(t => t.name == "Summon")));
    }

    [Fact]
    public void IdolSongRevivesADeadReviver()
    {
        var idol = Stage.AddIdol();
        var revivers = idol.transform.parent.Cast<Transform>().Select(t => t.GetComponent<Enemy>()).Where(e => e != null).ToArray();
        Time.Frame(Stage.dt);
        revivers[0].Kill();
        Stage.Run(3.1f);
        Assert.Equal(1, Played("sing"));
        Assert.True(revivers[0].IsDead());
        Stage.Run(3.3f);
        Assert.False(revivers[0].IsDead());
        Assert.True(revivers[0].transform.Find("Aura").gameObject.activeSelf);
        Assert.False(revivers[1].transform.Find("Aura").gameObject.activeSelf);
        Assert.Equal(1, Played("revive"));
        revivers[0].Kill();
        Assert.False(revivers[0].transform.Find("Aura").gameObject.activeSelf);
    }

    [Fact]
    public void IdolDeathKillsAndPaysForTheRevivers()
    {
        var reviver = Stage.AddIdol();
        var idol = reviver.transform.parent.GetComponent<Idol>();
        var revivers = idol.transform.Cast<Transform>().Select(t => t.GetComponent<Enemy>()).Where(e => e != null).ToArray();
        Time.Frame(Stage.dt);
        revivers[0].Kill();
        Stage.Run(3.5f);
        var exp = StageStatus.Current.Exp;
        idol.Kill();
        Stage.Run(3);
        Assert.True(revivers.All(r => r.IsDead()));
        Assert.Equal(exp + 2, StageStatus.Current.Exp);
        Assert.Equal(2, SingletonMonoBehaviour<DropItemSpawner>.Inst.transform.Cast<Transform>().Count());
        Assert.False(reviver.transform.Find("LineOnpu").gameObject.activeSelf);
        Assert.Equal(0, Played("revive"));
    }

    [Fact]
    public void TeleportBeamWidensNarrowsAndReturnsToItsPool()
    {
        var prefab = Stage.TeleportPrefab();
        var beam = Pool.Effects.Spawn(prefab, Vector3.zero, Quaternion.identity).GetComponent<TeleportShotEffect>();
        beam.Show(0.5f);
        Stage.Run(0.26f);
        beam.Show(5);
        Time.timeScale = 0;
        Stage.Run(0.2f);
        Time.timeScale = 1;
        Assert.Equal(new Vector3(0.52f, 1, 0.52f).ToString(), beam.transform.localScale.ToString());
        Stage.Run(0.4f);
        beam.Hide(0.5f);
        Stage.Run(0.26f);
        Assert.Equal(new Vector3(0.48f, 1, 0.48f).ToString(), beam.transform.localScale.ToString());
        Stage.Run(0.3f);
        Assert.False(beam.gameObject.activeSelf);
        Assert.Same(beam, Pool.Effects.Spawn(prefab, Vector3.zero, Quaternion.identity).GetComponent<TeleportShotEffect>());
        beam.Show(0.5f);
        Stage.Run(0.26f);
        Assert.Equal(0.52f, beam.transform.localScale.x, 3);
    }

    class Listener : Kd.IObserver<TargetEventData>
    {
        public readonly List<object> Dead = new List<object>();
        public void OnTrigger(TargetEventData data) => Dead.Add(data.data);
    }
}
