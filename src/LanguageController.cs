/*
 * Restores and switches the game language across Lean Localization and each Localization component
 * in the loaded scenes, keeping the choice in ES3. At Start it reads the saved language, Japanese
 * when none is stored, applies it, and turns on the Toggle whose name matches the saved toggle
 * name. EnglishOn, ChineseOn and JapaneseOn each save the language, apply it and save their toggle
 * name; ToggleValueChanged routes a toggle that turns on to the matching method by its GameObject
 * name.
 */
using UnityEngine;
using Fungus;
using Lean.Localization;
using UnityEngine.UI;

public class LanguageController : MonoBehaviour
{
    public Localization[] localizations;
    public ToggleGroup myToggleGroup; // 拖入你的 ToggleGroup
    public string Language;

    private void Awake()
    {
        // Collected once here; Localization components that appear later are not updated by
        // SetLanguage.
        localizations = FindObjectsOfType<Localization>();
        if (localizations == null || localizations.Length == 0)
        {
            Debug.LogError("No Localization component found in the active scenes.");
        }
    }

    private void Start()
    {
        // Language has to be loaded first, because SetLanguage refuses an empty value.
        LoadLanguage();
        SetLanguage();

        // 加载最后记录的 Toggle 名
        string savedToggleName = LoadToggleState();

        // 钩入 ToggleGroup 的所有 Toggle
        var toggles = myToggleGroup.GetComponentsInChildren<Toggle>();

        foreach (var toggle in toggles)
        {
            // Matching uses the toggle's GameObject name, so names must stay EnglishToggle,
            // ChineseToggle or JapaneseToggle for the saved state to be restored.
            if (toggle.name == savedToggleName)
            {
                toggle.isOn = true;
                myToggleGroup.NotifyToggleOn(toggle, true); // 强制通知 ToggleGroup 更新
            }
        }
    }

    // 当游戏运行时读取存储的语言
    private void LoadLanguage()
    {
        if (ES3.KeyExists("Language"))
        {
            Language = ES3.Load<string>("Language");
        }
        else
        {
            Language = "Japanese"; // 默认语言
        }
    }

    // 当游戏运行时保存最新语言选择
    private void SaveLanguage()
    {
        ES3.Save("Language", Language);
    }

    public void SetLanguage()
    {
        if (string.IsNullOrEmpty(Language))
        {
            Debug.LogError("Language is null or empty.");
            return;
        }

        Debug.Log("Setting language to: " + Language);

        // 基本语言设置 
        LeanLocalization.SetCurrentLanguageAll(Language);

        foreach (Localization localization in localizations)
        {
            if (localization == null)
            {
                Debug.LogError("Localization component is null.");
                continue;
            }

            localization.SetActiveLanguage(Language);
        }
    }


    public void EnglishOn()
    {
        Language = "English";
        SaveLanguage();
        SetLanguage();
        SaveToggleState("EnglishToggle");
    }

    public void ChineseOn()
    {
        Language = "Chinese";
        SaveLanguage();
        SetLanguage();
        SaveToggleState("ChineseToggle");
    }

    public void JapaneseOn()
    {
        Language = "Japanese";
        SaveLanguage();
        SetLanguage();
        SaveToggleState("JapaneseToggle");
    }


    // 保存切换状态
    public void SaveToggleState(string toggleName)
    {
        ES3.Save("ToggleName", toggleName);
    }

    // 加载切换状态
    public string LoadToggleState()
    {
        if (ES3.KeyExists("ToggleName"))
        {
            return ES3.Load<string>("ToggleName");
        }
        return ""; // 返回默认值
    }


    public void ToggleValueChanged(Toggle changedToggle)
    {
        if (changedToggle.isOn)
        {
            string toggleName = changedToggle.name;
            // For the three known names the called method saves the same name again; any other
            // name is saved here alone and leaves the language unchanged.
            SaveToggleState(toggleName);

            switch (toggleName)
            {
                case "EnglishToggle":
                    EnglishOn();
                    break;
                case "ChineseToggle":
                    ChineseOn();
                    break;
                case "JapaneseToggle":
                    JapaneseOn();
                    break;
                default:
                    break;
            }
        }
    }


}
