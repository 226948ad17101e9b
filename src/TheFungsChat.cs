/*
 * Starts a Fungus dialogue block when the player is inside this object's trigger, either on entry
 * or on pressing E. Awake picks the first Flowchart in the scene that has the block. Entering and
 * leaving the trigger set playerInRange and show or hide the prompt icon. A non-repeatable
 * dialogue clears canChat and deactivates its own GameObject after firing, and CanChatOn
 * reactivates it.
 */
using UnityEngine;
using Fungus;

public class TheFungsChat : MonoBehaviour
{
    [Header("对话设置")]
    public string chatName;             // Fungus Block 名称
    public GameObject interactionIcon;  // 提示图标
    public bool autoTrigger = false;    // 是否进入区域后自动触发
    private Flowchart flowchart;
    private bool playerInRange = false;
    public bool canChat = true;
    public bool repeatable = false;     // 是否允许多次触发

    void Awake()
    {
        // 自动寻找场景中包含此block的Flowchart
        Flowchart[] flowcharts = FindObjectsOfType<Flowchart>();
        foreach (Flowchart fc in flowcharts)
        {
            if (fc.HasBlock(chatName))
            {
                flowchart = fc;
                break;
            }
        }

        if (flowchart == null)
        {
            Debug.LogError("未找到包含指定 block 的 Flowchart！");
        }

        if (interactionIcon != null)
        {
            interactionIcon.SetActive(false);
        }
    }

    void Update()
    {
        // 手动键入 E
        if (!autoTrigger && playerInRange && canChat && Input.GetKeyDown(KeyCode.E))
        {
            TriggerDialogue();
        }
    }

    void TriggerDialogue()
    {
        // 播放音效（如果有 AudioDefination 组件）
        var audioDef = GetComponent<AudioDefination>();
        if (audioDef != null)
        {
            audioDef.PlayAudioClip();
        }

        if (flowchart != null && flowchart.HasBlock(chatName))
        {
            flowchart.ExecuteBlock(chatName);
        }

        if (interactionIcon != null)
        {
            interactionIcon.SetActive(false);
        }

        if (!repeatable)
        {
            canChat = false;
            // Deactivating the object also stops Update and the trigger callbacks, so it stays
            // silent until CanChatOn is called.
            gameObject.SetActive(false);
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Checking canChat here keeps a finished dialogue from showing its icon or auto-firing
        // again.
        if (other.CompareTag("Player") && canChat)
        {
            playerInRange = true;

            if (interactionIcon != null && !autoTrigger)
            {
                interactionIcon.SetActive(true);
            }

            // 撞到就触发
            if (autoTrigger)
            {
                TriggerDialogue();
            }
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            playerInRange = false;

            if (interactionIcon != null)
            {
                interactionIcon.SetActive(false);
            }
        }
    }

    public void CanChatOn()
    {
        canChat = true;
        if (gameObject != null && !gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }
}
