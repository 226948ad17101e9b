/*
 * Shows or hides targetObject when the showEvent or hideEvent asset is raised, subscribing only
 * while this component is enabled.
 */
using UnityEngine;

public class VisibilityController : MonoBehaviour
{
    [Header("目标对象（可为任意 GameObject）")]
    public GameObject targetObject;

    [Header("事件监听")]
    public VoidEventSO showEvent;
    public VoidEventSO hideEvent;

    private void OnEnable()
    {
        // Either event may be left unassigned; its subscribe and unsubscribe are then skipped.
        if (showEvent != null)
            showEvent.OnEventRaised += ShowTarget;

        if (hideEvent != null)
            hideEvent.OnEventRaised += HideTarget;
    }

    private void OnDisable()
    {
        if (showEvent != null)
            showEvent.OnEventRaised -= ShowTarget;

        if (hideEvent != null)
            hideEvent.OnEventRaised -= HideTarget;
    }

    private void ShowTarget()
    {
        // A missing target only logs a warning instead of throwing.
        if (targetObject != null)
            targetObject.SetActive(true);
        else
            Debug.LogWarning("⚠️ 未指定 targetObject！");
    }

    private void HideTarget()
    {
        if (targetObject != null)
            targetObject.SetActive(false);
        else
            Debug.LogWarning("⚠️ 未指定 targetObject！");
    }
}
