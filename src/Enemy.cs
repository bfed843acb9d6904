/*
 * Base enemy run by a state machine built in Awake. Start enters Init, and each Update forwards to
 * the machine. Kill switches to Dead and tells KdSubject listeners, with this enemy as the data.
 * Revive and the end of a gun volley both go back to Idle.
 */
using Spine.Unity;
using UnityEngine;

namespace Kd
{
    public class Enemy : MonoBehaviour
    {
        [SerializeField] protected SkeletonAnimation skAnim;
        public Transform center;

        protected StateMachine fsm;

        /// <summary>
        /// Subclasses that override Awake must call this one, or fsm stays null and Start throws.
        /// </summary>
        protected virtual void Awake()
        {
            fsm = new StateMachine(this);
        }

        void Start() => fsm.ChangeState(EnemyStates.Init);
        void Update() => fsm.Update();

        public bool IsDead() => fsm.State == EnemyStates.Dead;

        public void Kill()
        {
            fsm.ChangeState(EnemyStates.Dead);
            // Listeners are notified after the state change, so IsDead is already true for them.
            KdSubject.Notify(new TargetEventData { eventType = EnemyEventType.Dead, data = this });
        }

        public void Revive() => fsm.ChangeState(EnemyStates.Idle);

        public Vector3 GetDamageDir()
        {
            // Flat unit vector from the player to this enemy; zero when both stand at the same x
            // and z.
            var dir = transform.position - SingletonMonoBehaviour<PlayingManager>.Inst.Player.transform.position;
            dir.y = 0;
            return dir.normalized;
        }

        // Attack reaction to the gun trigger this enemy holds.
        public void OnAttack(EnemyGunTrigger trigger) => skAnim.AnimationState.SetAnimation(1, "Shot", false);
        /// <summary>
        /// The end of a volley returns the enemy to Idle, whatever state it was in.
        /// </summary>
        public void OnAttackEnd(EnemyGunTrigger trigger) => fsm.ChangeState(EnemyStates.Idle);
    }
}
