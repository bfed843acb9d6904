/*
 * One static status that counts experience, one point per AddExp.
 */
namespace Kd
{
    public class StageStatus
    {
        public static StageStatus Current { get; } = new StageStatus();

        public int Exp { get; private set; }

        public void AddExp() => Exp++;
    }
}
