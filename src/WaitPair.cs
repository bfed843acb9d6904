using System;
using UnityEngine;

namespace Kd
{
    [Serializable]
    public class WaitPair
    {
        [SerializeField] float delay;
        [SerializeField] float cooldown;

        WaitForSeconds delayWait;
        WaitForSeconds cooldownWait;

        public WaitForSeconds DelayWait => delayWait ??= new WaitForSeconds(delay);
        public WaitForSeconds CooldownWait => cooldownWait ??= new WaitForSeconds(cooldown);
    }
}
