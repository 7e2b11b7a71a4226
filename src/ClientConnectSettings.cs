/// <summary>
/// Connection inputs: server IP, port, a name and a host character index.
/// </summary>
public struct ClientConnectSettings
{
    public string serverIP;
    public string name;
    public int port;
    public int hostCharacterIndex;
}
