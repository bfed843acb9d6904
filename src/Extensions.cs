using Spine;
using Spine.Unity;
using UnityEngine;

namespace Kd
{
    public static class Extensions
    {
        public static void SetLocalScaleX(this Transform t, float x)
        {
            var scale = t.localScale;
            scale.x = x;
            t.localScale = scale;
        }

        public static void SetEulerAnglesY(this Transform t, float y)
        {
            var euler = t.eulerAngles;
            euler.y = y;
            t.eulerAngles = euler;
        }

        public static void SetEulerAngles(this Transform t, float x, float y, float z)
        {
            t.eulerAngles = new Vector3(x, y, z);
        }

        public static void AddEulerAnglesY(this Transform t, float y)
        {
            t.SetEulerAnglesY(t.eulerAngles.y + y);
        }

        public static void StopCoroutineNullOK(this MonoBehaviour m, Coroutine c)
        {
            if (c != null) m.StopCoroutine(c);
        }

        public static void SetSkinAndApply(this SkeletonAnimation skAnim, Skin skin)
        {
            skAnim.skeleton.SetSkin(skin);
        }
    }
}
