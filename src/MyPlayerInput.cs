/*
 * Builds the player character's "Game" action map in code, with keyboard and mouse bindings plus
 * gamepad sticks for movement and aiming. The constructor creates the asset and adds every action.
 * Enable, Disable and Dispose act on the whole asset. The Game property hands out a struct view
 * whose members read the wrapper's stored actions. Movement and Aiming are Value actions that
 * callers read continuously. The other seven actions are Buttons that callers read as presses.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Input actions of the player character (the Game map): move and aim sticks, jump, run, crouch,
/// interact, attack, emote and run lock.
/// </summary>
public class MyPlayerInput
{
    public InputActionAsset asset { get; }
    private readonly InputActionMap m_Game;
    private readonly InputAction m_Game_Movement, m_Game_Aiming, m_Game_Jump, m_Game_Run, m_Game_Crouch;
    private readonly InputAction m_Game_Interact, m_Game_Attack, m_Game_Emote, m_Game_RunLock;

    public MyPlayerInput()
    {
        // The asset is created at runtime and belongs to this wrapper, so Dispose destroys it and
        // any later use of the actions is invalid.
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        m_Game = asset.AddActionMap("Game");
        m_Game_Movement = m_Game.AddAction("Movement", InputActionType.Value);
        // The 2DVector composite joins four keys into one Vector2. Holding W and D together drives
        // the up and right parts at once and gives a diagonal vector, while W alone points
        // straight up.
        m_Game_Movement.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s").With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
        // The gamepad stick is a second binding on the same action, so reading Movement gives
        // whichever control is actuated, with no separate code path needed.
        m_Game_Movement.AddBinding("<Gamepad>/leftStick");
        // Mouse delta is a per-frame movement offset, while the right stick gives an axis value,
        // so code reading Aiming receives values on different scales depending on the device.
        m_Game_Aiming = m_Game.AddAction("Aiming", InputActionType.Value, "<Mouse>/delta");
        m_Game_Aiming.AddBinding("<Gamepad>/rightStick");
        m_Game_Jump = m_Game.AddAction("Jump", InputActionType.Button, "<Keyboard>/space");
        m_Game_Run = m_Game.AddAction("Run", InputActionType.Button, "<Keyboard>/leftShift");
        m_Game_Crouch = m_Game.AddAction("Crouch", InputActionType.Button, "<Keyboard>/c");
        m_Game_Interact = m_Game.AddAction("Interact", InputActionType.Button, "<Keyboard>/e");
        m_Game_Attack = m_Game.AddAction("Attack", InputActionType.Button, "<Mouse>/leftButton");
        m_Game_Emote = m_Game.AddAction("Emote", InputActionType.Button, "<Keyboard>/g");
        m_Game_RunLock = m_Game.AddAction("RunLock", InputActionType.Button, "<Keyboard>/leftAlt");
    }

    public void Enable() => asset.Enable();
    public void Disable() => asset.Disable();
    public void Dispose() => Object.Destroy(asset);

    /// <summary>
    /// A new struct is made on every access, but it holds only the wrapper reference, so all copies
    /// share the same actions.
    /// </summary>
    public GameActions Game => new GameActions(this);

    public struct GameActions
    {
        private readonly MyPlayerInput m_Wrapper;
        public GameActions(MyPlayerInput wrapper) { m_Wrapper = wrapper; }
        public InputAction Movement => m_Wrapper.m_Game_Movement;
        public InputAction Aiming => m_Wrapper.m_Game_Aiming;
        public InputAction Jump => m_Wrapper.m_Game_Jump;
        public InputAction Run => m_Wrapper.m_Game_Run;
        public InputAction Crouch => m_Wrapper.m_Game_Crouch;
        public InputAction Interact => m_Wrapper.m_Game_Interact;
        public InputAction Attack => m_Wrapper.m_Game_Attack;
        public InputAction Emote => m_Wrapper.m_Game_Emote;
        public InputAction RunLock => m_Wrapper.m_Game_RunLock;
    }
}
