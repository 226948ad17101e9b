// The start: a console program that plays Unity's part. It builds the start scene (one object with
// InitialLoad), hands the stand-in the builder of the "Persistent" scene, wired as its scene file
// would be, then reads commands, one a line, and runs 0.02 s frames. README.md lists the commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Fungus;
using Lean.Localization;
using Spine.Unity;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Each RunFrame advances time by this much, so "wait S" runs S / 0.02 frames, rounded: "wait
    /// 1" runs 50 frames and "wait 0.3" runs 15.
    /// </summary>
    private const float FrameSeconds = 0.02f;
    /// <summary>
    /// Every object Make created, keyed by name, for the commands and Show. A missing name throws
    /// KeyNotFoundException, which Main prints after a question mark.
    /// </summary>
    private static readonly Dictionary<string, GameObject> objects = new();
    /// <summary>
    /// Creation order, which BuildPersistentScene uses to activate the objects so that earlier ones
    /// get Awake and OnEnable first.
    /// </summary>
    private static readonly List<GameObject> made = new();
    private static readonly Dictionary<string, VoidEventSO> events = new();

    public static void Main()
    {
        Addressables.sceneBuilders["Persistent"] = BuildPersistentScene;
        var start = new GameObject("InitialLoad");
        // AddComponent on an active object runs Awake and OnEnable at once, so the object stays
        // switched off until persistentScene is set.
        start.SetActive(false);
        start.AddComponent<InitialLoad>().persistentScene = new AssetReference("Persistent");
        start.SetActive(true);
        // Start is only sent inside RunFrame, so one frame runs before the first command is read.
        PlayerLoop.RunFrame(FrameSeconds);

        while (!Application.quitRequested)
        {
            // The prompt is for a person typing. With piped input the line is echoed after the
            // prompt instead, so the output reads as a transcript.
            if (!Console.IsInputRedirected) Console.Write("> ");
            string line = Console.ReadLine();
            if (line == null) break;
            if (Console.IsInputRedirected) Console.WriteLine("> " + line);
            try
            {
                // Runs of spaces are dropped, so "  wait   1" gives the words wait and 1, and a
                // blank line gives no words.
                Execute(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }
            catch (Exception e)
            {
                Console.WriteLine("? " + e.Message);
            }
        }
    }

    private static void Execute(string[] words)
    {
        if (words.Length == 0) return;
        // This lookup comes before the switch, so until the Persistent scene is built every
        // command fails, even an unknown one.
        var player = objects["Player"];
        switch (words[0])
        {
            case "wait":
                float seconds = float.Parse(words[1], CultureInfo.InvariantCulture);
                // Stops early if a frame asks to quit, so Main ends without running the remaining
                // frames.
                for (int i = 0; i < Math.Round(seconds / FrameSeconds) && !Application.quitRequested; i++)
                    PlayerLoop.RunFrame(FrameSeconds);
                break;
            case "hold":
                // Replaces the whole held set. Every letter of the following words is one key,
                // case-insensitive, so "hold a d" and "hold AD" both hold A and D, and a bare
                // "hold" releases everything. Held keys stay down across frames until the next
                // hold.
                Input.held.Clear();
                Input.held.UnionWith(words.Skip(1).SelectMany(w => w).Select(c => Enum.Parse<KeyCode>(c.ToString(), true)));
                break;
            case "press":
                // Takes a whole key name, so Escape works here. RunFrame clears pressed at its
                // end, so GetKeyDown sees the key in exactly this one frame.
                Input.pressed.Add(Enum.Parse<KeyCode>(words[1], true));
                PlayerLoop.RunFrame(FrameSeconds);
                break;
            case "enter":
                // Pretends the player's collider touched the named object's trigger. The message
                // reaches every component on that object that has the method.
                objects[words[1]].SendMessage("OnTriggerEnter2D", player.GetComponent<Collider2D>());
                break;
            case "leave":
                objects[words[1]].SendMessage("OnTriggerExit2D", player.GetComponent<Collider2D>());
                break;
            case "click":
                objects[words[1]].GetComponent<Button>().onClick.Invoke();
                break;
            case "toggle":
                // What the toggle's onValueChanged is wired to in the scene.
                var toggle = objects[words[1]].GetComponent<Toggle>();
                // isOn is set before notifying the group, so the group turns only the other
                // toggles off. The controller then reads a group where this toggle alone is on.
                toggle.isOn = true;
                objects["Languages"].GetComponent<ToggleGroup>().NotifyToggleOn(toggle);
                objects["LanguageController"].GetComponent<LanguageController>().ToggleValueChanged(toggle);
                break;
            case "raise":
                // Only names wired through Event exist here. The scene-index and fade channels are
                // not in this table, so "raise" cannot reach them.
                events[words[1]].RaiseEvent();
                break;
            case "call":
                // Calls the method on every component of the object; a method that takes a
                // parameter gets null.
                objects[words[1]].SendMessage(words[2]);
                break;
            case "spine":
                // Plays the part of an animation reaching a keyed event: listeners on the player's
                // AnimationState.Event get an event with this name.
                player.GetComponent<SkeletonAnimation>().AnimationState.RaiseEvent(words[1]);
                break;
            case "show":
                Show();
                break;
            default:
                Console.WriteLine("? commands: wait S, hold KEYS, press KEY, enter OBJ, leave OBJ, click OBJ, "
                    + "toggle OBJ, raise EVENT, call OBJ METHOD, spine EVENT, show");
                break;
        }
    }

    private static string Shown(string name) => objects[name].activeSelf ? "shown" : "hidden";

    private static void Show()
    {
        var player = objects["Player"];
        var spine = player.GetComponent<SkeletonAnimation>();
        // Null when nothing is queued behind the current animation, which drops the "then" part
        // below.
        var queued = spine.AnimationState.queued;
        var statue = objects["Statue"];
        var fungus = objects["Flowchart"];
        var toggles = objects["Languages"].GetComponent<ToggleGroup>().GetComponentsInChildren<Toggle>();
        Console.WriteLine("scenes: " + string.Join(", ", Addressables.loadedScenes));
        Console.WriteLine("car number sign: " + (objects["NumberDisplay"].GetComponent<SpriteRenderer>().sprite?.name ?? "blank"));
        Console.WriteLine("fade: " + objects["FadeCanvas"].GetComponent<Animator>().GetBool("True"));
        // Facing comes from the sign of the skeleton's ScaleX: positive is right, zero or negative
        // is left.
        Console.WriteLine($"player: at {player.transform.position}, velocity {player.GetComponent<Rigidbody2D>().velocity}, "
            + $"animation {spine.AnimationState.current}{(queued == null ? "" : " then " + queued)}, "
            + $"facing {(spine.skeleton.ScaleX > 0 ? "right" : "left")}");
        Console.WriteLine("statue: " + (statue.activeSelf ? "facing " + (statue.transform.localScale.x > 0 ? "right" : "left") : "gone"));
        Console.WriteLine($"background x: {objects["Background"].transform.position.x:0.00}");
        Console.WriteLine($"pause panel: {Shown("PausePanel")}, timeScale {Time.timeScale}; settings button: {Shown("SettingsButton")}; poster: {Shown("Poster")}");
        Console.WriteLine($"chat zones: ChatZone {Shown("ChatZone")} (icon {Shown("ChatIcon")}), AutoChatZone {Shown("AutoChatZone")}");
        Console.WriteLine($"language: Lean {LeanLocalization.CurrentLanguage}, Fungus {fungus.GetComponent<Localization>().activeLanguage}; "
            + "toggle on: " + string.Join(", ", toggles.Where(t => t.isOn).Select(t => t.name)));
        // The cast needs metConductor to be registered as a BooleanVariable, as
        // BuildPersistentScene does.
        Console.WriteLine("story flag metConductor: " + ((BooleanVariable)fungus.GetComponent<Flowchart>().GetVariable("metConductor")).Value);
        Console.WriteLine("last sound: " + (objects["Audio"].GetComponent<AudioSource>().lastPlayed?.name ?? "none"));
    }

    /// <summary>Objects are made inactive, wired, then activated in the order made.</summary>
    private static GameObject Make(string name, Vector3 position = default)
    {
        var go = new GameObject(name);
        // Made inactive, so the AddComponent calls that follow do not run Awake and OnEnable
        // before the fields are wired.
        go.SetActive(false);
        go.transform.position = position;
        // A second Make with the same name replaces the table entry, while both objects stay in
        // made.
        objects[name] = go;
        made.Add(go);
        return go;
    }

    /// <summary>
    /// A repeated name returns the first instance. backToMenuEvent is wired to both
    /// TrainSceneManager and UIManager, so raising it reaches both.
    /// </summary>
    private static VoidEventSO Event(string name)
    {
        if (!events.TryGetValue(name, out var e))
        {
            events[name] = e = ScriptableObject.CreateInstance<VoidEventSO>();
            e.name = name;
        }
        return e;
    }

    private static List<AssetReference> Cars(params string[] names) => names.Select(n => new AssetReference(n)).ToList();

    private static void BuildPersistentScene()
    {
        // Shared by TrainSceneManager, GameStateManager and NumberDisplay. It is made without
        // Event, so it stays out of the raise table.
        var sceneIndex = ScriptableObject.CreateInstance<IntEventChannelSO>();
        var fade = ScriptableObject.CreateInstance<FadeEventSO>();
        // One source plays the footsteps and both chimes, so Show's "last sound" is whichever
        // played most recently.
        var audio = Make("Audio").AddComponent<AudioSource>();

        // The Flowchart and its Localization come first: chat zones, the button, the statue and the
        // language controller look for them in Awake.
        var fungus = Make("Flowchart");
        var flowchart = fungus.AddComponent<Flowchart>();
        fungus.AddComponent<Localization>();
        // These blocks have empty command lists, so executing one only logs its name.
        foreach (var block in new[] { "Chat", "AutoChat", "WinDialogue", "LoseDialogue" }) flowchart.blocks[block] = new();
        flowchart.variables["metConductor"] = new BooleanVariable();

        var player = Make("Player", new Vector3(0, -1, 0));
        player.tag = "Player";
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<Collider2D>();
        player.AddComponent<SkeletonAnimation>();
        var controller = player.AddComponent<PlayerSpineController>();
        controller.stopPlayerEvent = Event("stopPlayerEvent");
        controller.resumePlayerEvent = Event("resumePlayerEvent");
        var footsteps = player.AddComponent<SpineAudioHandler>();
        footsteps.audioSource = audio;
        footsteps.footstepClip = new AudioClip { name = "footstep" };
        player.AddComponent<DataDefinition>().persistentType = PersistentType.ReadWrite;
        player.SendMessage("OnValidate"); // as the editor did when the scene was saved

        // This is ButtonDialogue's only command: it plays wave on the player, with stand given as
        // the next animation.
        var wave = fungus.AddComponent<PlaySpineAnimation>();
        wave.spineObject = player;
        wave.animationName = "wave";
        wave.nextAnimationName = "stand";
        flowchart.blocks["ButtonDialogue"] = new() { wave };

        var train = Make("TrainSceneManager").AddComponent<TrainSceneManager>();
        train.normalCarScenes = Cars("NormalCar1", "NormalCar2", "NormalCar3");
        train.abnormalCarScenes = Cars("AbnormalCar1", "AbnormalCar2");
        train.arrivalCarScene = new AssetReference("ArrivalCar");
        train.menuScene = new AssetReference("Menu");
        train.fadeEvent = fade;
        train.sceneIndexEvent = sceneIndex;
        train.forceArrivalEvent = Event("forceArrivalEvent");
        train.newGameEvent = Event("newGameEvent");
        train.backToMenuEvent = Event("backToMenuEvent");
        train.resetToFirstCarEvent = Event("resetToFirstCarEvent");
        train.player = player.transform;
        train.firstCarPosition = new Vector3(-8, -1, 0);
        train.menuPosition = new Vector3(0, -1, 0);

        Make("GameStateManager").AddComponent<GameStateManager>().sceneIndexEvent = sceneIndex;
        Make("DataManager").AddComponent<DataManager>();

        var canvas = Make("FadeCanvas");
        var fader = canvas.AddComponent<FadeCanvas>();
        fader.fadeEvent = fade;
        fader.fadeImage = canvas.AddComponent<Image>();
        fader.animator = canvas.AddComponent<Animator>();

        foreach (var (name, direction) in new[] { ("ForwardDoor", TeleportTrigger.Direction.Forward), ("BackwardDoor", TeleportTrigger.Direction.Backward) })
        {
            var door = Make(name).AddComponent<TeleportTrigger>();
            door.triggerDirection = direction;
            door.playerTargetPosition = new Vector3(-8, -1, 0);
        }

        var sign = Make("NumberDisplay");
        sign.AddComponent<SpriteRenderer>();
        var display = sign.AddComponent<NumberDisplay>();
        // Enumerable.Range(0, 9) yields 0 to 8, giving nine sprites named "digit 0" to "digit 8".
        display.numberSprites = Enumerable.Range(0, 9).Select(i => new Sprite { name = "digit " + i }).ToArray();
        display.sceneIndexEvent = sceneIndex;

        // A single icon, given only to the zone that is not auto-triggered.
        var icon = Make("ChatIcon");
        foreach (var (name, block, auto) in new[] { ("ChatZone", "Chat", false), ("AutoChatZone", "AutoChat", true) })
        {
            var zone = Make(name);
            var sound = zone.AddComponent<AudioDefination>();
            sound.audioSource = audio;
            sound.audioClip = new AudioClip { name = "chime" };
            var chat = zone.AddComponent<TheFungsChat>();
            chat.chatName = block;
            chat.autoTrigger = auto;
            if (!auto) chat.interactionIcon = icon;
        }

        var button = Make("DialogueButton");
        button.AddComponent<Button>();
        button.AddComponent<ButtonFungusTrigger>().blockName = "ButtonDialogue";

        var flags = Make("FungusSaveManager").AddComponent<FungusSaveManager>();
        flags.flowchart = flowchart;
        flags.boolEntries = new() { new() { variableName = "metConductor", triggerUnlockEvent = Event("metConductorEvent") } };

        var group = Make("Languages").AddComponent<ToggleGroup>();
        // The toggles are made after the group and parented to it before activation, so the group
        // and Show find them among its children once active.
        foreach (var name in new[] { "EnglishToggle", "ChineseToggle", "JapaneseToggle" })
        {
            var toggle = Make(name);
            toggle.transform.SetParent(group.transform);
            toggle.AddComponent<Toggle>();
        }
        Make("LanguageController").AddComponent<LanguageController>().myToggleGroup = group;

        var statue = Make("Statue", new Vector3(6, -1, 0));
        statue.AddComponent<Collider2D>();
        statue.AddComponent<GodOfToiletController>().ToileGameStartEvent = Event("toiletGameStart");
        var judge = Make("GodOfToiletManager").AddComponent<GodOfToiletManager>();
        judge.winEvent = Event("winEvent");
        judge.loseEvent = Event("loseEvent");

        var ui = Make("UIManager").AddComponent<UIManager>();
        ui.backToMenuEvent = Event("backToMenuEvent");
        ui.exitGameEvent = Event("exitGameEvent");
        ui.showSettingsBtnEvent = Event("showSettingsBtnEvent");
        ui.hideSettingsBtnEvent = Event("hideSettingsBtnEvent");
        // Made like the rest but left inactive at the end, so the pause panel starts hidden.
        ui.pausePanel = Make("PausePanel");
        ui.settingsBtn = Make("SettingsButton").AddComponent<Button>();
        ui.resumeBtn = Make("ResumeButton").AddComponent<Button>();

        var visibility = Make("VisibilityController").AddComponent<VisibilityController>();
        visibility.targetObject = Make("Poster");
        visibility.showEvent = Event("showPosterEvent");
        visibility.hideEvent = Event("hidePosterEvent");

        Make("Background").AddComponent<BackgroundScroller>();

        // Activation goes in creation order. Each object's components get Awake and OnEnable now,
        // the Flowchart's first, and Start comes with the next RunFrame.
        foreach (var go in made.Where(go => go.name != "PausePanel")) go.SetActive(true);
    }
}
