/*
 * On Awake, finds a Flowchart in the scene that contains blockName and wires the attached Button's
 * click to TriggerDialogue, which runs that block.
 */
using UnityEngine;
using UnityEngine.UI;
using Fungus;

public class ButtonFungusTrigger : MonoBehaviour
{
    [Header("对话块名称")]
    public string blockName = "MyDialogue";

    private Flowchart flowchart;

    private void Awake()
    {
        // 遍历场景中所有 Flowchart，找到包含目标 block 的那个
        Flowchart[] allFlowcharts = FindObjectsOfType<Flowchart>();

        // If several Flowcharts hold the block, the first one returned by the search is kept.
        foreach (Flowchart fc in allFlowcharts)
        {
            if (fc.HasBlock(blockName))
            {
                flowchart = fc;
                Debug.Log($"✅ 找到包含 block「{blockName}」的 Flowchart：{fc.name}");
                break;
            }
        }

        if (flowchart == null)
        {
            Debug.LogError($"❌ 没有找到包含 block「{blockName}」的 Flowchart！");
        }

        // 绑定按钮点击事件
        Button btn = GetComponent<Button>();
        if (btn != null)
        {
            btn.onClick.AddListener(TriggerDialogue);
        }
        else
        {
            Debug.LogError("❌ 当前对象未挂载 Button 组件！");
        }
    }

    public void TriggerDialogue()
    {
        // Checked again at click time, so a missing Flowchart or block only logs a warning instead
        // of throwing.
        if (flowchart != null && flowchart.HasBlock(blockName))
        {
            Debug.Log($"▶️ 触发 Fungus block：{blockName}");
            flowchart.ExecuteBlock(blockName);
        }
        else
        {
            Debug.LogWarning($"⚠️ Flowchart 未包含 block：{blockName}");
        }
    }
}
