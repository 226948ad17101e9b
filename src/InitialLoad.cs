/*
 * On Awake, loads the Addressables persistent scene in Single mode, replacing open scenes and
 * activating it once loaded.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;
public class InitialLoad : MonoBehaviour
{
    // 加载持久化场景
    public AssetReference persistentScene;  // 持久化对象

    void Awake()
    {
        Addressables.LoadSceneAsync(persistentScene, LoadSceneMode.Single, true);
    }
}
