using System;

/// <summary>
/// Runs its action the first time Execute is called and never again.
/// </summary>
public class ExecuteOnce
{
    private readonly Action action;
    private bool executed;

    public ExecuteOnce(Action action)
    {
        this.action = action;
    }

    public void Execute()
    {
        if (executed) return;
        executed = true;
        action.Invoke();
    }
}
