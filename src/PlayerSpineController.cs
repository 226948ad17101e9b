/*
 * Moves a 2D player with WASD through its Rigidbody2D and switches a Spine skeleton between idle
 * and move loops. Update reads the keys and picks the animation, and FixedUpdate turns the same
 * moveInput into velocity. Two event channels toggle isActive; while it is false, input and
 * velocity are zeroed and idle is forced until the resume event arrives.
 */
using UnityEngine;
using Spine.Unity;

[RequireComponent(typeof(Rigidbody2D))]
public class PlayerSpineController : MonoBehaviour
{
    public float moveSpeed = 5f;

    private Rigidbody2D rb;
    private Vector2 moveInput;

    [Header("Spine Animation")]
    public SkeletonAnimation skeletonAnimation;
    public string idleAnimation = "stand";
    public string moveAnimation = "move";

    private string currentAnimation;

    [Header("事件监听")]
    public VoidEventSO stopPlayerEvent;    // 停止玩家控制事件
    public VoidEventSO resumePlayerEvent;  // 恢复玩家控制事件
    private bool isActive = true;

    /// <summary>
    /// The input is normalized, so any pressed direction has length 1 and clears the 0.1 threshold.
    /// </summary>
    public bool IsMoving() => isActive && moveInput.magnitude > 0.1f;


    void Start()
    {
        rb = GetComponent<Rigidbody2D>();

        if (skeletonAnimation == null)
        {
            skeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
        }

        SetAnimation(idleAnimation, true);
    }

    void OnEnable()
    {
        if (stopPlayerEvent != null)
            stopPlayerEvent.OnEventRaised += OnStopPlayer;

        if (resumePlayerEvent != null)
            resumePlayerEvent.OnEventRaised += OnResumePlayer;
    }

    void OnDisable()
    {
        if (stopPlayerEvent != null)
            stopPlayerEvent.OnEventRaised -= OnStopPlayer;

        if (resumePlayerEvent != null)
            resumePlayerEvent.OnEventRaised -= OnResumePlayer;
    }

    void Update()
    {
        if (!isActive)
        {
            moveInput = Vector2.zero;
            SetAnimation(idleAnimation, true);
            return;
        }

        // D wins over A and W wins over S when both are held, so opposing keys never cancel to
        // zero.
        moveInput.x = Input.GetKey(KeyCode.D) ? 1 : Input.GetKey(KeyCode.A) ? -1 : 0;
        moveInput.y = Input.GetKey(KeyCode.W) ? 1 : Input.GetKey(KeyCode.S) ? -1 : 0;
        // Normalizing keeps diagonal speed equal to straight speed: (1,1) becomes about
        // (0.707,0.707).
        moveInput = moveInput.normalized;

        if (moveInput.x != 0)
        {
            SetAnimation(moveAnimation, true);
            // Flipping ScaleX mirrors the skeleton, and facing is kept while only vertical keys
            // are held.
            skeletonAnimation.skeleton.ScaleX = moveInput.x > 0 ? 1 : -1;
        }
        else if (moveInput.y != 0)
        {
            SetAnimation(moveAnimation, true);
        }
        else
        {
            SetAnimation(idleAnimation, true);
        }
    }

    void FixedUpdate()
    {
        rb.velocity = isActive ? moveInput * moveSpeed : Vector2.zero;
    }

    void SetAnimation(string animationName, bool loop)
    {
        // Skipping a repeated name stops the looping clip from restarting every frame.
        if (currentAnimation == animationName) return;

        skeletonAnimation.AnimationState.SetAnimation(0, animationName, loop);
        currentAnimation = animationName;
    }

    void OnStopPlayer()
    {
        isActive = false;
        rb.velocity = Vector2.zero;
    }

    void OnResumePlayer()
    {
        isActive = true;
    }

}
