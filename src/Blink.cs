using System.Collections;
using UnityEngine;

public class Blink : MonoBehaviour
{
    //parameter is blink per how much seconds
    public float blinkTime = 1f;

    //call coroutine when component is created
    public void Start()
    {
        StartCoroutine("BlinkCoroutine");
    }

    //infinite loop until blinkTime is zero or negative
    IEnumerator BlinkCoroutine()
    {
        // Renderers are collected once, so children added after start never blink.
        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
        // Checked only after each off/on pair, so setting zero stops with renderers left visible.
        while (blinkTime > 0f)
        {
            //turn off all renderers
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].enabled = false;
            }
            //suspended for blinkTime
            yield return new WaitForSeconds(blinkTime);

            //turn on all renderers
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].enabled = true;
            }
            //suspended for blinkTime
            yield return new WaitForSeconds(blinkTime);
        }
    }
}
