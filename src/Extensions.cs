/*
 * Transform helpers that set one part of scale or Euler angles and keep the others, a skin setter,
 * and a StopCoroutine that accepts null.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

namespace Kd
{
    public static class Extensions
    {
        public static void SetLocalScaleX(this Transform t, float x) => t.localScale = new Vector3(x, t.localScale.y, t.localScale.z);
        public static void SetEulerAnglesY(this Transform t, float y) => t.eulerAngles = new Vector3(t.eulerAngles.x, y, t.eulerAngles.z);

        public static void SetEulerAngles(this Transform t, float x, float y, float z) => t.eulerAngles = new Vector3(x, y, z);
        /// <summary>
        /// Reads the current yaw, which Unity reports in 0 to 360, and adds to it; a sum past 360
        /// is wrapped when assigned.
        /// </summary>
        public static void AddEulerAnglesY(this Transform t, float y) => t.SetEulerAnglesY(t.eulerAngles.y + y);
        /// <summary>
        /// Only calls SetSkin on the skeleton.
        /// </summary>
        public static void SetSkinAndApply(this SkeletonAnimation skAnim, Skin skin) => skAnim.skeleton.SetSkin(skin);

        public static void StopCoroutineNullOK(this MonoBehaviour m, Coroutine c)
        {
            // Lets callers pass a coroutine field that may still hold null.
            if (c != null) m.StopCoroutine(c);
        }
    }
}
