using UnityEngine;

namespace Kd
{
    public class DeadPart : MonoBehaviour
    {
        [SerializeField] BlownObject[] parts;

        // Shows the broken parts and blows each.
        public void Blow(Vector3 dir)
        {
            gameObject.SetActive(true);
            foreach (var part in parts)
            {
                part.Blow(dir);
            }
        }
    }
}
