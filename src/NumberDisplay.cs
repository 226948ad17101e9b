/*
 * Shows a number as a sprite. When the scene-index channel raises an int, UpdateNumber uses it as
 * an index into numberSprites and assigns that sprite to the SpriteRenderer cached in Awake.
 */
using UnityEngine;

public class NumberDisplay : MonoBehaviour
{
    public Sprite[] numberSprites; // 数字的Sprite
    public IntEventChannelSO sceneIndexEvent; // 监听的场景索引事件
    private SpriteRenderer spriteRenderer;

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    private void OnEnable()
    {
        if (sceneIndexEvent != null)
            sceneIndexEvent.OnEventRaised += UpdateNumber;
    }

    private void OnDisable()
    {
        if (sceneIndexEvent != null)
            sceneIndexEvent.OnEventRaised -= UpdateNumber;
    }

    private void UpdateNumber(int number)
    {
        // Out-of-range values, such as 5 when five sprites exist, leave the current sprite
        // unchanged.
        if (number >= 0 && number < numberSprites.Length)
        {
            spriteRenderer.sprite = numberSprites[number];
        }
    }
}
