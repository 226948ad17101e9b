/*
 * Keeps the object scrolling left in a repeating loop, its x offset from the start always wrapped
 * into the range 0 to tileWidth.
 */
using UnityEngine;

public class BackgroundScroller : MonoBehaviour
{
    public float scrollSpeed = 2f;
    public float tileWidth = 20;

    private Vector3 startPosition;

    void Start()
    {
        startPosition = transform.position;
    }

    void Update()
    {
        // 使用 Mathf.Repeat 循环背景位置
        float newPosition = Mathf.Repeat(Time.time * -scrollSpeed, tileWidth);
        transform.position = startPosition + Vector3.right * newPosition;
    }
}
