/*
 * Enemy that sings on a timer. Init goes straight to Idle, and Idle moves to Sing once fsm.tmpTime
 * reaches singInterval. Sing plays the Sing animation on track 0, raises SingCallback, and returns
 * to Idle when the animation completes.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Kd
{
    public class Idol : Enemy
    {
        [SerializeField] float singInterval;

        public event Action SingCallback;

        void Init_Enter() => fsm.ChangeState(EnemyStates.Idle);

        void Idle_Update()
        {
            if (fsm.tmpTime >= singInterval)
            {
                fsm.ChangeState(EnemyStates.Sing);
            }
        }

        IEnumerator Sing_Enter()
        {
            // The animation starts before the callback, so listeners already see it playing.
            var song = skAnim.AnimationState.SetAnimation(0, "Sing", false);
            SingCallback?.Invoke();
            yield return new WaitUntil(() => song.IsComplete);
            fsm.ChangeState(EnemyStates.Idle);
        }
    }
}
