// Plain stand-in for Spine's Unity runtime (Spine.Unity): advances the tracks each frame.
namespace Spine.Unity;

public class SkeletonAnimation : UnityEngine.MonoBehaviour
{
    public SkeletonData skeletonData;
    Skeleton skeletonInstance;
    AnimationState state;

    public Skeleton skeleton => skeletonInstance ??= new Skeleton(skeletonData);
    public AnimationState AnimationState => state ??= new AnimationState(skeletonData);

    void Update() => AnimationState.Update(UnityEngine.Time.deltaTime);
}
