/*
 * Asset event channel requesting a scene load: the target GameSceneSO, the position to move to,
 * and whether to fade the screen.
 */
using UnityEngine;
using UnityEngine.Events;

[CreateAssetMenu(menuName = "Event/SceneLoadEventSO")]
public class SceneLoadEventSO : ScriptableObject
{
    public UnityAction<GameSceneSO, Vector3,bool> LoadRequestEvent;
    public void RaiseLoadRequestEvent(GameSceneSO locationToLoad, Vector3 posToGo,bool fadeScreen)
    {
        LoadRequestEvent?.Invoke(locationToLoad, posToGo, fadeScreen);
    }
}
