/*
 * Drives the fade canvas, the player controller, footstep audio, the statue game, its manager and
 * the scrolling background through stubbed input and 0.02 s frames, then checks the state each
 * leaves behind. Player and Statue build wired objects, and Hold swaps the held key set and runs
 * three frames. Every player built here gets the stop and resume events held as fields. Most tests
 * run one frame first, so start-up setup is done before any event is raised.
 */
using Spine.Unity;
using UnityEngine;
using Xunit;

/// <summary>Jobs 7, 8, 9, 15 and 18: the fade, the player, footsteps, the statue game and the background.</summary>
public class CharacterTests : SceneTest
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own pair and raising stop
    /// cannot reach a player from another test.
    /// </summary>
    private readonly VoidEventSO stop = NewEvent(), resume = NewEvent();

    /// <summary>
    /// x sets the starting position; the statue tests use it to put the player left or right of the
    /// statue, which stays at the origin.
    /// </summary>
    private PlayerSpineController Player(float x = 0) => Make("Player", go =>
    {
        go.tag = "Player";
        go.transform.position = new Vector3(x, 0, 0);
        go.AddComponent<Rigidbody2D>();
        go.AddComponent<Collider2D>();
        go.AddComponent<SkeletonAnimation>();
        var controller = go.AddComponent<PlayerSpineController>();
        controller.stopPlayerEvent = stop;
        controller.resumePlayerEvent = resume;
    }).GetComponent<PlayerSpineController>();

    /// <summary>
    /// Replaces rather than adds to the held keys, so Hold() with no keys releases everything;
    /// Run(0.06f) rounds to three 0.02 s frames.
    /// </summary>
    private static void Hold(params KeyCode[] keys)
    {
        Input.held.Clear();
        Input.held.UnionWith(keys);
        Run(0.06f);
    }

    [Fact]
    public void FadeCanvas_StartsOff_FollowsFadeEvents_UntilDisabled()
    {
        var fade = ScriptableObject.CreateInstance<FadeEventSO>();
        var canvas = Make("FadeCanvas", go =>
        {
            var fader = go.AddComponent<FadeCanvas>();
            fader.fadeEvent = fade;
            fader.animator = go.AddComponent<Animator>();
        });
        var animator = canvas.GetComponent<Animator>();
        // Set true before any frame, so the next assertion shows the canvas clears it on its own
        // first frame.
        animator.SetBool("True", true);
        PlayerLoop.RunFrame(0.02f);
        Assert.False(animator.GetBool("True"));

        fade.FadeIn();
        Assert.True(animator.GetBool("True"));
        fade.FadeOut();
        Assert.False(animator.GetBool("True"));
        fade.RaiseEvent(true);
        Assert.True(animator.GetBool("True"));

        // Once the canvas object is inactive, fade events no longer reach the animator, so the
        // bool keeps the true left by RaiseEvent(true).
        canvas.SetActive(false);
        fade.FadeOut();
        Assert.True(animator.GetBool("True"));
    }

    [Fact]
    public void Player_WalksWithWasd_AnimatesAndFaces_StopsAndResumesOnEvents()
    {
        var player = Player();
        var body = player.GetComponent<Rigidbody2D>();
        var spine = player.GetComponent<SkeletonAnimation>();
        PlayerLoop.RunFrame(0.02f);
        Assert.Equal("stand", spine.AnimationState.current);

        Hold(KeyCode.A);
        // Walking speed is 5; A alone gives (-5, 0) and flips the skeleton to ScaleX -1.
        Assert.Equal(new Vector2(-5, 0), body.velocity);
        Assert.True(player.transform.position.x < 0);
        Assert.Equal("move", spine.AnimationState.current);
        Assert.Equal(-1, spine.skeleton.ScaleX);
        Assert.True(player.IsMoving());

        // W has no horizontal part, so the facing keeps the -1 from the earlier A press.
        Hold(KeyCode.W);
        Assert.Equal(new Vector2(0, 5), body.velocity);
        Assert.Equal("move", spine.AnimationState.current);
        Assert.Equal(-1, spine.skeleton.ScaleX);

        // W is still held here, so a zero velocity shows the stop event overrides input.
        stop.RaiseEvent();
        Run(0.06f);
        Assert.Equal(Vector2.zero, body.velocity);
        Assert.Equal("stand", spine.AnimationState.current);
        Assert.False(player.IsMoving());

        resume.RaiseEvent();
        Hold();
        Assert.Equal(Vector2.zero, body.velocity);
        Assert.Equal("stand", spine.AnimationState.current);
        Hold(KeyCode.D);
        Assert.Equal(1, spine.skeleton.ScaleX);
    }

    [Fact]
    public void Player_DWinsOverA_WOverS_AndDiagonalsAreNormalized()
    {
        var body = Player().GetComponent<Rigidbody2D>();
        // With all four keys held, D beats A and W beats S, giving direction (1, 1) scaled to
        // length 5: 5 / √2 ≈ 3.5355 on each axis, checked to four places.
        Hold(KeyCode.A, KeyCode.D, KeyCode.S, KeyCode.W);
        Assert.Equal(5 / System.MathF.Sqrt(2), body.velocity.x, 4);
        Assert.Equal(5 / System.MathF.Sqrt(2), body.velocity.y, 4);
    }

    [Fact]
    public void Footsteps_PlayOnTheNamedSpineEventOnly_WarnWithoutASkeleton()
    {
        var clip = new AudioClip();
        var player = Make("Player", go =>
        {
            go.AddComponent<SkeletonAnimation>();
            var handler = go.AddComponent<SpineAudioHandler>();
            handler.audioSource = go.AddComponent<AudioSource>();
            handler.footstepClip = clip;
        });
        PlayerLoop.RunFrame(0.02f);
        var state = player.GetComponent<SkeletonAnimation>().AnimationState;
        var source = player.GetComponent<AudioSource>();

        // Only the event named charu12 plays the footstep clip; another name, such as jump, leaves
        // lastPlayed null.
        state.RaiseEvent("jump");
        Assert.Null(source.lastPlayed);
        state.RaiseEvent("charu12");
        Assert.Same(clip, source.lastPlayed);

        Make<SpineAudioHandler>();
        PlayerLoop.RunFrame(0.02f);
        Assert.Contains("Warning: ⚠️ 未找到 SkeletonAnimation 组件！", Log);
    }

    private GameObject Statue(VoidEventSO start) => Make("Statue", go =>
    {
        go.AddComponent<Collider2D>();
        go.AddComponent<GodOfToiletController>().ToileGameStartEvent = start;
    });

    [Fact]
    public void Statue_TurnsAfterItsBackTime_AndAPlayerStillMovingLoses()
    {
        var flowchart = NewFlowchart("WinDialogue", "LoseDialogue");
        var start = NewEvent();
        Player(-3);
        var statue = Statue(start);
        PlayerLoop.RunFrame(0.02f);

        start.RaiseEvent();
        // With the player at -3 the statue starts at scale 1; in the next test, with the player at
        // 3, it starts at -1.
        Assert.Equal(1, statue.transform.localScale.x);
        Hold(KeyCode.D);
        // Counting the 0.06 s inside Hold, the turn falls between 2.90 s and 3.04 s after the
        // start event.
        Run(2.84f);
        Assert.Equal(1, statue.transform.localScale.x);
        Run(0.14f);
        Assert.Equal(-1, statue.transform.localScale.x);
        Assert.True(statue.activeSelf);
        // Holding D while the statue is turned ends the round with one LoseDialogue run, no
        // WinDialogue run and the statue deactivated.
        Run(0.2f);
        Assert.Equal(1, Runs(flowchart, "LoseDialogue"));
        Assert.Equal(0, Runs(flowchart, "WinDialogue"));
        Assert.False(statue.activeSelf);
    }

    [Fact]
    public void Statue_APlayerStandingStillThroughTheTurnDoesNotLose_TouchingTheTurnedBackWins()
    {
        var flowchart = NewFlowchart("WinDialogue", "LoseDialogue");
        var start = NewEvent();
        var player = Player(3).GetComponent<Collider2D>();
        var statue = Statue(start);
        PlayerLoop.RunFrame(0.02f);

        start.RaiseEvent();
        Assert.Equal(-1, statue.transform.localScale.x);
        Run(3.2f);
        Assert.Equal(1, statue.transform.localScale.x);
        // A touch while the statue is at scale 1 ends nothing; after 2 more seconds it is back at
        // -1 and the same touch wins.
        statue.SendMessage("OnTriggerEnter2D", player);
        Assert.True(statue.activeSelf);

        Run(2);
        Assert.Equal(-1, statue.transform.localScale.x);
        statue.SendMessage("OnTriggerEnter2D", player);
        Assert.Equal(1, Runs(flowchart, "WinDialogue"));
        Assert.Equal(0, Runs(flowchart, "LoseDialogue"));
        Assert.False(statue.activeSelf);
    }

    [Fact]
    public void StatueManager_LogsWinAndLose()
    {
        VoidEventSO win = NewEvent(), lose = NewEvent();
        Make<GodOfToiletManager>(m =>
        {
            m.winEvent = win;
            m.loseEvent = lose;
        });
        win.RaiseEvent();
        lose.RaiseEvent();
        Assert.Contains("玩家胜利！", Log);
        Assert.Contains("玩家失败！", Log);
    }

    [Fact]
    public void Background_MovesLeftWithTime_AndWrapsEveryTileWidth()
    {
        var background = Make<BackgroundScroller>(b => b.transform.position = new Vector3(1, 0, 0)).transform;
        Run(1);
        // The expected values fit a speed of 2 units per second and a 20-unit wrap: 1 − 2 = −1,
        // plus 20 gives 19; one more second gives 17; after 11 s in all, 1 − 22 + 40 = 19.
        Assert.Equal(19, background.position.x, 3);
        Run(1);
        Assert.Equal(17, background.position.x, 3);
        Run(9);
        Assert.Equal(19, background.position.x, 3);
    }
}
