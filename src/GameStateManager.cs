/*
 * Tracks the car number, kept between 0 and 8, and stores it under one PlayerPrefs key. A correct
 * answer advances it by one and a wrong one resets it to 0; it is saved before the load request is
 * raised. Only loading at Start broadcasts the value on sceneIndexEvent.
 */
using UnityEngine;


public class GameStateManager : MonoBehaviour
{
    public int currentSceneIndex = 0;        // 当前车厢编号 (0 - 8)
    public IntEventChannelSO sceneIndexEvent;
    private const string SceneIndexKey = "SavedSceneIndex";

    void Start()
    {
        LoadSceneIndex();  // 游戏开始时自动加载编号
    }

    public void ProcessSceneTransition(bool isCorrect, GameSceneSO sceneToGo, Vector3 positionToGo, SceneLoadEventSO loadEvent)
    {
        if (isCorrect)
        {
            currentSceneIndex++;
            // At 8, a further correct answer leaves it at 8 instead of 9.
            if (currentSceneIndex > 8) currentSceneIndex = 8;
        }
        else
        {
            currentSceneIndex = 0;
        }

        SaveSceneIndex();
        loadEvent.RaiseLoadRequestEvent(sceneToGo, positionToGo, true);
    }

    public void StartNewGame()
    {
        currentSceneIndex = 0;
        SaveSceneIndex();
    }

    public void SaveSceneIndex()
    {
        PlayerPrefs.SetInt(SceneIndexKey, currentSceneIndex);
        PlayerPrefs.Save();
    }

    public void LoadSceneIndex()
    {
        if (PlayerPrefs.HasKey(SceneIndexKey))
        {
            currentSceneIndex = PlayerPrefs.GetInt(SceneIndexKey);
        }
        else
        {
            currentSceneIndex = 0;
        }
        sceneIndexEvent.RaiseEvent(currentSceneIndex);
    }
}
