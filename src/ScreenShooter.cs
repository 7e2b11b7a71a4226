/*
 * Pressing P saves a screenshot with a timestamped name under Assets/Screenshots, creating the
 * folder if needed.
 */
using System;
using System.IO;
using UnityEngine;

public class ScreenShooter : MonoBehaviour
{
	void Update()
	{
        if (Input.GetKeyDown(KeyCode.P))
        {
            string folder = "Assets/Screenshots/";

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            string filename = "Screenshot_" + System.DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss") + ".png";

            // A superSize of 2 saves the image at twice the current resolution.
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, filename), 2);
            Debug.Log(folder + filename);
        }
    }
}
