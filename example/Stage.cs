// The host's part: builds the stage in code, as a scene and its prefabs would hold it.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Kd;
using PathologicalGames;
using Spine.Unity;
using UnityEngine;

public static class Stage
{
    public static GameObject Root;
    public static Transform Prefabs;
    public static Player Player;
    public static AudioSource Audio;

    // The stage's managers, pools, room, player and camera; a new stage puts the last one away.
    public static void Build()
    {
        if (Root != null) Root.SetActive(false);
        Root = new GameObject("Stage");
        Root.SetActive(false);
        var r = Root.transform;
        Prefabs = Go("Prefabs", r);
        Prefabs.gameObject.SetActive(false);
        Camera.main = Add<Camera>("Camera", r, new Vector3(0, 20, -10));
        var room = Add<Room>("Room", r);
        room.minCorner = new Vector3(-15, 0, -10);
        room.maxCorner = new Vector3(15, 0, 10);
        Player = Add<Player>("Player", r);
        Player.center = Go("Center", Player.transform, Vector3.up);
        var m = Go("Managers", r).gameObject;
        Audio = m.AddComponent<AudioSource>();
        m.AddComponent<PlayingManager>().Set("room", room, "player", Player);
        m.AddComponent<SoundManager>().Set("source", Audio);
        m.AddComponent<TimeManager>();
        m.AddComponent<DropItemSpawner>().Set("moneyPrefab", Prefab("Money"));
        m.AddComponent<Pool>().Set("enemyAttacks", Add<SpawnPool>("EnemyAttacks", r), "effects", Add<SpawnPool>("Effects", r));
        Root.SetActive(true);
    }

    public static AirAttack AddAirAttack()
    {
        var a = Job("AirAttack", Vector3.zero);
        var chara = Go("Chara", a);
        var region = Go("Region", a);
        region.gameObject.AddComponent<MeshRenderer>();
        return a.gameObject.AddComponent<AirAttack>().Set("damageAreaPrefab", Prefab("DamageArea"), "chara", chara,
            "skAnim", Skel(chara, "Fly BoosterFrameAnimation BoosterAnimationNormal"), "speed", 10f, "shotInterval", 0.2f,
            "xOffset", 2f, "y", 3.46f, "shotEffect", Fx(chara, "shot"), "hitClip", Clip("hit"), "spawnClip", Clip("spawn"),
            "region", region, "d1", 0.5f, "d2", 0.3f, "d3", 0.5f);
    }

    public static CrossShooter AddCrossShooter(bool strong, Vector3 pos)
    {
        var c = Job(strong ? "StrongCross" : "Cross", pos);
        var guns = new Transform[8];
        for (int i = 0; i < 8; i++)
        {
            // 0-3 point along the axes, 4-7 along the diagonals.
            var rot = Quaternion.Euler(0, i % 4 * 90 + i / 4 * 45, 0);
            guns[i] = Go("Gun" + i, c, pos + rot * Vector3.forward + Vector3.up * 1.5f);
            guns[i].rotation = rot;
        }
        var dead = Add<DeadPart>("DeadPart", c, pos);
        dead.Set("parts", new[] { Add<BlownObject>("Part", dead.transform, pos) });
        dead.gameObject.SetActive(false);
        c.gameObject.AddComponent<UnityEngine.AI.NavMeshObstacle>();
        var shooter = c.gameObject.AddComponent<CrossShooter>().Set("center", Go("Center", c, pos + Vector3.up),
            "skAnim", Skel(c, "IdleLv1 IdleLv2 Rotate Cross X Shot Dead RotateX_+ Rotate+_X", "Lv1", "Lv2"),
            "isStrong", strong, "normalBulletPrefab", Bullet<EnemyProjectile>("CrossBullet"), "muzzleFlashPrefab", Prefab("Flash"),
            "chargePrefab", Prefab("Charge"), "shotClip", Clip("cross"), "idleDuration", 2f, "crossAnimDuration", 0.3f,
            "bulletSpeed", 8f, "shotWait", new WaitPair().Set("delay", 0.3f, "cooldown", 0.2f), "shotNum", 2,
            "gunPoints", guns, "shotLight", Light(c), "blowObject", Add<BlownObject>("Head", c, pos + Vector3.up),
            "deadPart", dead, "rayoffsetCenter", Go("RayCenter", c, pos + Vector3.up));
        c.gameObject.SetActive(true);
        return shooter;
    }

    // An enemy holding a gun trigger T; activate it once its own fields are set.
    public static T AddGunner<T>(Transform bullet) where T : EnemyGunTrigger, new()
    {
        var e = Job(typeof(T).Name, new Vector3(0, 0, 6));
        var t = e.gameObject.AddComponent<T>();
        t.attackReaction = e.gameObject.AddComponent<Enemy>().Set("skAnim", Skel(e, "Shot"), "center", Go("Center", e, e.position + Vector3.up));
        t.bulletPrefab = bullet;
        t.muzzleFlashPrefab = Prefab("Flash");
        t.shotPoint = Go("ShotPoint", e, e.position + Vector3.up * 1.5f);
        t.lightEffect = Light(e);
        t.bulletSpeed = 8;
        t.coolTime = 0.1f;
        t.endDelay = 0.2f;
        return t;
    }

    public static Transform SummonPrefab()
    {
        var p = Prefab("Summon");
        var rotators = Enumerable.Range(0, 3).Select(i => Add<Rotator>("Rotator", p)).ToArray();
        p.gameObject.AddComponent<HighSummonBullet>().Set("bulletPrefab", Bullet<EnemyProjectile>("SummonShot"), "bulletNum", 3,
            "bulletSpeed2", 6f, "bulletInterval", 0.2f, "bulletClip", Clip("summon"), "existDuration", 1f,
            "explosionEffect", Fx(p, "explosion"), "scaleDuration", 0.3f, "col", p.gameObject.AddComponent<Collider>(),
            "mainParticle", p.gameObject.AddComponent<ParticleSystemRenderer>(), "rotators", rotators,
            "rotatorSpeedMin", 90f, "rotatorSpeedMax", 720f, "reachDistance", 0.3f, "emissionPower", 4f);
        return p;
    }

    public static IdolReviver AddIdol()
    {
        var g = Job("Idol", new Vector3(0, 0, 5));
        var idol = g.gameObject.AddComponent<Idol>().Set("skAnim", Skel(g, "Sing"), "center", Go("Center", g, g.position + Vector3.up), "singInterval", 3f);
        var revivers = new Enemy[2];
        for (int i = 0; i < 2; i++)
        {
            revivers[i] = Add<Enemy>("Reviver" + i, g, new Vector3(i * 8 - 4, 0, 3));
            revivers[i].center = Go("Center", revivers[i].transform, revivers[i].transform.position + Vector3.up);
        }
        var circle = Prefab("CircleOnpu");
        Add<ParticleSystem>("Effect", circle);
        var line = Prefab("LineOnpu");
        line.gameObject.AddComponent<ParticleSystem>();
        var reviver = Add<IdolReviver>("IdolReviver", g).Set("idol", idol, "revivers", revivers, "auraEffectPrefab", Prefab("Aura").gameObject,
            "reviveEffect", Fx(g, "revive"), "circleOnpuPrefab", circle, "lineOnpuPrefab", line, "singClip", Clip("sing"));
        g.gameObject.SetActive(true);
        return reviver;
    }

    public static Transform TeleportPrefab()
    {
        var p = Prefab("Teleport");
        p.gameObject.AddComponent<TeleportShotEffect>();
        return p;
    }

    public static Transform Bullet<T>(string name) where T : EnemyProjectile, new()
    {
        var p = Prefab(name);
        p.gameObject.AddComponent<T>();
        return p;
    }

    public const float dt = 0.02f;

    public static void Run(float seconds)
    {
        for (var t = 0f; t < seconds - 1e-4f; t += dt)
        {
            Time.Frame(dt);
        }
    }

    // What the pools spawned in the last frame.
    public static readonly List<Transform> Spawned = new List<Transform>();

    // Starts a job, then runs frames and hands on the pooled objects of that name spawned in each.
    public static void Watch(string name, float seconds, System.Action start, System.Action<Transform[]> spawned)
    {
        for (var t = -dt; t < seconds; t += dt)
        {
            Spawned.Clear();
            if (t < 0) start?.Invoke();
            else Time.Frame(dt);
            var now = Spawned.Where(s => s.name == name).ToArray();
            if (now.Length > 0) spawned(now);
        }
    }

    public static Transform[] Live(string name, SpawnPool pool = null)
        => (pool ?? Pool.EnemyAttacks).transform.Cast<Transform>().Where(t => t.name == name && t.gameObject.activeSelf).ToArray();

    // The turn about y from one direction to another, in degrees from -180 to 180.
    public static float Yaw(Vector3 from, Vector3 to) => ((System.MathF.Atan2(to.x, to.z) - System.MathF.Atan2(from.x, from.z)) * 180 / System.MathF.PI + 540) % 360 - 180;

    // Sets serialized fields by name, as the inspector would: name, value, name, value...
    public static T Set<T>(this T o, params object[] pairs)
    {
        for (int i = 0; i < pairs.Length; i += 2)
        {
            FieldInfo f = null;
            for (var t = o.GetType(); f == null; t = t.BaseType)
            {
                f = t.GetField((string)pairs[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            f.SetValue(o, pairs[i + 1]);
        }
        return o;
    }

    public static Transform Go(string name, Transform parent, Vector3 pos = default)
    {
        var t = new GameObject(name).transform;
        t.parent = parent;
        t.position = pos;
        return t;
    }

    static Transform Job(string name, Vector3 pos)
    {
        var t = Go(name, Root.transform, pos);
        t.gameObject.SetActive(false);
        return t;
    }

    static T Add<T>(string name, Transform parent, Vector3 pos = default) where T : Component, new()
        => Go(name, parent, pos).gameObject.AddComponent<T>();

    public static Transform Prefab(string name)
    {
        var t = Go(name, Prefabs);
        t.gameObject.AddComponent<SpawnLog>();
        return t;
    }

    static AudioClip Clip(string name) => new AudioClip { name = name };

    static EffectDefine Fx(Transform parent, string clip) => new EffectDefine { effect = Add<ParticleSystem>("Fx", parent), clip = Clip(clip) };

    static LightEffect Light(Transform parent)
    {
        var l = Add<LightEffect>("Light", parent).Set("duration", 0.1f);
        l.gameObject.SetActive(false);
        return l;
    }

    // Each animation lasts half a second.
    static SkeletonAnimation Skel(Transform t, string animations, params string[] skins)
    {
        var sk = t.gameObject.AddComponent<SkeletonAnimation>();
        sk.skeletonData = new Spine.SkeletonData(animations.Split(' ').Select(n => new Spine.Animation(n, 0.5f)).ToArray(), skins);
        return sk;
    }
}

class SpawnLog : MonoBehaviour
{
    void OnSpawned(SpawnPool pool) => Stage.Spawned.Add(transform);
}
