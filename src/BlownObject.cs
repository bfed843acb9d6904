/*
 * Throws an object once Blow is called. It starts with speed along the given direction plus
 * upSpeed upward, then falls under 9.81 gravity every frame, with no ground to stop it.
 */
using UnityEngine;

namespace Kd
{
    public class BlownObject : MonoBehaviour
    {
        [SerializeField] float speed = 5f;
        [SerializeField] float upSpeed = 5f;

        Vector3 velocity;
        bool isBlown;

        public void Blow(Vector3 dir)
        {
            velocity = dir * speed + Vector3.up * upSpeed;
            isBlown = true;
        }

        void Update()
        {
            // Until Blow runs, the object stays where it was placed.
            if (!isBlown) return;

            velocity.y -= 9.81f * Time.deltaTime;
            transform.position += velocity * Time.deltaTime;
        }
    }
}
