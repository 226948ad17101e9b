/*
 * Covers the pause menu, the show and hide controller, save identity and registration, and the
 * audio event channel. Each test wires components to fresh event channels, raises them or clicks
 * buttons, then reads object activity, Time.timeScale, the quit flag or logged warnings.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 16, 17, 19 and 20: the pause menu, show and hide, save identity and the audio channel.</summary>
public class MenuTests : SceneTest
{
    [Fact]
    public void PauseMenu_OpensAndStopsTimeAfterRealDelay_Resumes_ShowsHidesSettings_Quits()
    {
        VoidEventSO exit = NewEvent(), show = NewEvent(), hide = NewEvent();
        var panel = new GameObject("PausePanel");
        panel.SetActive(false);
        var settings = new GameObject("Settings").AddComponent<Button>();
        var resume = new GameObject("Resume").AddComponent<Button>();
        Make<UIManager>(ui =>
        {
            ui.backToMenuEvent = NewEvent();
            ui.exitGameEvent = exit;
            ui.showSettingsBtnEvent = show;
            ui.hideSettingsBtnEvent = hide;
            ui.pausePanel = panel;
            ui.settingsBtn = settings;
            ui.resumeBtn = resume;
        });
        PlayerLoop.RunFrame(0.02f);

        settings.onClick.Invoke();
        Assert.True(panel.activeSelf);
        // Time stops only after a short delay: two 0.02 s frames leave timeScale at 1, and a third
        // sets it to 0.
        Run(0.04f);
        Assert.Equal(1, Time.timeScale);
        Run(0.02f);
        Assert.Equal(0, Time.timeScale);

        resume.onClick.Invoke();
        Assert.Equal(1, Time.timeScale);
        Assert.False(panel.activeSelf);

        // An Escape press during the frames reopens the panel and stops time, as the settings
        // button did.
        Input.pressed.Add(KeyCode.Escape);
        Run(0.1f);
        Assert.True(panel.activeSelf);
        Assert.Equal(0, Time.timeScale);

        hide.RaiseEvent();
        // The hide and show events toggle the settings button's own object.
        Assert.False(settings.gameObject.activeSelf);
        show.RaiseEvent();
        Assert.True(settings.gameObject.activeSelf);

        exit.RaiseEvent();
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void Visibility_ShowsAndHidesTheTarget_WarnsWithoutOne()
    {
        VoidEventSO show = NewEvent(), hide = NewEvent();
        var target = new GameObject("Poster");
        var controller = Make<VisibilityController>(v =>
        {
            v.targetObject = target;
            v.showEvent = show;
            v.hideEvent = hide;
        });
        hide.RaiseEvent();
        Assert.False(target.activeSelf);
        show.RaiseEvent();
        Assert.True(target.activeSelf);

        controller.targetObject = null;
        hide.RaiseEvent();
        Assert.Contains("Warning: ⚠️ 未指定 targetObject！", Log);
    }

    private class Saveable : ISaveable
    {
        /// <summary>
        /// A stub used only for registration; its ID is null and its data methods do nothing.
        /// </summary>
        public DataDefinition GetDataID() => null;
        public void GetSaveData(Data data) { }
        public void LoadData(Data data) { }
    }

    [Fact]
    public void SaveIdentity_GuidForReadWriteOnly_RegistrationOnce_VectorRoundTrip()
    {
        var definition = Make<DataDefinition>(d => d.persistentType = PersistentType.ReadWrite);
        // Sent twice to show a ReadWrite definition gets a GUID once and keeps it; DoNotPersist
        // then clears the ID to an empty string.
        definition.gameObject.SendMessage("OnValidate");
        Assert.True(Guid.TryParse(definition.ID, out _));
        var id = definition.ID;
        definition.gameObject.SendMessage("OnValidate");
        Assert.Equal(id, definition.ID);
        definition.persistentType = PersistentType.DoNotPersist;
        definition.gameObject.SendMessage("OnValidate");
        Assert.Equal("", definition.ID);

        Make<DataManager>();
        ISaveable saveable = new Saveable();
        saveable.RegisterSaveData();
        saveable.RegisterSaveData();
        // Registering the same object twice leaves a single entry, and one unregister empties the
        // list.
        Assert.Same(saveable, Assert.Single(DataManager.instance.saveableList));
        saveable.UnRegisterSaveData();
        Assert.Empty(DataManager.instance.saveableList);

        var position = new Vector3(1.5f, -2, 3);
        Assert.Equal(position, new SerializeVector3(position).ToVector3());
    }

    [Fact]
    public void AudioChannel_HandsTheClipToListeners()
    {
        var channel = ScriptableObject.CreateInstance<PlayAudioEventSO>();
        // Raising with no listener must not throw; only the listener added afterwards gets the
        // second clip.
        channel.RaiseEvent(new AudioClip());
        AudioClip heard = null;
        channel.OnEventRaised += clip => heard = clip;
        var sound = new AudioClip();
        channel.RaiseEvent(sound);
        Assert.Same(sound, heard);
    }
}
