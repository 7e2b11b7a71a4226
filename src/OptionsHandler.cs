using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The options menu; in game its close button hands back to the in-game UI.
/// </summary>
public class OptionsHandler : MonoBehaviour
{
    public static OptionsHandler instance;

    [SerializeField] private Button closeButton;

    private void Awake()
    {
        instance = this;
    }

    public void MakeOptionsForInGame(UnityAction closeAction)
    {
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(closeAction);
    }
}
