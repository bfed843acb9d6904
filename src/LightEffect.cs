/*
 * Shows its object, then hides it again after a delay plus a duration.
 */
using System.Collections;
using UnityEngine;

namespace Kd
{
    public class LightEffect : MonoBehaviour
    {
        [SerializeField] float duration;

        // Shows the light; a negative duration takes its own.
        public void ManualStart(float delay, float duration)
        {
            gameObject.SetActive(true);
            // Drops the pending hide, so calling again while lit restarts the timer rather than
            // letting the first one cut it short.
            StopAllCoroutines();
            // For example, (0, -1) with a duration of 0.1 hides the object after 0.1 s.
            StartCoroutine(Hide(delay + (duration < 0 ? this.duration : duration)));
        }

        IEnumerator Hide(float time)
        {
            yield return new WaitForSeconds(time);
            gameObject.SetActive(false);
        }
    }
}
