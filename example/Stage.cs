// The host's part: builds the stage in code, starts each job as the game would and tells what came of it.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Kd;
using PathologicalGames;
using Spine.Unity;
using UnityEngine;

/// <summary>
/// Static host for one stage at a time. Build must run before any job. All jobs share root,
/// prefabs, player, audio and the spawned log, so counts such as Played add up over every job since
/// Build.
/// </summary>
public static class Stage
{
    const float dt = 0.02f;
    /// <summary>
    /// Kept inactive while being built, so components get their fields from Set before their Awake
    /// runs.
    /// </summary>
    static GameObject root;
    /// <summary>
    /// Inactive parent of the templates that pools copy, so the templates never run Awake or Update
    /// themselves.
    /// </summary>
    static Transform prefabs;
    static Player player;
    static AudioSource audio;
    /// <summary>
    /// Filled by SpawnLog as pools spawn copies; Watch clears it before every frame, so it holds
    /// only the latest frame's spawns.
    /// </summary>
    static readonly List<Transform> spawned = new();

    // Managers, pools, room, player and camera; a new stage puts the last one away.
    public static void Build()
    {
        // The old stage is switched off but not destroyed, so its objects stop updating and stay
        // in the scene.
        root?.SetActive(false);
        root = new GameObject("Stage");
        root.SetActive(false);
        var r = root.transform;
        prefabs = Go("Prefabs", r);
        prefabs.gameObject.SetActive(false);
        Camera.main = Add<Camera>("Camera", r, new Vector3(0, 20, -10));
        var room = Add<Room>("Room", r);
        room.minCorner = new Vector3(-15, 0, -10);
        room.maxCorner = new Vector3(15, 0, 10);
        player = Add<Player>("Player", r);
        // Center one unit up; bullets aim at it and test their hits against it.
        player.center = Go("Center", player.transform, Vector3.up);
        var m = Go("Managers", r).gameObject;
        audio = m.AddComponent<AudioSource>();
        m.AddComponent<PlayingManager>().Set("room", room, "player", player);
        m.AddComponent<SoundManager>().Set("source", audio);
        m.AddComponent<TimeManager>();
        m.AddComponent<DropItemSpawner>().Set("moneyPrefab", Prefab<Transform>("Money"));
        m.AddComponent<Pool>().Set("enemyAttacks", Add<SpawnPool>("EnemyAttacks", r), "effects", Add<SpawnPool>("Effects", r));
        // Activating runs each manager's Awake, which sets the singletons and Pool statics that
        // every job reads.
        root.SetActive(true);
    }

    public static IEnumerable<string> AirStrike()
    {
        var a = Job("AirAttack", Vector3.zero);
        var chara = Go("Chara", a);
        var region = Add<MeshRenderer>("Region", a);
        var air = a.gameObject.AddComponent<AirAttack>().Set("damageAreaPrefab", Prefab<Transform>("DamageArea"), "chara", chara,
            "skAnim", Skel(chara, "Fly BoosterFrameAnimation BoosterAnimationNormal"), "speed", 10f, "shotInterval", 0.2f,
            "xOffset", 2f, "y", 3.46f, "shotEffect", Fx(chara, "shot"), "hitClip", Clip("hit"), "spawnClip", Clip("spawn"),
            "region", region.transform, "d1", 0.5f, "d2", 0.3f, "d3", 0.5f);
        float Alpha() => region.material.GetFloat(Shader.PropertyToID("_Alpha"));
        // Two plays, rightward then leftward, the second muted. Played counts are totals since
        // Build, so the second line shows whether muting kept them from rising.
        foreach (var dir in new[] { 1, -1 })
        {
            air.IsMute = dir == -1;
            air.Play(0, dir);
            Run(0.2f);
            var line = $"dir {dir}, mute {air.IsMute}: region x scale {region.transform.localScale.x}, yaw {region.transform.eulerAngles.y}, alpha {Alpha():F1}";
            // Time scale 0 for ten frames, so the line shows whether the alpha moves during a
            // pause.
            Time.timeScale = 0;
            Run(0.2f);
            Time.timeScale = 1;
            line += $", {Alpha():F1} after a pause";
            Run(0.4f);
            line += $", then {Alpha()}, spawn SE {Played("spawn")}, aircraft at {chara.position}; damage areas at x";
            // With no start action, this watches 4 s of frames and adds the x of the first
            // DamageArea spawned in each frame that spawned one.
            Watch("DamageArea", 4, null, d => line += $" {d.position.x:F1}");
            yield return $"{line}; hit SE {Played("hit")}, spawn SE {Played("spawn")}, alpha {Alpha()}, active {a.gameObject.activeSelf}";
        }
    }

    public static IEnumerable<string> CrossTurrets()
    {
        // A normal turret at x -6 and a strong one at x 6; Volleys tells their bullets apart by
        // the sign of x.
        var turrets = new[] { Turret(false, -6), Turret(true, 6) };
        // One frame so the turrets start before their skins, charges and track 1 are read.
        Time.Frame(dt);
        var lines = turrets.Select(c => $"{c.name}: skin {c.GetComponent<SkeletonAnimation>().skeleton.Skin.Name}, {Charges(c)} charges, {Anim(c, 1)}").ToList();
        var dead = turrets[1];
        // For 6 s, each frame that spawned a CrossBullet adds one line per turret that fired, with
        // each bullet's yaw from +z and the first bullet's speed.
        Watch("CrossBullet", 6, null, b => lines.AddRange(Volleys().Select(v => $"{v.Key} volley at yaw {string.Join(" ", v.Select(t => Yaw(Vector3.forward, t.forward)))}, speed {Speed(b):F1}")));
        // Kills the strong turret; the next 3 s show whether it still fires.
        dead.Kill();
        Watch("CrossBullet", 3, null, b => lines.AddRange(Volleys().Select(v => $"after the kill, {v.Key} volley")));
        // Turret created Head under the turret, but it is looked up directly under the stage root.
        lines.Add($"{dead.name} {dead.IsDead()} {Anim(dead, 0)}, charges {Charges(dead)}, light {Shown(dead, "Light")}, obstacle {dead.GetComponent<UnityEngine.AI.NavMeshObstacle>().enabled}, "
            + $"parts shown {Shown(dead, "DeadPart")}, head on the stage at {root.transform.Find("Head").position}; shot SE {Played("cross")}");
        return lines;
    }

    // Knives at a player walking along x; a knife that stopped inside the room hit him.
    public static IEnumerable<string> Knives()
    {
        var walker = player.gameObject.AddComponent<Walker>();
        // The same gunner without and with isPredict, while Walker moves the player along +x.
        foreach (var predict in new[] { false, true })
        {
            var knives = new List<Transform>();
            var line = Fire(Gunner<EnemyThrowKnifeTrigger, EnemyProjectile>("Knife").Set("shotNum", 3, "isPredict", predict), knives.Add);
            Run(2);
            // A knife counts as a hit when it is inactive yet short of x 14 and z -9, since one
            // that missed despawns only past the room edges at x 15 or z -10.
            yield return $"predict {predict}: {line}; hit the player {string.Join(" ", knives.Select(k => !k.gameObject.activeSelf && k.position.x < 14 && k.position.z > -9))}";
        }
        // Stops the walk and puts the player back at the origin for later jobs; the Walker
        // component stays on.
        walker.enabled = false;
        player.transform.position = Vector3.zero;
    }

    public static IEnumerable<string> Missiles()
    {
        yield return Fire(Gunner<EnemyVerticalMissileTrigger, VerticalMissile>("Missile").Set("shotNum", 3, "maxDistanceFromPlayer", 2f, "regionPrefab", Prefab<Transform>("Marker")), null);
        var markers = Live("Marker", Pool.Effects);
        yield return $"markers at {string.Join(" ", markers.Select(r => r.position))}";
        Run(1);
        // Compares each marker with the maxDistanceFromPlayer of 2 set above.
        yield return $"markers moved within 2 of the player {string.Join(" ", markers.Select(r => Vector3.Distance(r.position, player.transform.position) <= 2))}";
        Run(2);
        yield return $"landed: missiles {Live("Missile", Pool.EnemyAttacks).Length}, markers {Live("Marker", Pool.Effects).Length}";
    }

    public static IEnumerable<string> Whips()
    {
        foreach (var dir in new[] { 1, -1 })
        {
            var line = $"dir {dir}, degrees off the aim and speed:";
            // Each bullet adds its signed yaw in degrees from the aim at the player's center to
            // its heading, and its speed.
            Fire(Gunner<EnemyWhipGunTrigger, EnemyProjectile>("Whip").Set("angle", 50, "multiNum", 4, "dir", dir, "addBulletSpeed", 1f),
                b => line += $" {Yaw(player.center.position - b.position, b.forward):F2} at {Speed(b):F1}");
            yield return line;
        }
    }

    public static IEnumerable<string> Summon()
    {
        var summon = Prefab<HighSummonBullet>("Summon");
        var p = summon.transform;
        summon.Set("bulletPrefab", Prefab<EnemyProjectile>("SummonShot").transform, "bulletNum", 3, "bulletSpeed2", 6f, "bulletInterval", 0.2f,
            "bulletClip", Clip("summon"), "existDuration", 1f, "explosionEffect", Fx(p, "explosion"), "scaleDuration", 0.3f,
            "col", p.gameObject.AddComponent<Collider>(), "mainParticle", p.gameObject.AddComponent<ParticleSystemRenderer>(),
            "rotators", new[] { Add<Rotator>("R", p), Add<Rotator>("R", p), Add<Rotator>("R", p) }, "rotatorSpeedMin", 90f, "rotatorSpeedMax", 720f,
            "reachDistance", 0.3f, "emissionPower", 4f);
        // Eight reports 0.8 s apart. A summon is spawned at i 0 and i 4, so the second spawn comes
        // 3.2 s after the first and shows whether the pool reused it. The first check compares
        // against the template, so it is false.
        for (int i = 0; i < 8; i++)
        {
            if (i % 4 == 0)
            {
                var s = Pool.EnemyAttacks.Spawn(p, new Vector3(-6, 1, 6), Quaternion.identity).GetComponent<HighSummonBullet>();
                yield return $"spawned, reused {s == summon}";
                summon = s;
                // Each spawn gets a destination three units along +x and bullet speed 4 before
                // Shot.
                s.Destination = new Vector3(-3, 1, 6);
                s.bulletSpeed = 4;
                s.Shot(s.transform.position);
            }
            var t = summon.transform;
            // Children without a Rotator give an empty entry in the rotator list.
            yield return $"{t.position}, scale {t.localScale.x}, collider {summon.GetComponent<Collider>().enabled}, ray {summon.rayEnabled}, rotators"
                + $"{string.Join(" ", t.Cast<Transform>().Select(r => r.GetComponent<Rotator>()?.degreePerSec.x.ToString("F0")))}, "
                + $"emission blue {summon.GetComponent<ParticleSystemRenderer>().material.GetColor(Consts.emissionColorId).b:F2}, bullet SE {Played("summon")}, explosion SE {Played("explosion")}, active {t.gameObject.activeSelf}";
            Run(0.8f);
        }
    }

    public static IEnumerable<string> Idol()
    {
        var g = Job("Idol", new Vector3(0, 0, 5));
        var idol = g.gameObject.AddComponent<Idol>().Set("skAnim", Skel(g, "Sing"), "center", g, "singInterval", 3f);
        // One reviver on each side of the idol, each using its own transform as its center.
        var revivers = new[] { Add<Enemy>("Reviver", g, new Vector3(-4, 0, 3)), Add<Enemy>("Reviver", g, new Vector3(4, 0, 3)) };
        foreach (var e in revivers)
        {
            e.center = e.transform;
        }
        var circle = Prefab<Transform>("CircleOnpu");
        Add<ParticleSystem>("Effect", circle);
        var reviver = Add<IdolReviver>("IdolReviver", g).Set("idol", idol, "revivers", revivers, "auraEffectPrefab", Prefab<Transform>("Aura").gameObject,
            "reviveEffect", Fx(g, "revive"), "circleOnpuPrefab", circle, "lineOnpuPrefab", Prefab<ParticleSystem>("LineOnpu").transform, "singClip", Clip("sing"));
        // Activating the job runs Awake for the idol, revivers and reviver after their fields are
        // set.
        g.gameObject.SetActive(true);
        var line = reviver.transform.Find("LineOnpu").GetComponent<ParticleSystem>();
        string Status() => $"dead {string.Join(" ", revivers.Select(r => r.IsDead()))}, auras {string.Join(" ", revivers.Select(r => Shown(r, "Aura")))}, "
            + $"line {line.isPlaying} {line.gameObject.activeSelf}, SE {Played("sing")} {Played("revive")}";
        Time.Frame(dt);
        // Reviver 0 dies before the first song, which is due 3 s after the idol reaches Idle.
        revivers[0].Kill();
        Run(3.1f);
        yield return $"sang: line lifetime {line.main.startLifetime}, speed {line.main.startSpeed:F2}, {Status()}";
        Run(3.3f);
        yield return $"revived: {Status()}";
        // A second kill right after the revival, reported with no frame in between.
        revivers[0].Kill();
        yield return $"killed again: {Status()}";
        Run(2.5f);
        // The idol dies 2.5 s after the second kill. Exp is a static total since the program
        // started, and money counts children since Build.
        idol.Kill();
        Run(3);
        yield return $"idol killed mid-revival: {Status()}, exp {StageStatus.Current.Exp}, money {SingletonMonoBehaviour<DropItemSpawner>.Inst.transform.Cast<Transform>().Count()}";
    }

    public static IEnumerable<string> Teleport()
    {
        var prefab = Prefab<TeleportShotEffect>("Teleport").transform;
        TeleportShotEffect last = null;
        for (int i = 0; i < 2; i++)
        {
            // The second pass is compared with the first to see whether the pool reused it.
            var beam = Pool.Effects.Spawn(prefab, Vector3.zero, Quaternion.identity).GetComponent<TeleportShotEffect>();
            beam.Show(0.5f);
            Run(0.26f);
            // Shown over 0.5 s, then after 0.26 s shown again with 5 s, followed by a 0.2 s pause
            // at time scale 0.
            beam.Show(5);
            Time.timeScale = 0;
            Run(0.2f);
            Time.timeScale = 1;
            var line = $"reused {beam == last}: {beam.transform.localScale} after 0.26 s and a pause";
            Run(0.4f);
            // Hidden over 0.5 s; the scale is read after 0.26 s, and whether it is active 0.4 s
            // later.
            beam.Hide(0.5f);
            Run(0.26f);
            line += $", hidden to {beam.transform.localScale}";
            Run(0.4f);
            yield return $"{line}, active {beam.gameObject.activeSelf}";
            last = beam;
        }
    }

    static CrossShooter Turret(bool strong, float x)
    {
        var c = Job(strong ? "StrongCross" : "Cross", new Vector3(x, 0, -4));
        var guns = new Transform[8];
        for (int i = 0; i < 8; i++)
        {
            // Gun yaws: i 0 to 3 give 0, 90, 180 and 270, and i 4 to 7 add 45, giving 45, 135, 225
            // and 315. Each gun sits one unit out along its yaw, 1.5 up.
            var rot = Quaternion.Euler(0, i % 4 * 90 + i / 4 * 45, 0);
            guns[i] = Go("Gun", c, c.position + rot * Vector3.forward + Vector3.up * 1.5f);
            guns[i].rotation = rot;
        }
        var dead = Add<DeadPart>("DeadPart", c, c.position);
        // Dead part at the turret's feet with one blown part, hidden until DeadPart.Blow shows it.
        dead.Set("parts", new[] { Add<BlownObject>("Part", dead.transform) }).gameObject.SetActive(false);
        c.gameObject.AddComponent<UnityEngine.AI.NavMeshObstacle>();
        var center = Go("Center", c, c.position + Vector3.up);
        var shooter = c.gameObject.AddComponent<CrossShooter>().Set("center", center, "rayoffsetCenter", center,
            "skAnim", Skel(c, "IdleLv1 IdleLv2 Rotate Cross X Shot Dead RotateX_+ Rotate+_X", "Lv1", "Lv2"),
            "isStrong", strong, "normalBulletPrefab", Prefab<EnemyProjectile>("CrossBullet").transform, "muzzleFlashPrefab", Prefab<Transform>("Flash"),
            "chargePrefab", Prefab<Transform>("Charge"), "shotClip", Clip("cross"), "idleDuration", 2f, "crossAnimDuration", 0.3f,
            "bulletSpeed", 8f, "shotWait", new WaitPair().Set("delay", 0.3f, "cooldown", 0.2f), "shotNum", 2,
            "gunPoints", guns, "shotLight", Light(c), "blowObject", Add<BlownObject>("Head", c, center.position), "deadPart", dead);
        // Activated only after every field is set, so CrossShooter's Awake sees them.
        c.gameObject.SetActive(true);
        return shooter;
    }

    // An enemy holding a gun trigger T at the player's center height, where its bullets' rays look.
    static T Gunner<T, B>(string bullet) where T : EnemyGunTrigger, new() where B : EnemyProjectile, new()
    {
        // Placed at z 6, six units in front of the player at the origin.
        var e = Job(typeof(T).Name, new Vector3(0, 0, 6));
        var t = Add<T>("Gun", e, e.position + Vector3.up).Set("bulletSpeed", 8f, "coolTime", 0.1f, "endDelay", 0.2f);
        t.attackReaction = e.gameObject.AddComponent<Enemy>().Set("skAnim", Skel(e, "Shot"), "center", t.transform);
        t.bulletPrefab = Prefab<B>(bullet).transform;
        t.muzzleFlashPrefab = Prefab<Transform>("Flash");
        // The shot point is 1.5 up; ShotPosition projects it through the camera onto the y 1
        // plane.
        t.shotPoint = Go("ShotPoint", e, e.position + Vector3.up * 1.5f);
        t.lightEffect = Light(e);
        return t;
    }

    static string Fire(EnemyGunTrigger trigger, System.Action<Transform> fired)
    {
        var line = "";
        // The holder is the job root, so activating it wakes the trigger as well.
        var holder = trigger.attackReaction.gameObject;
        holder.SetActive(true);
        // 0.1 s lets Start run before the shot begins.
        Run(0.1f);
        // The volley starts in the watch's first pass; each later frame with a new bullet adds its
        // position, its heading and the holder's track 1 animation.
        Watch(trigger.bulletPrefab.name, 0.5f, trigger.StartShot, b =>
        {
            line += $"{b.position} heading {b.forward}, player at {player.center.position}, holder plays {Anim(holder.transform, 1)}; ";
            fired?.Invoke(b);
        });
        // Deactivating stops the trigger's coroutine; bullets already spawned live under the pool
        // and fly on.
        holder.SetActive(false);
        return line;
    }

    static void Run(float seconds)
    {
        // Steps whole frames: 0.2 s gives ten, since the 1e-4 margin keeps float sums such as
        // 0.19999 from adding an eleventh.
        for (var t = 0f; t < seconds - 1e-4f; t += dt)
        {
            Time.Frame(dt);
        }
    }

    // Starts a job, then runs frames and hands on the first object of that name the pools spawned in each.
    static void Watch(string name, float seconds, System.Action start, System.Action<Transform> first)
    {
        // Starts at -dt, so the first pass only calls start, without a frame, and catches anything
        // spawned at once, such as the first bullet a coroutine fires before its first yield. With
        // start null, that pass finds nothing.
        for (var t = -dt; t < seconds; t += dt)
        {
            spawned.Clear();
            if (t < 0) start?.Invoke();
            else Time.Frame(dt);
            // Only the first match of each frame is handed on; callers that want all matches read
            // Spawned, as Volleys does.
            if (Spawned(name).Any()) first(Spawned(name).First());
        }
    }

    static IEnumerable<Transform> Spawned(string name) => spawned.Where(s => s.name == name);
    static Transform[] Live(string name, SpawnPool pool) => pool.transform.Cast<Transform>().Where(t => t.name == name && t.gameObject.activeSelf).ToArray();

    /// <summary>
    /// Heading of each vector around y, with +z as 0 and +x as 90, subtracted and wrapped into -180
    /// to 180. From 170 to -170 gives -340; adding 540 gives 200, mod 360 stays 200, and minus 180
    /// gives 20.
    /// </summary>
    static float Yaw(Vector3 from, Vector3 to) => ((System.MathF.Atan2(to.x, to.z) - System.MathF.Atan2(from.x, from.z)) * 180 / System.MathF.PI + 540) % 360 - 180;

    /// <summary>
    /// Counts every play of that clip since Build, since audio is made only there.
    /// </summary>
    static int Played(string clip) => audio.played.Count(p => p.clip.name == clip);
    /// <summary>
    /// Name of the animation on that track, or null when the track is empty.
    /// </summary>
    static string Anim(Component c, int track) => c.GetComponent<SkeletonAnimation>().AnimationState.GetCurrent(track)?.Animation.Name;
    static int Charges(Component c) => c.transform.Cast<Transform>().Count(t => t.name == "Charge" && t.gameObject.activeSelf);
    static bool Shown(Component c, string child) => c.transform.Find(child).gameObject.activeSelf;
    /// <summary>
    /// Zero until the bullet's Shot runs.
    /// </summary>
    static float Speed(Transform t) => t.GetComponent<EnemyProjectile>().Velocity.magnitude;
    /// <summary>
    /// Groups this frame's spawned CrossBullets by side: x below 0 is Cross, otherwise StrongCross.
    /// </summary>
    static IEnumerable<IGrouping<string, Transform>> Volleys() => Spawned("CrossBullet").GroupBy(b => b.position.x < 0 ? "Cross" : "StrongCross");

    // Sets serialized fields by name, as the inspector would: name, value, name, value...
    static T Set<T>(this T o, params object[] pairs)
    {
        for (int i = 0; i < pairs.Length; i += 2)
        {
            // Pairs are read two at a time. An odd count throws on the missing value, and each
            // value must fit its field's type, for example an int for shotNum.
            Field(o.GetType(), (string)pairs[i]).SetValue(o, pairs[i + 1]);
        }
        return o;
    }

    /// <summary>
    /// Walks up the base types, because GetField leaves out a base class's private fields. A name
    /// found nowhere runs out of base types and throws.
    /// </summary>
    static FieldInfo Field(System.Type t, string name) => t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ?? Field(t.BaseType, name);

    static Transform Go(string name, Transform parent, Vector3 pos = default)
    {
        var t = new GameObject(name).transform;
        // The parent is set first, so pos is a world position.
        t.parent = parent;
        t.position = pos;
        return t;
    }

    static T Add<T>(string name, Transform parent, Vector3 pos = default) where T : Component, new() => Go(name, parent, pos).gameObject.AddComponent<T>();

    static Transform Job(string name, Vector3 pos)
    {
        var t = Go(name, root.transform, pos);
        // Stays inactive until the job activates it, so fields are set before Awake, as in Build.
        t.gameObject.SetActive(false);
        return t;
    }

    static T Prefab<T>(string name) where T : Component, new()
    {
        var t = Go(name, prefabs);
        // SpawnLog rides on the template, so every pool copy logs its own spawns into spawned.
        t.gameObject.AddComponent<SpawnLog>();
        // Reuses a component of that type that is already there, such as the Transform every
        // object has.
        return t.GetComponent<T>() ?? t.gameObject.AddComponent<T>();
    }

    static AudioClip Clip(string name) => new AudioClip { name = name };
    static EffectDefine Fx(Transform parent, string clip) => new EffectDefine { effect = Add<ParticleSystem>("Fx", parent), clip = Clip(clip) };

    /// <summary>
    /// A 0.1 s duration, the length that a negative ManualStart duration takes.
    /// </summary>
    static LightEffect Light(Transform parent) => Add<LightEffect>("Light", parent).Set("duration", 0.1f);

    static SkeletonAnimation Skel(Transform t, string animations, params string[] skins)
    {
        var sk = t.gameObject.AddComponent<SkeletonAnimation>();
        // Each space-separated name becomes a 0.5 s animation; the skins are passed on as given.
        sk.skeletonData = new Spine.SkeletonData(animations.Split(' ').Select(n => new Spine.Animation(n, 0.5f)).ToArray(), skins);
        return sk;
    }

    class SpawnLog : MonoBehaviour
    {
        /// <summary>
        /// Called on each copy when a pool spawns it, as EnemyProjectile.OnSpawned is.
        /// </summary>
        void OnSpawned(SpawnPool pool) => spawned.Add(transform);
    }

    class Walker : MonoBehaviour
    {
        /// <summary>
        /// Moves the player 3 units per second along +x, scaled by frame time.
        /// </summary>
        void Update() => transform.position += new Vector3(3 * Time.deltaTime, 0, 0);
    }
}
