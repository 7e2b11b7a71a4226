/*
 * One power-up slot in a list: shows its number and image, and runs the given action when its
 * button is pressed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIPowerUpEntry : MonoBehaviour
{
    [SerializeField]
    private TMPro.TMP_Text numberText;

    [SerializeField]
    private UnityEngine.UI.Image powerupThumbnail;

    [SerializeField]
    private UnityEngine.UI.Button powerupButton;



    public void Initialize(int index,  Sprite powerupImage, UnityAction OnButtonPress)
    {
        numberText.text = index.ToString();
        powerupThumbnail.sprite = powerupImage;

        powerupButton.onClick.AddListener(OnButtonPress);
    }


    /// <summary>
    /// Changes only the label; the image and button action set by Initialize stay as they are.
    /// </summary>
    public void UpdateIndex(int index)
    {
        numberText.text = index.ToString();
    }



}
