/*
 * Pairs a console command's delegate with its id, description and format. There are four variants
 * by argument count: none, or one to three typed values passed to the delegate unchanged. Each
 * Invoke just calls the stored delegate, so whoever calls Invoke must turn typed input into
 * T1..T3.
 */
using System;

/// <summary>
/// Console commands taking no argument or one to three string arguments.
/// </summary>
public class DebugCommand : DebugCommandBase
{
    private readonly Action command;

    /// <summary>
    /// The delegate is stored as given, and Invoke calls it directly, so a null command fails only
    /// when it is invoked.
    /// </summary>
    public DebugCommand(string id, string description, string format, Action command) : base(id, description, format)
    {
        this.command = command;
    }

    public void Invoke() => command.Invoke();
}

public class DebugCommand<T1> : DebugCommandBase
{
    private readonly Action<T1> command;

    public DebugCommand(string id, string description, string format, Action<T1> command) : base(id, description, format)
    {
        this.command = command;
    }

    public void Invoke(T1 value) => command.Invoke(value);
}

public class DebugCommand<T1, T2> : DebugCommandBase
{
    private readonly Action<T1, T2> command;

    public DebugCommand(string id, string description, string format, Action<T1, T2> command) : base(id, description, format)
    {
        this.command = command;
    }

    public void Invoke(T1 value1, T2 value2) => command.Invoke(value1, value2);
}

public class DebugCommand<T1, T2, T3> : DebugCommandBase
{
    private readonly Action<T1, T2, T3> command;

    public DebugCommand(string id, string description, string format, Action<T1, T2, T3> command) : base(id, description, format)
    {
        this.command = command;
    }

    public void Invoke(T1 value1, T2 value2, T3 value3) => command.Invoke(value1, value2, value3);
}
