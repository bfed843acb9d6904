using System;
using UnityEngine;

namespace Kd
{
    public static class Utils
    {
        public static bool Lottery01() => UnityEngine.Random.Range(0, 2) == 0;

        // Where the line from the main camera through pos meets the plane y = yPlane.
        public static Vector3 GetCameraPoint(Vector3 pos, float yPlane)
        {
            var cam = Camera.main.transform.position;
            var dir = pos - cam;
            return cam + dir * ((yPlane - cam.y) / dir.y);
        }

        // Where a bullet meets a target moving straight on; the target's position when it never does.
        public static Vector3 GetLinePredictionPos(Vector3 shotPos, Vector3 targetPos, Vector3 targetVelocity, float bulletSpeed)
        {
            // |d + v t| = s t
            var d = targetPos - shotPos;
            var a = Vector3.Dot(targetVelocity, targetVelocity) - bulletSpeed * bulletSpeed;
            var b = Vector3.Dot(d, targetVelocity);
            var c = Vector3.Dot(d, d);
            var disc = b * b - a * c;
            if (disc < 0) return targetPos;
            var t = a == 0 ? -c / (2 * b) : (-b - MathF.Sqrt(disc)) / a;
            return t > 0 ? targetPos + targetVelocity * t : targetPos;
        }

        public static Vector3 GetInsideUnitCircle()
        {
            var angle = UnityEngine.Random.Range(0, 2 * MathF.PI);
            var r = MathF.Sqrt(UnityEngine.Random.Range(0f, 1f));
            return new Vector3(MathF.Cos(angle) * r, 0, MathF.Sin(angle) * r);
        }
    }
}
