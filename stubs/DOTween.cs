// Small working replacement for DOTween (DG.Tweening): tweens advanced each frame by a hidden behaviour.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening;

public enum LinkBehaviour { KillOnDisable }

public class Tweener
{
    public Action onComplete;
    internal Transform target;
    internal Vector3 from, to;
    internal float duration, time;
    internal GameObject link;
}

public static class TweenExtensions
{
    public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
    {
        TweenRunner.instance ??= new GameObject("Tweens").AddComponent<TweenRunner>();
        var t = new Tweener { target = target, from = target.localScale, to = endValue, duration = duration };
        TweenRunner.tweens.Add(t);
        return t;
    }

    public static T SetLink<T>(this T t, GameObject gameObject, LinkBehaviour behaviour) where T : Tweener
    {
        t.link = gameObject;
        return t;
    }
}

class TweenRunner : MonoBehaviour
{
    internal static TweenRunner instance;
    internal static readonly List<Tweener> tweens = new();

    void Update()
    {
        foreach (var t in tweens.ToArray())
        {
            // KillOnDisable: dropped, not completed.
            if (t.link != null && !t.link.activeInHierarchy)
            {
                tweens.Remove(t);
                continue;
            }
            t.time += Time.deltaTime;
            t.target.localScale = t.from + (t.to - t.from) * Math.Min(1, t.time / t.duration);
            if (t.time < t.duration) continue;
            tweens.Remove(t);
            t.onComplete?.Invoke();
        }
    }
}
