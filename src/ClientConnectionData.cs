using Unity.Netcode;

/// <summary>
/// What a joining player sends with its connection request; the host reads it back in approval.
/// </summary>
public struct ClientConnectionData : INetworkSerializable
{
    public string playerName;
    public string serverIP;
    public ushort serverPort;
    public ApperanceValues playerLook;
    public int playerCharacterSelection;

    /// <summary>
    /// Reading and writing follow this same order; the look serializes itself.
    /// </summary>
    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        serializer.SerializeValue(ref playerName);
        serializer.SerializeValue(ref serverIP);
        serializer.SerializeValue(ref serverPort);
        serializer.SerializeValue(ref playerCharacterSelection);
        serializer.SerializeValue(ref playerLook);
    }
}
