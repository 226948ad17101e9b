/*
 * Runs the pause menu and reacts to menu-level events. Escape or the settings button opens the
 * pause panel, and time freezes after a short real-time delay. The resume button or the
 * back-to-menu event restores the time scale and hides the panel. isGamePaused blocks a second
 * open and lets the delayed coroutine skip freezing if a resume already happened. Other channels
 * toggle the settings button or quit the application.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    [Header("事件监听")]
    public VoidEventSO backToMenuEvent;
    public VoidEventSO exitGameEvent;

    [Header("事件 - 控制 Settings 按钮可见性")]
    public VoidEventSO showSettingsBtnEvent;
    public VoidEventSO hideSettingsBtnEvent;

    [Header("UI组件")]
    public GameObject pausePanel;
    public Button settingsBtn;
    public Button resumeBtn;

    private bool isGamePaused = false;

    private void Awake()
    {
        Cursor.visible = true;
        if (settingsBtn != null)
        {
            // Clearing runtime listeners first means a click reaches OpenPausePanel only once from
            // this script.
            settingsBtn.onClick.RemoveAllListeners();
            settingsBtn.onClick.AddListener(OpenPausePanel);
        }
        if (resumeBtn != null)
        {
            resumeBtn.onClick.RemoveAllListeners();
            resumeBtn.onClick.AddListener(ResumeGame);
        }
    }

    private void OnEnable()
    {
        backToMenuEvent.OnEventRaised += OnBackToMenu;
        exitGameEvent.OnEventRaised += ExitGame;
        
        // The settings-visibility channels are optional; the menu and exit channels are subscribed
        // without a null check.
        if (showSettingsBtnEvent != null)
            showSettingsBtnEvent.OnEventRaised += ShowSettingsBtn;

        if (hideSettingsBtnEvent != null)
            hideSettingsBtnEvent.OnEventRaised += HideSettingsBtn;
    }

    private void OnDisable()
    {
        backToMenuEvent.OnEventRaised -= OnBackToMenu;
        exitGameEvent.OnEventRaised -= ExitGame;

        if (showSettingsBtnEvent != null)
            showSettingsBtnEvent.OnEventRaised -= ShowSettingsBtn;
        
        if (hideSettingsBtnEvent != null)
            hideSettingsBtnEvent.OnEventRaised -= HideSettingsBtn;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !isGamePaused)
        {
            OpenPausePanel();
        }
    }

    private void OpenPausePanel()
    {
        if (isGamePaused) return;

        isGamePaused = true;
        pausePanel.SetActive(true);
        
        Debug.Log("⏸️ 已打开暂停菜单");
        
        // Time is frozen only after 0.05 s counted in real time, not at the moment the panel
        // opens.
        StartCoroutine(PauseAfterDelay(0.05f));
    }

    IEnumerator PauseAfterDelay(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        // A resume during the delay has already cleared isGamePaused, so time keeps running.
        if (isGamePaused) Time.timeScale = 0f;
    }

    public void ResumeGame()
    {
        Time.timeScale = 1f;
        pausePanel.SetActive(false);
        isGamePaused = false;
        Debug.Log("▶️ 已恢复游戏");
    }

    private void OnBackToMenu()
    {
        // Going back to the menu reuses ResumeGame, so timeScale returns to 1 and the panel is
        // hidden.
        ResumeGame();
        Debug.Log("🔙 回到主菜单");
    }

    private void ExitGame()
    {
        Debug.Log("✅ 退出游戏");
        // Application.Quit has no effect when running inside the Unity editor.
        Application.Quit();
    }
    
    private void ShowSettingsBtn()
    {
        if (settingsBtn != null)
        {
            settingsBtn.gameObject.SetActive(true);
        }
    }

    private void HideSettingsBtn()
    {
        if (settingsBtn != null)
        {
            settingsBtn.gameObject.SetActive(false);
        }
    }
}
