/// <summary>
/// Id, help text and usage of one console command; the id is what a typed line is matched against.
/// </summary>
public class DebugCommandBase
{
    private readonly string _commandId;
    private readonly string _commandDescription;
    private readonly string _commandFormat;

    public string commandId => _commandId;
    public string commandDescription => _commandDescription;
    public string commandFormat => _commandFormat;

    public DebugCommandBase(string id, string description, string format)
    {
        _commandId = id;
        _commandDescription = description;
        _commandFormat = format;
    }
}
