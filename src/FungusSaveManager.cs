/*
 * Persists a chosen set of Fungus boolean variables through ES3, each under the key FungusBool_
 * plus the variable name. While enabled, every entry with an event asset has a handler on that
 * event, so raising it sets the variable true and saves it at once. At Start it either forces all
 * listed variables true and saves them, when alwaysUnlockAll is set, or copies saved values back
 * into the Flowchart. Entries with an empty name, or whose variable is not a BooleanVariable in
 * the Flowchart, are skipped with a warning.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Fungus;

public class FungusSaveManager : MonoBehaviour
{
    [Header("统一绑定的 Flowchart")]
    public Flowchart flowchart;

    [Header("要保存的 Fungus 布尔变量列表")]
    public List<FungusBoolEntry> boolEntries;

    [Header("调试选项")]
    public bool alwaysUnlockAll = false;  // Inspector 中勾选即可强制解锁所有变量

    private const string SavePrefix = "FungusBool_";

    /// <summary>
    /// Holds each subscribed lambda so OnDisable can remove the exact same delegate instance; a
    /// newly built lambda would not match.
    /// </summary>
    private readonly Dictionary<FungusBoolEntry, UnityAction> unlockHandlers = new Dictionary<FungusBoolEntry, UnityAction>();

    [System.Serializable]
    public class FungusBoolEntry
    {
        public string variableName;
        [Tooltip("触发解锁的请求事件（外部 RaiseEvent）")]
        public VoidEventSO triggerUnlockEvent;
    }

    private void OnEnable()
    {
        foreach (var entry in boolEntries)
        {
            if (entry.triggerUnlockEvent != null)
            {
                // The handler captures the name as it stands when the subscription is made.
                string capturedName = entry.variableName;
                UnityAction handler = () =>
                {
                    UnlockBoolAndSave(capturedName);
                };
                unlockHandlers[entry] = handler;
                entry.triggerUnlockEvent.OnEventRaised += handler;
            }
        }
    }

    private void OnDisable()
    {
        foreach (var entry in boolEntries)
        {
            if (entry.triggerUnlockEvent != null && unlockHandlers.TryGetValue(entry, out UnityAction handler))
            {
                entry.triggerUnlockEvent.OnEventRaised -= handler;
            }
        }
        // Cleared so the next OnEnable starts from an empty map.
        unlockHandlers.Clear();
    }



    private void Start()
    {
        

        // The public methods below use flowchart without a null check, so they need it assigned
        // before they are called.
        if (flowchart == null)
        {
            Debug.LogError("❌ 未设置 Flowchart！");
            return;
        }

        if (alwaysUnlockAll)
        {
            Debug.Log("🚩 alwaysUnlockAll 已启用，自动解锁全部变量");
            UnlockAllAndSave();
        }
        else
        {
            LoadAllBools();
        }
    }

    public void SaveAllBools()
    {
        foreach (var entry in boolEntries)
        {
            if (string.IsNullOrEmpty(entry.variableName)) continue;

            var fungusVar = flowchart.GetVariable(entry.variableName) as BooleanVariable;
            if (fungusVar == null)
            {
                Debug.LogWarning($"⚠️ 未找到布尔变量：{entry.variableName}");
                continue;
            }

            bool value = fungusVar.Value;
            // Saves the current value, true or false, so a later LoadAllBools restores it.
            ES3.Save(SavePrefix + entry.variableName, value);
            Debug.Log($"💾 已保存：{entry.variableName} = {value}");
        }
    }

    public void LoadAllBools()
    {
        foreach (var entry in boolEntries)
        {
            if (string.IsNullOrEmpty(entry.variableName)) continue;

            var fungusVar = flowchart.GetVariable(entry.variableName) as BooleanVariable;
            if (fungusVar == null)
            {
                Debug.LogWarning($"⚠️ 未找到布尔变量：{entry.variableName}");
                continue;
            }

            string key = SavePrefix + entry.variableName;
            // Variables with no saved key keep whatever value the Flowchart already holds.
            if (ES3.KeyExists(key))
            {
                bool value = ES3.Load<bool>(key);
                fungusVar.Value = value;
                Debug.Log($"✅ 载入：{entry.variableName} = {value}");
            }
            else
            {
                Debug.Log($"🔸 存档中无记录：{entry.variableName}");
            }
        }
    }

    public void UnlockBoolAndSave(string variableName)
    {
        Debug.Log($"🔔 调用了 UnlockBoolAndSave({variableName})");

        // Only names listed in boolEntries can be unlocked; Find returns the first match, or null
        // when none matches.
        var entry = boolEntries.Find(e => e.variableName == variableName);
        if (entry == null)
        {
            Debug.LogWarning($"⚠️ 未找到变量项：{variableName}");
            return;
        }

        var fungusVar = flowchart.GetVariable(variableName) as BooleanVariable;
        if (fungusVar == null)
        {
            Debug.LogWarning($"⚠️ Flowchart 中未找到变量：{variableName}");
            return;
        }

        // Memory and save are set together; unlocking only ever writes true, and a false reaches
        // the save only through SaveAllBools.
        fungusVar.Value = true;
        ES3.Save(SavePrefix + variableName, true);
        Debug.Log($"🔓 解锁变量并存档：{variableName} = true");
    }

    public void UnlockAllAndSave()
    {
        // Same skipping rules as SaveAllBools, but every valid variable is set true and saved
        // whatever its current value.
        foreach (var entry in boolEntries)
        {
            if (string.IsNullOrEmpty(entry.variableName)) continue;

            var fungusVar = flowchart.GetVariable(entry.variableName) as BooleanVariable;
            if (fungusVar == null)
            {
                Debug.LogWarning($"⚠️ 未找到布尔变量：{entry.variableName}");
                continue;
            }

            fungusVar.Value = true;
            ES3.Save(SavePrefix + entry.variableName, true);
            Debug.Log($"🔓 已强制解锁：{entry.variableName} = true");
        }
    }
}
