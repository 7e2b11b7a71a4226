/*
 * Builds an input action asset in code with one map of three mouse-bound actions: the left and
 * right buttons as button actions and the mouse movement delta as a value action. The constructor
 * fills the private action fields once. SpectatorActions is a small view over them whose Enable
 * and Disable switch the whole map, so none of the actions reports input until Enable is called.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Input actions of the spectator probe (the Spectator map): cycle targets forward or backward and
/// turn the camera with the mouse.
/// </summary>
public class SpectateInput
{
    public InputActionAsset asset { get; }
    private readonly InputActionMap m_Spectator;
    private readonly InputAction m_Spectator_CameraCycleForward;
    private readonly InputAction m_Spectator_CameraCycleBackward;
    private readonly InputAction m_Spectator_MouseRotation;

    public SpectateInput()
    {
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        m_Spectator = asset.AddActionMap("Spectator");
        m_Spectator_CameraCycleForward = m_Spectator.AddAction("CameraCycleForward", InputActionType.Button, "<Mouse>/leftButton");
        m_Spectator_CameraCycleBackward = m_Spectator.AddAction("CameraCycleBackward", InputActionType.Button, "<Mouse>/rightButton");
        m_Spectator_MouseRotation = m_Spectator.AddAction("MouseRotation", InputActionType.Value, "<Mouse>/delta");
    }

    /// <summary>
    /// Each read makes a new struct, but every copy points at the same wrapper, so enabling the map
    /// through one copy enables the actions seen through all of them.
    /// </summary>
    public SpectatorActions Spectator => new SpectatorActions(this);

    public struct SpectatorActions
    {
        private readonly SpectateInput m_Wrapper;
        public SpectatorActions(SpectateInput wrapper) { m_Wrapper = wrapper; }
        public InputAction CameraCycleForward => m_Wrapper.m_Spectator_CameraCycleForward;
        public InputAction CameraCycleBackward => m_Wrapper.m_Spectator_CameraCycleBackward;
        public InputAction MouseRotation => m_Wrapper.m_Spectator_MouseRotation;
        public void Enable() => m_Wrapper.m_Spectator.Enable();
        public void Disable() => m_Wrapper.m_Spectator.Disable();
    }
}
