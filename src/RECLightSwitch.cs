/*
 * Pressing T flips a shared on/off flag and applies it to every listed object, so they all end up
 * in the same state even if they started out different.
 */
using System.Collections.Generic;
using UnityEngine;

public class RECLightSwitch : MonoBehaviour
{
    [SerializeField] private bool on = false;
    [SerializeField] private List<GameObject> objectsToSwitch = new List<GameObject>();

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.T)) 
        {
            on = !on;
            foreach(GameObject gameObj in objectsToSwitch) 
            {
                gameObj.SetActive(on);
            }
        }
    }
}
