/*
 * Plays the footstep clip as a one-shot whenever the SkeletonAnimation on this object fires a
 * Spine event whose name matches spineEventName. The handler is attached once at Start, and all
 * other event names are ignored.
 */
using UnityEngine;
using Spine.Unity;

public class SpineAudioHandler : MonoBehaviour
{
    [Header("Spine 事件名称")]
    public string spineEventName = "charu12"; // 可在 Inspector 设置

    [Header("音频组件")]
    public AudioSource audioSource;
    public AudioClip footstepClip;

    private void Start()
    {
        // 自动获取 SkeletonAnimation 组件
        var skeletonAnim = GetComponent<SkeletonAnimation>();
        if (skeletonAnim != null)
        {
            // 订阅 Spine 的动画事件
            skeletonAnim.AnimationState.Event += OnSpineEvent;
        }
        else
        {
            Debug.LogWarning("⚠️ 未找到 SkeletonAnimation 组件！");
        }
    }

    // Spine 动画事件触发时执行
    private void OnSpineEvent(Spine.TrackEntry trackEntry, Spine.Event e)
    {
        if (e.Data.Name == spineEventName)
        {
            // When audioSource is null, nothing plays.
            audioSource?.PlayOneShot(footstepClip);
        }
    }
}
