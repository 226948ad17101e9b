/*
 * Runs a red-light, green-light minigame started by ToileGameStartEvent: the statue alternates
 * between facing away for timeFacingBack seconds and facing the player for timeFacingPlayer
 * seconds, shown by the sign of its x scale. Soon after each turn toward the player, a moving
 * player runs the lose block; touching the statue while it faces away runs the win block. Either
 * outcome sets gameOver, which halts Update and the trigger.
 */
using System.Collections;
using UnityEngine;
using Fungus;

public class GodOfToiletController : MonoBehaviour
{
    [Header("控制时间")]
    public float timeFacingBack = 3f;
    public float timeFacingPlayer = 2f;

    [Header("Fungus 对话")]
    public string winBlockName = "WinDialogue";
    public string loseBlockName = "LoseDialogue";

    private bool facingPlayer = false;
    private float timer;
    private bool gameOver = false;
    private bool gameStarted = false;

    private PlayerSpineController playerController;
    private bool playerWasMoving = false;

    [Header("方向设置")]
    private bool faceLeft = true;

    private Flowchart flowchart;

    [Header("事件监听")]
    public VoidEventSO ToileGameStartEvent;


    private void Awake()
    {
        flowchart = FindObjectOfType<Flowchart>();
        if (flowchart == null)
        {
            Debug.LogError("找不到 Flowchart！");
        }
    }

    void OnEnable()
    {
        ToileGameStartEvent.OnEventRaised += StartGame;
    }

    private void OnDisable()
    {
        ToileGameStartEvent.OnEventRaised -= StartGame;
    }


    private void StartGame()
    {
        playerController = FindObjectOfType<PlayerSpineController>();
        if (playerController == null)
        {
            Debug.LogError("❌ 找不到 PlayerSpineController！");
            return;
        }
            
        // faceLeft records the player's side once at start, with ties counting as left, and is not
        // updated during play.
        if (playerController.transform.position.x > this.transform.position.x)
        {
            //玩家在右侧，取消转向
            faceLeft=false;
        }
        else
        {
            //玩家在左侧，设置面朝左侧
            faceLeft = true;
        }
        

        Debug.Log("🚽 木头人游戏开始，面朝方向：" + (faceLeft ? "←左" : "右→"));
        // Starts facing away with the full back-facing interval on the timer.
        SetFacingDirection(false);
        timer = timeFacingBack;
        facingPlayer = false;
        gameOver = false;
        gameStarted = true;
    }

    void Update()
    {
        if (!gameStarted || gameOver) return;

        if (playerController != null)
        {
            // Sampled every frame so the coroutine reads the most recent movement state.
            playerWasMoving = playerController.IsMoving();
        }

        timer -= Time.deltaTime;
        // Each expiry flips the facing and reloads the timer, so with the defaults the statue
        // spends 3s away, then 2s watching.
        if (timer <= 0)
        {
            facingPlayer = !facingPlayer;
            if (facingPlayer)
            {
                Debug.Log("🧐 雕像转身看玩家");
                timer = timeFacingPlayer;
                StartCoroutine(CheckPlayerMovedAfterTurn());
            }
            else
            {
                Debug.Log("😮‍💨 雕像转回去");
                timer = timeFacingBack;
            }

            SetFacingDirection(facingPlayer);
        }
    }

    IEnumerator CheckPlayerMovedAfterTurn()
    {
        // The 0.1s delay gives the player a moment to stop before movement is judged.
        yield return new WaitForSeconds(0.1f);

        if (playerWasMoving)
        {
            Debug.Log("💥 玩家动了，失败！");
            TriggerFungusBlock(loseBlockName);
            gameOver = true;
        }
    }

    void SetFacingDirection(bool lookAtPlayer)
    {
        // Looking at the player means facing faceLeft's side, looking away the opposite; e.g.
        // faceLeft false and looking away gives shouldBeLeft true and dir -1.
        bool shouldBeLeft =
            (lookAtPlayer && faceLeft) ||
            (!lookAtPlayer && !faceLeft);

        float dir = shouldBeLeft ? -1f : 1f;

        Vector3 scale = transform.localScale;
        // Abs keeps the scale's magnitude, so only its sign changes.
        scale.x = Mathf.Abs(scale.x) * dir;
        transform.localScale = scale;
    }

    void TriggerFungusBlock(string blockName)
    {
        if (flowchart != null && flowchart.HasBlock(blockName))
        {
            flowchart.ExecuteBlock(blockName);
            this.gameObject.SetActive(false);  //退场
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!gameStarted || gameOver) return;
        if (other.CompareTag("Player") && !facingPlayer)
        {
            Debug.Log("🎉 玩家接触雕像，胜利！");
            TriggerFungusBlock(winBlockName);
            gameOver = true;
        }
    }
}
