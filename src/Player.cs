/*
 * Player with a center transform to aim at. It tracks its velocity from how far it moved each
 * frame; a paused frame keeps the last velocity.
 */
using UnityEngine;

namespace Kd
{
    public class Player : MonoBehaviour
    {
        public Transform center;

        Vector3 lastPosition;
        Vector3 velocity;

        void Start() => lastPosition = transform.position;

        void Update()
        {
            if (Time.deltaTime > 0) velocity = (transform.position - lastPosition) / Time.deltaTime;
            lastPosition = transform.position;
        }

        public Vector3 GetVelocity() => velocity;
    }
}
