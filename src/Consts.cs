/*
 * Shared y heights for aiming planes, and the cached shader id of the emission color.
 */
using UnityEngine;

namespace Kd
{
    public static class Consts
    {
        public const float defaultYPlane = 1f;
        public const float defaultYPlaneLow = 0.5f;
        public static readonly int emissionColorId = Shader.PropertyToID("_EmissionColor");
    }
}
