/*
 * Builds the console's input actions in code. One action map holds a show/hide button on the
 * backquote key and an enter button bound to both enter keys. Enable and Disable switch the whole
 * asset on or off, and ConsoleCommands hands out a lightweight view of the two actions.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Input actions of the console (the ConsoleCommands map): show or hide the console and enter a line.
/// </summary>
public class ConsoleInput
{
    public InputActionAsset asset { get; }
    private readonly InputActionMap m_ConsoleCommands;
    private readonly InputAction m_ConsoleCommands_ShowHideconsole;
    private readonly InputAction m_ConsoleCommands_Enter;

    public ConsoleInput()
    {
        // The asset is created at runtime, so the actions exist only after this constructor has
        // run, and they stay disabled until Enable is called.
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        m_ConsoleCommands = asset.AddActionMap("ConsoleCommands");
        m_ConsoleCommands_ShowHideconsole = m_ConsoleCommands.AddAction("ShowHideconsole", InputActionType.Button, "<Keyboard>/backquote");
        m_ConsoleCommands_Enter = m_ConsoleCommands.AddAction("Enter", InputActionType.Button, "<Keyboard>/enter");
        m_ConsoleCommands_Enter.AddBinding("<Keyboard>/numpadEnter");
    }

    public void Enable() => asset.Enable();
    public void Disable() => asset.Disable();

    public ConsoleCommandsActions ConsoleCommands => new ConsoleCommandsActions(this);

    public struct ConsoleCommandsActions
    {
        private readonly ConsoleInput m_Wrapper;
        public ConsoleCommandsActions(ConsoleInput wrapper) { m_Wrapper = wrapper; }
        public InputAction ShowHideconsole => m_Wrapper.m_ConsoleCommands_ShowHideconsole;
        public InputAction Enter => m_Wrapper.m_ConsoleCommands_Enter;
    }
}
