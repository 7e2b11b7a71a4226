/*
 * Per-client status sent over Netcode as a raw byte copy, so its fields must stay unmanaged value
 * types.
 */
using Unity.Netcode;

public struct PlayerStatusData : INetworkSerializeByMemcpy
{
    public ulong clientId;
    public int playerSelection;
    public bool alive;
}
