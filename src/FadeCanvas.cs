/*
 * Drives a fade overlay from an event channel: each raised bool sets the animator's "True"
 * parameter, which Start clears so the overlay begins unfaded.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeCanvas : MonoBehaviour
{

    [Header("事件监听")] public FadeEventSO fadeEvent;

    public Image fadeImage;
    
    public Animator animator;

    public void Start()
    {
        animator.SetBool("True",false);
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps an inactive canvas from reacting to
    /// fades.
    /// </summary>
    private void OnEnable()
    {
        fadeEvent.OnEventRaised += OnFadeEvent;
    }

    private void OnDisable()
    {
        fadeEvent.OnEventRaised -= OnFadeEvent;
    }

    private void OnFadeEvent(bool fadeIn)
    {
        animator.SetBool("True",fadeIn);
    }
}
