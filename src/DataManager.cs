/*
 * Holds the ISaveable list. Awake points the static instance at the latest DataManager to wake.
 * Objects remove themselves with UnRegisterSaveData, and RegisterSaveData skips one that is
 * already listed.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the ISaveable objects that registered themselves through ISaveable.RegisterSaveData.
/// </summary>
public class DataManager : MonoBehaviour
{
    public static DataManager instance;

    public List<ISaveable> saveableList = new List<ISaveable>();

    private void Awake()
    {
        instance = this;
    }

    public void RegisterSaveData(ISaveable saveable)
    {
        // 同一个对象只注册一次
        if (!saveableList.Contains(saveable))
        {
            saveableList.Add(saveable);
        }
    }

    public void UnRegisterSaveData(ISaveable saveable)
    {
        saveableList.Remove(saveable);
    }
}
