/*
 * Makes the attached Button interactable again one second after each click, using a delay
 * coroutine started from the click listener.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DebugContinueBtn : MonoBehaviour
{
    void Awake()
    {
        var btn = GetComponent<Button>();
        btn.onClick.AddListener(() =>
        {
            StartCoroutine(DelayCoroutine(1.0f, ()=>
            {
                btn.interactable = true;
            }));
        });

    }

    /// <summary>
    /// Waits the given number of seconds, then runs the action if it is not null.
    /// </summary>
    IEnumerator DelayCoroutine(float delaySeconds, System.Action act)
    {
        yield return new WaitForSeconds(delaySeconds);
        act?.Invoke();
    }
}
