using UnityEngine;

/// <summary>
/// The Android touch UI: the attack button only for a Smiler, hidden while the player is dead.
/// </summary>
public class MobileUIController : MonoBehaviour
{
    [SerializeField] private GameObject smilerControls;
    [SerializeField] private GameObject backroomerControls;

    private PlayerNetworkStateManager localPlayerState;

    public void Initialize(PlayerType playerType)
    {
        bool isSmiler = playerType == PlayerType.SMILER;
        smilerControls.SetActive(isSmiler);
        backroomerControls.SetActive(!isSmiler);
    }

    public void AssignLocalPlayerNetworkState(PlayerNetworkStateManager stateManager)
    {
        localPlayerState = stateManager;
        localPlayerState.IsDead.OnValueChanged += (oldVal, newVal) => gameObject.SetActive(!newVal);
    }
}
