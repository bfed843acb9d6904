// Plain stand-in for the Spine animation runtime (Spine): keeps tracks and their time, draws nothing.
// The host lists a skeleton's animations, with their durations, and its skins.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spine;

public record Animation(string Name, float Duration);

public record Skin(string Name);

public class SkeletonData
{
    readonly Animation[] animations;
    readonly string[] skins;

    public SkeletonData(Animation[] animations, params string[] skins) => (this.animations, this.skins) = (animations, skins);

    public Animation FindAnimation(string name) => animations.FirstOrDefault(a => a.Name == name);
    public Skin FindSkin(string name) => skins.Contains(name) ? new Skin(name) : null;
}

public class Skeleton
{
    public Skeleton(SkeletonData data) => Data = data;
    public SkeletonData Data { get; }
    public float ScaleX { get; set; } = 1;
    public Skin Skin { get; private set; }
    public void SetSkin(Skin skin) => Skin = skin;
}

public class TrackEntry
{
    public Animation Animation { get; internal set; }
    public float TrackTime { get; internal set; }
    public bool IsComplete => TrackTime >= Animation.Duration;
}

public class AnimationState
{
    readonly SkeletonData data;
    readonly Dictionary<int, TrackEntry> tracks = new();

    public AnimationState(SkeletonData data) => this.data = data;

    public TrackEntry SetAnimation(int track, string name, bool loop)
        => SetAnimation(track, data.FindAnimation(name) ?? throw new ArgumentException("Animation not found: " + name), loop);

    public TrackEntry SetAnimation(int track, Animation animation, bool loop)
        => tracks[track] = new TrackEntry { Animation = animation ?? throw new ArgumentNullException(nameof(animation)) };

    public TrackEntry SetEmptyAnimation(int track, float mixDuration) => SetAnimation(track, new Animation("<empty>", 0), false);
    public TrackEntry GetCurrent(int track) => tracks.GetValueOrDefault(track);

    public void Update(float delta) => tracks.Values.ToList().ForEach(t => t.TrackTime += delta);
}
