/*
 * Checks the train flow: the persistent scene loads, a new game fades and loads the first car,
 * each answer at a door loads either the next car or the first again, and after car six the
 * arrival car comes. BuildTrain wires one TrainSceneManager to the event channels held as fields,
 * and the car numbers and fade flags they raise are recorded in the numbers and fades lists. Scene
 * loads go through the stubbed Addressables list that Loaded reads. The number sign and the saved
 * game state share the same number channel.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

/// <summary>Jobs 1 to 6: the start, the cars, the doors, the menu, the car number and its save.</summary>
public class TrainTests : SceneTest
{
    private readonly VoidEventSO newGame = NewEvent(), backToMenu = NewEvent(), reset = NewEvent(), forceArrival = NewEvent();
    private readonly IntEventChannelSO number = ScriptableObject.CreateInstance<IntEventChannelSO>();
    private readonly FadeEventSO fade = ScriptableObject.CreateInstance<FadeEventSO>();
    /// <summary>
    /// Every raised car number and fade flag is kept in order, so tests can assert whole sequences.
    /// </summary>
    private readonly List<int> numbers = new();
    private readonly List<bool> fades = new();
    private readonly Vector3 firstCarPosition = new(-8, 0, 0), menuPosition = new(0, 3, 0);
    private Collider2D player;
    private TrainSceneManager train;

    public TrainTests()
    {
        number.OnEventRaised += numbers.Add;
        fade.OnEventRaised += fades.Add;
    }

    /// <summary>
    /// Single also asserts that exactly one scene is loaded at each read.
    /// </summary>
    private static string Loaded => Addressables.loadedScenes.Single();

    private static List<AssetReference> Cars(params string[] names) => names.Select(n => new AssetReference(n)).ToList();

    private void BuildTrain(List<AssetReference> normal = null, List<AssetReference> abnormal = null)
    {
        player = PlayerCollider();
        train = Make<TrainSceneManager>(t =>
        {
            // By default there are three normal cars and two abnormal ones; names starting with A
            // mark the abnormal cars for AnswerRight.
            t.normalCarScenes = normal ?? Cars("N0", "N1", "N2");
            t.abnormalCarScenes = abnormal ?? Cars("A0", "A1");
            t.arrivalCarScene = new AssetReference("Arrival");
            t.menuScene = new AssetReference("Menu");
            t.fadeEvent = fade;
            t.sceneIndexEvent = number;
            t.forceArrivalEvent = forceArrival;
            t.newGameEvent = newGame;
            t.backToMenuEvent = backToMenu;
            t.resetToFirstCarEvent = reset;
            t.player = player.transform;
            t.firstCarPosition = firstCarPosition;
            t.menuPosition = menuPosition;
        });
    }

    private void StartNewGame()
    {
        BuildTrain();
        PlayerLoop.RunFrame(0.02f);
        newGame.RaiseEvent();
        // 1.7 s is 85 frames, past the first car's load, which lands between 1.5 s and 1.6 s after
        // the event.
        Run(1.7f);
    }

    private void AnswerRight()
    {
        // The first argument answers that the car is abnormal, so it is right when it matches the
        // loaded car's list; 0.7 s lets the transition finish.
        train.Evaluate(Loaded.StartsWith("A"), Vector3.zero);
        Run(0.7f);
    }

    [Fact]
    public void Start_LoadsPersistentAloneThenTheMenu()
    {
        Addressables.loadedScenes.Add("Start");
        Addressables.sceneBuilders["Persistent"] = () => BuildTrain();
        Make<InitialLoad>(i => i.persistentScene = new AssetReference("Persistent"));
        // Persistent has replaced Start during InitialLoad's activation, before any frame; on the
        // first frame Menu is added and the player is moved to menuPosition.
        Assert.Equal(new[] { "Persistent" }, Addressables.loadedScenes);

        PlayerLoop.RunFrame(0.02f);
        Assert.Equal(new[] { "Persistent", "Menu" }, Addressables.loadedScenes);
        Assert.Equal(menuPosition, player.transform.position);
    }

    [Fact]
    public void NewGame_FadesThenOneSecondLaterLoadsTheFirstCarAsCarZero()
    {
        BuildTrain();
        PlayerLoop.RunFrame(0.02f);
        newGame.RaiseEvent();
        Assert.Equal(new[] { true }, fades);
        // At 1.5 s the menu is still loaded; by 1.6 s car N0 is in, numbered 0, with the player at
        // firstCarPosition and the fade turned back off.
        Run(1.5f);
        Assert.Equal("Menu", Loaded);

        Run(0.1f);
        Assert.Equal("N0", Loaded);
        Assert.Equal(firstCarPosition, player.transform.position);
        Assert.Equal(new[] { 0 }, numbers);
        Assert.Equal(new[] { true, false }, fades);
    }

    [Fact]
    public void NewGame_WithoutNormalCars_LogsAnErrorAndLoadsNothing()
    {
        BuildTrain(normal: Cars());
        PlayerLoop.RunFrame(0.02f);
        newGame.RaiseEvent();
        Run(2);
        Assert.Contains("Error: ❌ 没有配置普通车厢", Log);
        Assert.Equal("Menu", Loaded);
        Assert.Empty(numbers);
    }

    [Fact]
    public void Doors_RightAnswerLoadsTheNextCar_WrongAnswerGoesBackToTheFirst_OthersDoNothing()
    {
        var target = new Vector3(2, 0, 0);
        GameObject Door(TeleportTrigger.Direction direction) => Make("Door", go =>
        {
            var door = go.AddComponent<TeleportTrigger>();
            door.triggerDirection = direction;
            door.playerTargetPosition = target;
        });
        var forward = Door(TeleportTrigger.Direction.Forward);
        var backward = Door(TeleportTrigger.Direction.Backward);
        StartNewGame();

        // Forward on a normal car is right: the next car loads, 1 is raised and the player goes to
        // the door's target.
        forward.SendMessage("OnTriggerEnter2D", player);
        Run(0.7f);
        Assert.NotEqual("N0", Loaded);
        Assert.Equal(new[] { 0, 1 }, numbers);
        Assert.Equal(target, player.transform.position);

        var crate = Make("Crate", go => go.AddComponent<Collider2D>()).GetComponent<Collider2D>();
        // A collider without the Player tag fires neither door.
        forward.SendMessage("OnTriggerEnter2D", crate);
        backward.SendMessage("OnTriggerEnter2D", crate);
        Run(0.7f);
        Assert.Equal(new[] { 0, 1 }, numbers);

        // Forward is wrong on an abnormal car and backward on a normal one; a wrong answer loads
        // N0 again and raises 0.
        var wrong = Loaded.StartsWith("A") ? forward : backward;
        player.transform.position = Vector3.zero;
        wrong.SendMessage("OnTriggerEnter2D", player);
        Run(0.7f);
        Assert.Equal("N0", Loaded);
        Assert.Equal(new[] { 0, 1, 0 }, numbers);
        Assert.Equal(target, player.transform.position);
    }

    [Fact]
    public void RightAnswers_UseEveryCarOnceBeforeReuse_ThenTheArrivalCarAfterCarSix()
    {
        StartNewGame();
        var cars = new List<string> { Loaded };
        for (int car = 1; car <= 6; car++)
        {
            AnswerRight();
            cars.Add(Loaded);
        }
        // Five cars in all, so the first five loaded are all different, and by car six the used-up
        // message has been logged.
        Assert.Equal(5, cars.Take(5).Distinct().Count());
        Assert.Contains("所有车厢已用完", Log);
        Assert.Equal(Enumerable.Range(0, 7), numbers);

        // After car 6, the next right answer loads the arrival car and raises 7.
        AnswerRight();
        Assert.Equal("Arrival", Loaded);
        Assert.Equal(7, numbers.Last());
    }

    [Fact]
    public void RightAnswer_WhenTheDrawnListIsUsedUp_TakesTheOtherList()
    {
        BuildTrain(normal: Cars("N0"), abnormal: Cars("A0"));
        PlayerLoop.RunFrame(0.02f);
        // Normal is drawn three times in ten; twenty tries reach that branch all but surely.
        for (int i = 0; i < 20; i++)
        {
            // Reset loads N0 and so uses up the only normal car; a right answer must then fall
            // back to A0 whichever list is drawn.
            reset.RaiseEvent();
            Run(0.7f);
            AnswerRight();
            Assert.Equal("A0", Loaded);
        }
        Assert.DoesNotContain("所有车厢已用完", Log);
    }

    [Fact]
    public void ASecondAnswerDuringATransitionIsDropped_ForcedArrivalLoadsTheArrivalCarNext()
    {
        BuildTrain(normal: Cars("N0"), abnormal: Cars("A0", "A1"));
        PlayerLoop.RunFrame(0.02f);
        reset.RaiseEvent();
        Run(0.7f);
        // Taken, the second answer would draw and use up the abnormal car that car 2 needs.
        train.Evaluate(false, Vector3.zero);
        // Dropped because the first transition is still running, so the pair raises only one
        // number.
        train.Evaluate(false, Vector3.zero);
        Run(0.7f);
        AnswerRight();
        Assert.DoesNotContain("所有车厢已用完", Log);

        // Forcing arrival makes the next right answer load the arrival car, here at number 3.
        forceArrival.RaiseEvent();
        AnswerRight();
        Assert.Equal("Arrival", Loaded);
        Assert.Equal(new[] { 0, 1, 2, 3 }, numbers);
    }

    [Fact]
    public void Reset_GoesToTheFirstCar_BackToMenu_ResetsTheCountAndResumesTime()
    {
        var panel = new GameObject("PausePanel");
        Make<UIManager>(ui =>
        {
            ui.backToMenuEvent = backToMenu;
            ui.exitGameEvent = NewEvent();
            ui.pausePanel = panel;
        });
        StartNewGame();
        AnswerRight();
        AnswerRight();

        reset.RaiseEvent();
        Run(0.7f);
        Assert.Equal("N0", Loaded);
        Assert.Equal(new[] { 0, 1, 2, 0 }, numbers);

        AnswerRight();
        // Time is stopped first to show that backToMenu restores it and hides the pause panel at
        // once; the menu loads 0.7 s later with number 0 and the player at menuPosition.
        Time.timeScale = 0;
        backToMenu.RaiseEvent();
        Assert.Equal(1, Time.timeScale);
        Assert.False(panel.activeSelf);
        Run(0.7f);
        Assert.Equal("Menu", Loaded);
        Assert.Equal(0, numbers.Last());
        Assert.Equal(menuPosition, player.transform.position);
    }

    [Fact]
    public void NumberSign_ShowsTheRaisedNumber_OutOfRangeChangesNothing()
    {
        var sprites = new[] { new Sprite(), new Sprite(), new Sprite() };
        var sign = Make("Sign", go =>
        {
            go.AddComponent<SpriteRenderer>();
            var display = go.AddComponent<NumberDisplay>();
            display.numberSprites = sprites;
            display.sceneIndexEvent = number;
        }).GetComponent<SpriteRenderer>();

        // 2 picks sprites[2]; 3 and -1 fall outside the three sprites and leave it showing.
        number.RaiseEvent(2);
        Assert.Same(sprites[2], sign.sprite);
        number.RaiseEvent(3);
        number.RaiseEvent(-1);
        Assert.Same(sprites[2], sign.sprite);
    }

    [Fact]
    public void GameState_SavesTheNumberBeforeTheLoadRequest_CapsAtEight_ResetsOnWrong()
    {
        var state = Make<GameStateManager>(g => g.sceneIndexEvent = number);
        PlayerLoop.RunFrame(0.02f);
        Assert.Equal(new[] { 0 }, numbers);

        var load = ScriptableObject.CreateInstance<SceneLoadEventSO>();
        var scene = ScriptableObject.CreateInstance<GameSceneSO>();
        var position = new Vector3(1, 2, 0);
        var requests = new List<(GameSceneSO, Vector3, bool, int)>();
        // Reads the saved number inside the request handler, which shows the save is written
        // before the load request is raised.
        load.LoadRequestEvent += (s, p, f) => requests.Add((s, p, f, PlayerPrefs.GetInt("SavedSceneIndex")));

        state.ProcessSceneTransition(true, scene, position, load);
        Assert.Equal((scene, position, true, 1), requests.Single());
        // Ten right answers in all would reach 10, but the saved number stops at 8; a wrong answer
        // then resets it to 0.
        for (int i = 0; i < 9; i++) state.ProcessSceneTransition(true, scene, position, load);
        Assert.Equal(8, requests.Last().Item4);
        state.ProcessSceneTransition(false, scene, position, load);
        Assert.Equal(0, requests.Last().Item4);

        state.ProcessSceneTransition(true, scene, position, load);
        // StartNewGame clears the saved number back to 0 after a right answer had raised it to 1.
        state.StartNewGame();
        Assert.Equal(0, PlayerPrefs.GetInt("SavedSceneIndex"));
    }

    [Fact]
    public void GameState_OnStartRaisesTheSavedNumber()
    {
        // Start raises the saved 5 rather than the 0 seen when nothing is saved.
        PlayerPrefs.SetInt("SavedSceneIndex", 5);
        Make<GameStateManager>(g => g.sceneIndexEvent = number);
        PlayerLoop.RunFrame(0.02f);
        Assert.Equal(new[] { 5 }, numbers);
    }
}
