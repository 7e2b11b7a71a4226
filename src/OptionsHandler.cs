using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The options menu of the Lobby. It stays through the game hosted or joined from there, where its
/// close button hands back to the in-game UI, which destroys it after the game; the next Lobby
/// brings a new one.
/// </summary>
public class OptionsHandler : MonoBehaviour
{
    public static OptionsHandler instance;

    [SerializeField] private Button closeButton;

    private void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void MakeOptionsForInGame(UnityAction closeAction)
    {
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(closeAction);
    }
}
