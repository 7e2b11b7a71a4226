/*
 * Animates a text label by appending a growing run of dots to the text it held at Awake, advancing
 * one step every updateEvery seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class DotLoading : MonoBehaviour
{
    [SerializeField]
    private int numberOfDotsToAppend = 3;

    [SerializeField]
    private float updateEvery = 0.1f;

    [SerializeField]
    private float lastUpdate = 0;

    [SerializeField]
    private int currentDots = 0;

    [SerializeField]
    private string baseText;

    [SerializeField]
    private TMPro.TMP_Text text;

    private void Awake()
    {
        text = GetComponent<TMPro.TMP_Text>();
        baseText = text.text;   
    }

    private void Update()
    {
        if (Time.timeSinceLevelLoad - lastUpdate >= updateEvery)
        {
            lastUpdate = Time.timeSinceLevelLoad;
            // Cycles through numberOfDotsToAppend + 1 states: with 3 it shows "", ".", "..", "..."
            // and then starts over.
            currentDots = (currentDots + 1) % (numberOfDotsToAppend + 1);
            string cText = "";
            for (int i = 0; i < currentDots; i++)
            {
                cText += ".";
            }


            text.text = baseText + cText;
        }

    }




}
