/*
 * Spins its transform by degreePerSec each second, scaled by frame time.
 */
using UnityEngine;

namespace Kd
{
    public class Rotator : MonoBehaviour
    {
        public Vector3 degreePerSec;

        void Update() => transform.Rotate(degreePerSec * Time.deltaTime);
    }
}
