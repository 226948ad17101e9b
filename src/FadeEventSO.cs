/*
 * Asset event channel that broadcasts a fade request to subscribers; true asks for fade in, false
 * for fade out.
 */
using UnityEngine;
using UnityEngine.Events;

[CreateAssetMenu(menuName = "Event/FadeEventSO")]
public class FadeEventSO : ScriptableObject
{
    public UnityAction<bool> OnEventRaised;

    public void FadeIn()
    {
        RaiseEvent(true);
    }

    public void FadeOut()
    {
        RaiseEvent(false);
    }

    public void RaiseEvent(bool fadeIn)
    {
        OnEventRaised?.Invoke(fadeIn);
    }
}
