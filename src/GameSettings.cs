/// <summary>
/// Everything the host chose before starting; a plain struct, so copies are independent.
/// </summary>
public struct GameSettings
{
    public string hostPlayerName;
    public int hostCharacterIndex;
    public bool hasLook;
    public ApperanceValues hostApperance;
    public bool allowPlayerCustomizations;
    public bool initialBlackout;
    public bool approveJoin;
    public bool enableMap;
    public ushort port;
    public int maxPlayers;
    public int gameLengthInSeconds;
    public bool allowInGameJoin;
    public bool allowPowerUps;
}
