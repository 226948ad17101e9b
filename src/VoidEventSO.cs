/*
 * Parameterless asset event channel; RaiseEvent calls every listener subscribed to OnEventRaised.
 */
using UnityEngine;
using UnityEngine.Events;
[CreateAssetMenu(menuName ="Event/VoidEventSO")]
public class VoidEventSO : ScriptableObject
{
    public UnityAction OnEventRaised;

    public void RaiseEvent()
    {
        OnEventRaised?.Invoke();
    }
}
