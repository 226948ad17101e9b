/*
 * Asset pairing a scene's SceneType with its Addressables reference.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu(menuName = "Game Scene/GameSceneSO")]
public class GameSceneSO : ScriptableObject
{
    public  SceneType sceneType;
    public AssetReference sceneReference; 
}
