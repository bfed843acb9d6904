/*
 * Room bounds as two corners; projectiles test only x and z.
 */
using UnityEngine;

namespace Kd
{
    public class Room : MonoBehaviour
    {
        public Vector3 minCorner;
        public Vector3 maxCorner;
    }
}
