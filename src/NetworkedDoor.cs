using Unity.Netcode;
using UnityEngine;

/// <summary>
/// A door any player can open or close; the server owns the open state and every peer turns the
/// door to match it.
/// </summary>
public class NetworkedDoor : NetworkBehaviour
{
    [SerializeField] private Transform doorPivot;
    [SerializeField] private float openAngle = 90f;

    public NetworkVariable<bool> isOpen = new NetworkVariable<bool>(false);

    public override void OnNetworkSpawn()
    {
        isOpen.OnValueChanged += (oldVal, newVal) => TurnDoor(newVal);
        TurnDoor(isOpen.Value);
    }

    public void TouchDoor()
    {
        ToggleDoorServerRpc();
    }

    [ServerRpc(RequireOwnership = false)]
    public void ToggleDoorServerRpc()
    {
        isOpen.Value = !isOpen.Value;
    }

    private void TurnDoor(bool open)
    {
        doorPivot.localRotation = Quaternion.Euler(0, open ? openAngle : 0, 0);
    }
}
