/*
 * A Fungus flowchart command that sets an animation on track 0 of a Spine skeleton and can queue a
 * second one after it. The flowchart then moves on at once, without waiting for either clip to
 * finish.
 */
using UnityEngine;
using Fungus;
using Spine.Unity;


[CommandInfo("Spine", "Play Spine Animation", "Plays a Spine animation on a SkeletonAnimation component")]
public class PlaySpineAnimation : Command
{
    [Tooltip("Spine GameObject with SkeletonAnimation component")]
    public GameObject spineObject;
    [Tooltip("First animation name to play")]
    public string animationName;
    [Tooltip("Loop first animation?")]
    public bool loop;
    [Tooltip("Second animation name to play after first")]
    public string nextAnimationName;
    [Tooltip("Loop second animation?")]
    public bool nextLoop;

    public override void OnEnter()
    {
        if (spineObject != null)
        {
            var skeletonAnim = spineObject.GetComponent<SkeletonAnimation>();
            if (skeletonAnim != null && !string.IsNullOrEmpty(animationName))
            {
                // 播放第一个动画
                skeletonAnim.AnimationState.SetAnimation(0, animationName, loop);

                // 如果指定了第二个动画，排队播放
                if (!string.IsNullOrEmpty(nextAnimationName))
                {
                    // With a delay of 0, the queued clip starts once the first clip has played its
                    // full duration, so a looping first clip is replaced at the end of its current
                    // cycle.
                    skeletonAnim.AnimationState.AddAnimation(0, nextAnimationName, nextLoop, 0f);
                }
            }
        }
        // Continue is reached on every path, so a missing object, component or animation name does
        // not stall the flowchart.
        Continue();
    }

    // 在 Inspector 中显示不同颜色
    public override Color GetButtonColor()
    {
        return new Color32(200, 100, 100, 255);
    }

    // 在 Flowchart 中显示摘要
    public override string GetSummary()
    {
        string summary = spineObject != null ? "Play " + animationName : "No Spine object selected";
        if (!string.IsNullOrEmpty(nextAnimationName))
        {
            summary += " → " + nextAnimationName;
        }
        return summary;
    }

}
