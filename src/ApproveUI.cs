/*
 * One pending-request row: shows the player's thumbnail, name and chosen character, and passes
 * approve or reject clicks to the callbacks set by RegisterButtons.
 */
using UnityEngine;
using TMPro;


public class ApproveUI : MonoBehaviour
{
    [SerializeField]
    private UnityEngine.UI.Image thumbnail;


    [SerializeField]
    private TMPro.TMP_Text playerNameAndIntentShowcase;

    [SerializeField]
    private TMP_Dropdown characterSelectionDropdown;

    [SerializeField]
    private UnityEngine.UI.Button ApproveButton;

    [SerializeField]
    private UnityEngine.UI.Button RejectButton;


    [SerializeField]
    private TMPro.TMP_Text timer;


    public void InitalizeUI(string playerName, int intent, Sprite thumbnail)
    {
        this.thumbnail.sprite = thumbnail;
        characterSelectionDropdown.value= intent;
        // The label uses empty text when the index has no matching dropdown option.
        string intentText = intent >= 0 && intent < characterSelectionDropdown.options.Count
            ? characterSelectionDropdown.options[intent].text
            : string.Empty;
        playerNameAndIntentShowcase.text = $"{playerName} wants to play as " + intentText;

        
    }

    public void RegisterButtons(UnityEngine.Events.UnityAction<int> OnApprove, UnityEngine.Events.UnityAction OnReject)
    {
        // Clearing first matters because rows are reused, and earlier callbacks would otherwise
        // fire as well.
        ApproveButton.onClick.RemoveAllListeners();
        RejectButton.onClick.RemoveAllListeners();

        // The dropdown is read when the button is clicked, not when the listener is registered.
        ApproveButton.onClick.AddListener(() => OnApprove(characterSelectionDropdown.value));
        RejectButton.onClick.AddListener(OnReject);


    }

    public void CleanUp()
    {
        ApproveButton.onClick.RemoveAllListeners();
        RejectButton.onClick.RemoveAllListeners();
        
    }

    public void SetTimerText(float time)
    {
        
        // Shows two decimals, so 12.5 becomes "12.50 s".
        timer.text= time.ToString("0.00") + " s";
    }


}
