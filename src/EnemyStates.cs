/*
 * States the enemy state machine switches between; Idol uses Sing.
 */
namespace Kd
{
    public enum EnemyStates
    {
        Init,
        Idle,
        Shot,
        Dead,
        Sing,
    }
}
