/*
 * Forwards player trigger entries to the scene's TrainSceneManager. It passes whether this trigger
 * is set to Backward, along with the configured target position.
 */
using UnityEngine;

public class TeleportTrigger : MonoBehaviour
{
    public enum Direction { Forward, Backward }

    [Header("触发设置")]
    public Direction triggerDirection;
    public Vector3 playerTargetPosition;

    private TrainSceneManager trainManager;

    void Start()
    {
        // The manager is looked up once, so one created after Start is not found.
        trainManager = Object.FindObjectOfType<TrainSceneManager>();
        if (trainManager == null)
        {
            Debug.LogError("❌ 未找到 TrainSceneManager！");
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Colliders without the Player tag are ignored.
        if (!other.CompareTag("Player")) return;

        bool isBackwardPath = triggerDirection == Direction.Backward;

        trainManager.Evaluate(isBackwardPath, playerTargetPosition);
    }
}
