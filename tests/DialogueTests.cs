/*
 * Exercises the Fungus side of the game: a command that plays Spine animations, trigger zones and
 * a button that run a named block, a manager that keeps Fungus booleans in ES3 saves, and the
 * language switcher that sets both LeanLocalization and Fungus. Flowcharts come from NewFlowchart,
 * so each block ends with a Recorder, and Runs reports how often a block got that far. Failure
 * paths are checked through the warning and error text captured in Log.
 */
using Fungus;
using Lean.Localization;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 10 to 14: the Spine command, chat zones, the dialogue button, story flags and language.</summary>
public class DialogueTests : SceneTest
{
    [Fact]
    public void SpineCommand_SetsTrackZero_QueuesTheNext_AndTheBlockGoesOn()
    {
        var target = Make<SkeletonAnimation>();
        var flowchart = NewFlowchart("Turn");
        var play = flowchart.gameObject.AddComponent<PlaySpineAnimation>();
        // Inserted at index 0 so the Recorder stays last, which is where Runs looks for it.
        flowchart.blocks["Turn"].Insert(0, play);
        play.spineObject = target.gameObject;
        play.animationName = "turn";
        play.nextAnimationName = "idle";

        flowchart.ExecuteBlock("Turn");
        Assert.Equal("turn", target.AnimationState.current);
        Assert.Equal("idle", target.AnimationState.queued);
        // A count of 1 shows the command continues the block on to its Recorder.
        Assert.Equal(1, Runs(flowchart, "Turn"));

        Assert.Equal("Play turn → idle", play.GetSummary());
        Assert.Equal(new Color(200 / 255f, 100 / 255f, 100 / 255f, 1), play.GetButtonColor());
        // With no Spine object the summary changes, and executing still reaches the Recorder, so
        // the command does not halt the block.
        play.spineObject = null;
        play.nextAnimationName = "";
        Assert.Equal("No Spine object selected", play.GetSummary());
        flowchart.ExecuteBlock("Turn");
        Assert.Equal(2, Runs(flowchart, "Turn"));
    }

    /// <summary>
    /// chatName is the block to run; a name that no flowchart holds logs an error as soon as the
    /// zone activates.
    /// </summary>
    private static GameObject ChatZone(string chatName, GameObject icon, AudioSource source, AudioClip clip, bool auto = false) =>
        Make("ChatZone", go =>
        {
            var sound = go.AddComponent<AudioDefination>();
            sound.audioSource = source;
            sound.audioClip = clip;
            var chat = go.AddComponent<TheFungsChat>();
            chat.chatName = chatName;
            chat.interactionIcon = icon;
            chat.autoTrigger = auto;
        });

    [Fact]
    public void ChatZone_ShowsTheIcon_EPlaysTheBlockAndSound_OneShotTurnsOffUntilRearmed()
    {
        var flowchart = NewFlowchart("Chat");
        var player = PlayerCollider();
        var icon = new GameObject("Icon");
        var source = new GameObject("Audio").AddComponent<AudioSource>();
        var clip = new AudioClip();
        var zone = ChatZone("Chat", icon, source, clip);
        // The zone hides the icon while it is activated, before any frame runs.
        Assert.False(icon.activeSelf);
        PlayerLoop.RunFrame(0.02f);

        zone.SendMessage("OnTriggerEnter2D", player);
        Assert.True(icon.activeSelf);
        // The E press counts because the player is inside; after the block runs, the icon is
        // hidden and the whole zone deactivates, so it fires once.
        Input.pressed.Add(KeyCode.E);
        PlayerLoop.RunFrame(0.02f);
        Assert.Equal(1, Runs(flowchart, "Chat"));
        Assert.Same(clip, source.lastPlayed);
        Assert.False(icon.activeSelf);
        Assert.False(zone.activeSelf);

        // CanChatOn reactivates the zone; leaving hides the icon, and an E press after leaving
        // does not run the block again.
        zone.GetComponent<TheFungsChat>().CanChatOn();
        Assert.True(zone.activeSelf);
        zone.SendMessage("OnTriggerEnter2D", player);
        Assert.True(icon.activeSelf);
        zone.SendMessage("OnTriggerExit2D", player);
        Assert.False(icon.activeSelf);
        Input.pressed.Add(KeyCode.E);
        PlayerLoop.RunFrame(0.02f);
        Assert.Equal(1, Runs(flowchart, "Chat"));
    }

    [Fact]
    public void ChatZone_AutoTriggerRunsOnEntry_ABlockNoFlowchartHoldsLogsAnError()
    {
        var flowchart = NewFlowchart("Chat");
        // With autoTrigger the block runs on entry with no key press, even with no icon, source or
        // clip wired.
        var zone = ChatZone("Chat", null, null, null, auto: true);
        zone.SendMessage("OnTriggerEnter2D", PlayerCollider());
        Assert.Equal(1, Runs(flowchart, "Chat"));

        ChatZone("Nowhere", null, null, null);
        Assert.Contains("Error: 未找到包含指定 block 的 Flowchart！", Log);
    }

    [Fact]
    public void Button_ClickRunsTheBlock_WarnsWithoutAFlowchart_ErrsWithoutAButton()
    {
        var flowchart = NewFlowchart("Talk");
        // The trigger is added after the Button so one is present when the object activates; the
        // last case leaves the Button out and gets the error.
        GameObject Button(string blockName) => Make("Button", go =>
        {
            go.AddComponent<Button>();
            go.AddComponent<ButtonFungusTrigger>().blockName = blockName;
        });
        Button("Talk").GetComponent<Button>().onClick.Invoke();
        Assert.Equal(1, Runs(flowchart, "Talk"));

        Button("Nowhere").GetComponent<Button>().onClick.Invoke();
        Assert.Contains("Warning: ⚠️ Flowchart 未包含 block：Nowhere", Log);

        Make<ButtonFungusTrigger>(b => b.blockName = "Talk");
        Assert.Contains("Error: ❌ 当前对象未挂载 Button 组件！", Log);
    }

    private static FungusSaveManager SaveManager(Flowchart flowchart, bool unlockAll, params FungusSaveManager.FungusBoolEntry[] entries) =>
        Make<FungusSaveManager>(m =>
        {
            m.flowchart = flowchart;
            m.alwaysUnlockAll = unlockAll;
            m.boolEntries = new(entries);
        });

    [Fact]
    public void StoryFlags_LoadOnStart_UnlockEventSetsAndSaves_SaveAll()
    {
        // Keys are FungusBool_ plus the variable name; met is saved true while its variable starts
        // false, so the load at start must flip it.
        ES3.Save("FungusBool_met", true);
        var unlock = NewEvent();
        var flowchart = NewFlowchart();
        BooleanVariable met = new(), seen = new() { Value = true }, key = new();
        flowchart.variables["met"] = met;
        flowchart.variables["seen"] = seen;
        flowchart.variables["key"] = key;
        var manager = SaveManager(flowchart, false,
            new() { variableName = "met" }, new() { variableName = "seen" },
            new() { variableName = "key", triggerUnlockEvent = unlock });
        PlayerLoop.RunFrame(0.02f);
        Assert.True(met.Value);
        Assert.True(seen.Value);
        // Start loads only saved values: seen keeps its own true, and key gets no save entry.
        Assert.False(ES3.KeyExists("FungusBool_key"));

        // The entry's unlock event sets its variable true and saves it at once.
        unlock.RaiseEvent();
        Assert.True(key.Value);
        Assert.True(ES3.Load<bool>("FungusBool_key"));

        seen.Value = false;
        // SaveAllBools writes the current values, false ones included.
        manager.SaveAllBools();
        Assert.False(ES3.Load<bool>("FungusBool_seen"));

        manager.UnlockBoolAndSave("nobody");
        Assert.Contains("Warning: ⚠️ 未找到变量项：nobody", Log);
    }

    [Fact]
    public void StoryFlags_AlwaysUnlockAll_UnknownVariablesWarn_NoFlowchartErrs()
    {
        // The saved false is overridden: with alwaysUnlockAll, met is set true and that true is
        // saved back.
        ES3.Save("FungusBool_met", false);
        var flowchart = NewFlowchart();
        var met = new BooleanVariable();
        flowchart.variables["met"] = met;
        SaveManager(flowchart, true, new() { variableName = "met" }, new() { variableName = "ghost" });
        PlayerLoop.RunFrame(0.02f);
        Assert.True(met.Value);
        Assert.True(ES3.Load<bool>("FungusBool_met"));
        Assert.Contains("Warning: ⚠️ 未找到布尔变量：ghost", Log);

        SaveManager(null, false);
        PlayerLoop.RunFrame(0.02f);
        Assert.Contains("Error: ❌ 未设置 Flowchart！", Log);
    }

    /// <summary>
    /// Builds three toggles in one group, with Japanese on, then the controller, and runs one frame
    /// so its start-up has applied a language.
    /// </summary>
    private LanguageController Languages(out Localization fungus, out Toggle english, out Toggle japanese)
    {
        fungus = Make<Localization>();
        var group = Make<ToggleGroup>();
        Toggle Child(string name, bool on) => Make(name, go =>
        {
            go.transform.SetParent(group.transform);
            go.AddComponent<Toggle>().isOn = on;
        }).GetComponent<Toggle>();
        english = Child("EnglishToggle", false);
        Child("ChineseToggle", false);
        japanese = Child("JapaneseToggle", true);
        var controller = Make<LanguageController>(l => l.myToggleGroup = group);
        PlayerLoop.RunFrame(0.02f);
        return controller;
    }

    [Fact]
    public void Language_DefaultsToJapanese_ATogglesLanguageIsAppliedAndSaved_UnknownSavesItsNameOnly()
    {
        var controller = Languages(out var fungus, out var english, out _);
        Assert.Equal("Japanese", LeanLocalization.CurrentLanguage);
        Assert.Equal("Japanese", fungus.activeLanguage);

        english.isOn = true;
        // Applying a toggle sets the same language in LeanLocalization and Fungus, and saves both
        // the language and the toggle's object name.
        controller.ToggleValueChanged(english);
        Assert.Equal("English", LeanLocalization.CurrentLanguage);
        Assert.Equal("English", fungus.activeLanguage);
        Assert.Equal("English", ES3.Load<string>("Language"));
        Assert.Equal("EnglishToggle", ES3.Load<string>("ToggleName"));

        controller.ChineseOn();
        Assert.Equal("Chinese", fungus.activeLanguage);
        Assert.Equal("ChineseToggle", ES3.Load<string>("ToggleName"));

        // A toggle name that maps to no language is still saved, while the saved and current
        // language stay Chinese.
        var other = Make("KlingonToggle", go => go.AddComponent<Toggle>().isOn = true).GetComponent<Toggle>();
        controller.ToggleValueChanged(other);
        Assert.Equal("KlingonToggle", ES3.Load<string>("ToggleName"));
        Assert.Equal("Chinese", ES3.Load<string>("Language"));
        Assert.Equal("Chinese", LeanLocalization.CurrentLanguage);
    }

    [Fact]
    public void Language_StartAppliesTheSavedLanguage_AndTurnsItsToggleOn()
    {
        // Saved values are read at start and win over the Japanese toggle that the helper turns
        // on.
        ES3.Save("Language", "English");
        ES3.Save("ToggleName", "EnglishToggle");
        Languages(out var fungus, out var english, out var japanese);
        Assert.Equal("English", LeanLocalization.CurrentLanguage);
        Assert.Equal("English", fungus.activeLanguage);
        Assert.True(english.isOn);
        Assert.False(japanese.isOn);
    }
}
