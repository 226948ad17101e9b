/*
 * Runs the train loop by additively loading Addressable car scenes one at a time behind a fade.
 * Evaluate compares the player's abnormal-or-normal guess with the record for the current car. A
 * right guess loads the next car, or the arrival car from index 6 or when arrival is forced; a
 * wrong guess restarts from the first normal car. TransitionTo and ResetToFirst share
 * isTransitioning, so a transition requested while one is running is dropped. Event channels start
 * a new game, return to the menu, force arrival or reset, and each car change raises
 * sceneIndexEvent with the new index.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Collections;

public class TrainSceneManager : MonoBehaviour
{
    [Header("车厢场景资产 (Addressable)")]
    public List<AssetReference> normalCarScenes;
    public List<AssetReference> abnormalCarScenes;
    public AssetReference arrivalCarScene;
    public AssetReference menuScene;

    private int currentIndex;
    /// <summary>
    /// Handles of scenes loaded through LoadCar, in load order; TransitionTo unloads the last one,
    /// the current car, before loading the next.
    /// </summary>
    private readonly List<AsyncOperationHandle<SceneInstance>> loadedHandles = new();
    /// <summary>
    /// Indexed by currentIndex: entry i records whether car i was abnormal, and Evaluate reads it
    /// to grade the guess.
    /// </summary>
    private readonly List<bool> carIsAbnormal = new();

    // 记录已使用的场景，避免重复抽取（直到用完所有场景）
    private readonly HashSet<AssetReference> usedNormalScenes = new();
    private readonly HashSet<AssetReference> usedAbnormalScenes = new();

    [Header("控制")]
    public FadeEventSO fadeEvent;
    public IntEventChannelSO sceneIndexEvent;
    public VoidEventSO forceArrivalEvent;
    public VoidEventSO newGameEvent;
    public VoidEventSO backToMenuEvent;
    public VoidEventSO resetToFirstCarEvent;

    [Header("玩家移动 (可选)")]
    public Transform player;
    public Vector3 firstCarPosition;
    public Vector3 menuPosition;

    // 记录是否由特定事件设置了强制下一辆为到达车厢
    private bool forceArrivalNext = false;

    public float fadeDuration = 0.6f;
    /// <summary>
    /// Set for the whole of a TransitionTo or ResetToFirst run; Evaluate and both coroutines return
    /// early while it is set.
    /// </summary>
    private bool isTransitioning = false;

    void OnEnable()
    {
        if (forceArrivalEvent) forceArrivalEvent.OnEventRaised += OnForceArrival;
        if (newGameEvent) newGameEvent.OnEventRaised += StartNewGame;
        if (backToMenuEvent) backToMenuEvent.OnEventRaised += ReturnToMenu;
        if (resetToFirstCarEvent) resetToFirstCarEvent.OnEventRaised += OnResetToFirstCar;
    }

    void OnDisable()
    {
        if (forceArrivalEvent) forceArrivalEvent.OnEventRaised -= OnForceArrival;
        if (newGameEvent) newGameEvent.OnEventRaised -= StartNewGame;
        if (backToMenuEvent) backToMenuEvent.OnEventRaised -= ReturnToMenu;
        if (resetToFirstCarEvent) resetToFirstCarEvent.OnEventRaised -= OnResetToFirstCar;
    }

    void OnForceArrival()
    {
        forceArrivalNext = true;
    }

    void OnResetToFirstCar()
    {
        StartCoroutine(ResetToFirst(firstCarPosition));
    }

    void Start()
    {
        StartCoroutine(LoadMenu());
    }

    void StartNewGame()
    {
        if (normalCarScenes.Count > 0)
        {
            StartCoroutine(DelayedStartGame(firstCarPosition));
        }
        else
        {
            Debug.LogError("❌ 没有配置普通车厢");
        }
    }

    /// <summary>
    /// The fade starts here, so ResetToFirst is told not to fade again; with fadeDuration 0.6, the
    /// screen is black for about 1.6 s before the unload begins.
    /// </summary>
    IEnumerator DelayedStartGame(Vector3 startPos)
    {
        // 1. 先黑屏
        yield return BeginFade();
        
        // 等1秒再进入第一节车厢
        yield return new WaitForSeconds(1f);
        
        // 2. 再进入首节车厢
        yield return ResetToFirst(startPos, false);
    }

    void ReturnToMenu()
    {
        // Passing true for clearHistory makes TransitionTo unload every scene and reset the index,
        // the usage records and the abnormal list before it shows the menu.
        StartCoroutine(TransitionTo(menuScene, false, menuPosition, true));
    }

    IEnumerator LoadMenu()
    {
        yield return UnloadAll();
        if (menuScene != null)
        {
            yield return LoadCar(menuScene, false);
            if (player) player.position = menuPosition;
        }
    }

    public void Evaluate(bool playerThinksAbnormal, Vector3 nextPos)
    {
        if (isTransitioning)
            return;

        bool actual = carIsAbnormal[currentIndex];
        // A matching guess advances. For example, with carIsAbnormal = [false, true] and
        // currentIndex 1, guessing abnormal moves on and guessing normal restarts.
        if (playerThinksAbnormal == actual)
        {
            // 如果已经到达第7节车厢（currentIndex == 6）或者被强制到达车厢，则进入到达车厢
            if (currentIndex == 6 || forceArrivalNext)
            {
                forceArrivalNext = false;
                StartCoroutine(TransitionTo(arrivalCarScene, false, nextPos));
            }
            else
            {
                // 继续生成车厢，本次随机决定是否为异常车厢（70%概率异常）
                bool isAbnormal = Random.value < 0.7f;
                List<AssetReference> sourceList = isAbnormal ? abnormalCarScenes : normalCarScenes;
                HashSet<AssetReference> usedSet = isAbnormal ? usedAbnormalScenes : usedNormalScenes;

                // 如果所有已配置的场景都被使用过，则切换到另一类型重新开始轮回
                if (usedSet.Count >= sourceList.Count)
                {
                    isAbnormal = !isAbnormal;
                    sourceList = isAbnormal ? abnormalCarScenes : normalCarScenes;
                    usedSet = isAbnormal ? usedAbnormalScenes : usedNormalScenes;
                }

                AssetReference chosenRef = null;
                List<AssetReference> available = new List<AssetReference>();
                foreach (var scene in sourceList)
                {
                    if (!usedSet.Contains(scene))
                    {
                        available.Add(scene);
                    }
                }

                if (available.Count > 0)
                {
                    chosenRef = available[Random.Range(0, available.Count)];
                    usedSet.Add(chosenRef);
                }
                else if (sourceList.Count > 0)
                {
                    // 所有场景已使用过，清空记录并允许重复使用
                    usedSet.Clear();
                    chosenRef = sourceList[Random.Range(0, sourceList.Count)];
                    usedSet.Add(chosenRef);
                    Debug.LogWarning("⚠️ 所有车厢已用完，重新开始重复使用");
                }

                // chosenRef is still null only when the selected list is empty, and then no
                // transition starts.
                if (chosenRef != null)
                {
                    StartCoroutine(TransitionTo(chosenRef, isAbnormal, nextPos));
                }
            }
        }
        else
        {
            StartCoroutine(ResetToFirst(nextPos));
        }
    }

    IEnumerator TransitionTo(AssetReference sceneRef, bool isAbnormal, Vector3 newPos, bool clearHistory = false)
    {
        if (isTransitioning) yield break;
        isTransitioning = true;

        yield return BeginFade();

        // Normally only the newest scene is unloaded; a cleared history, or an empty handle list,
        // unloads every handle instead, which also empties carIsAbnormal.
        if (!clearHistory && loadedHandles.Count > 0)
        {
            yield return UnloadHandle(loadedHandles[^1]);
        }
        else
        {
            yield return UnloadAll();
        }

        yield return LoadCar(sceneRef, isAbnormal);

        if (!clearHistory)
        {
            currentIndex++;
            carIsAbnormal.Add(isAbnormal);
            sceneIndexEvent?.RaiseEvent(currentIndex);
        }
        else
        {
            currentIndex = 0;
            carIsAbnormal.Clear();
            // 回到菜单时重置使用记录
            usedNormalScenes.Clear();
            usedAbnormalScenes.Clear();
            sceneIndexEvent?.RaiseEvent(currentIndex);
        }

        // The player is moved while the screen is still black, before EndFade lifts it.
        if (player) player.position = newPos;
        yield return EndFade();
        isTransitioning = false;
    }

    /// <summary>
    /// Wrong answers and new games both land here: everything is unloaded and the first configured
    /// normal car is always loaded as car 0. The screen fades to black first unless the caller
    /// already did.
    /// </summary>
    IEnumerator ResetToFirst(Vector3 pos, bool fade = true)
    {
        if (isTransitioning) yield break;
        isTransitioning = true;

        if (fade) yield return BeginFade();

        yield return UnloadAll();

        // 安全检查：如果没有配置普通车厢，直接退出
        if (normalCarScenes.Count == 0)
        {
            isTransitioning = false;
            yield break;
        }

        // 重置使用记录（因为是新开始轮回）
        usedNormalScenes.Clear();
        usedAbnormalScenes.Clear();

        // 选择第一节普通车厢
        var sceneRef = normalCarScenes[0];
        // Marking it as used keeps later random picks from repeating the first car until the
        // normal pool is exhausted.
        usedNormalScenes.Add(sceneRef);

        yield return LoadCar(sceneRef, false);

        currentIndex = 0;
        carIsAbnormal.Clear();
        carIsAbnormal.Add(false);
        sceneIndexEvent?.RaiseEvent(currentIndex);

        if (player) player.position = pos;
        yield return EndFade();
        isTransitioning = false;
    }

    IEnumerator LoadCar(AssetReference sceneRef, bool isAbnormal)
    {
        if (sceneRef == null)
        {
            Debug.LogError("sceneRef 为空");
            yield break;
        }

        // Loads additively so the manager's own scene stays loaded; activateOnLoad true and
        // priority 100 let Addressables activate the scene as soon as it finishes.
        var op = sceneRef.LoadSceneAsync(LoadSceneMode.Additive, true, 100);
        loadedHandles.Add(op);
        
        while (!op.IsDone)
        {
            yield return null;
        }
    }

    IEnumerator UnloadHandle(AsyncOperationHandle<SceneInstance> handle)
    {
        // Only valid handles that loaded successfully are unloaded; all others are passed over
        // without waiting.
        if (handle.IsValid() && handle.Status == AsyncOperationStatus.Succeeded)
        {
            var op = Addressables.UnloadSceneAsync(handle, true);
            while (!op.IsDone) yield return null;
        }
    }

    IEnumerator UnloadAll()
    {
        foreach (var handle in loadedHandles)
        {
            yield return UnloadHandle(handle);
        }
        loadedHandles.Clear();
        // carIsAbnormal is cleared along with the scenes, so a caller that keeps playing must
        // refill it, as ResetToFirst does.
        carIsAbnormal.Clear();
    }

    IEnumerator BeginFade()
    {
        fadeEvent?.RaiseEvent(true);
        // The wait gives the fade listener fadeDuration seconds to cover the screen before any
        // scene changes.
        yield return new WaitForSeconds(fadeDuration);
    }

    IEnumerator EndFade()
    {
        fadeEvent?.RaiseEvent(false);
        // EndFade only signals the fade-in and does not wait for it, so isTransitioning clears
        // while the screen is still brightening.
        yield break;
    }
}
