/*
 * Logs a win or loss when the matching event asset is raised, listening only while enabled; both
 * events must be assigned, since no null check guards them.
 */
using UnityEngine;

public class GodOfToiletManager : MonoBehaviour
{
    public VoidEventSO winEvent;
    public VoidEventSO loseEvent;

    private void OnEnable()
    {
        winEvent.OnEventRaised += HandleWin;
        loseEvent.OnEventRaised += HandleLose;
    }

    private void OnDisable()
    {
        winEvent.OnEventRaised -= HandleWin;
        loseEvent.OnEventRaised -= HandleLose;
    }

    private void HandleWin()
    {
        Debug.Log("玩家胜利！");
    }

    private void HandleLose()
    {
        Debug.Log("玩家失败！");
    }
}
