/*
 * Builds an input action asset in code with one action map, "MapControls", holding three button
 * actions bound to Tab, Escape and L. The constructor creates and fills the asset. Enable, Disable
 * and Dispose act on the whole asset. The MapControls property returns a small struct that reads
 * the wrapper's stored actions. Callers should enable the asset or the map before subscribing,
 * because disabled actions do not fire.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Input actions of the in-game panels (the MapControls map): the stats tab while held, the options
/// menu, and the server commands or leaderboard panel.
/// </summary>
public class MapInput
{
    public InputActionAsset asset { get; }
    private readonly InputActionMap m_MapControls;
    private readonly InputAction m_MapControls_Show_Hide_Game_Stats;
    private readonly InputAction m_MapControls_Show_Hide_Options;
    private readonly InputAction m_MapControls_Show_Hide_ServerCommands_Leaderboard;

    public MapInput()
    {
        // The asset is a ScriptableObject created at runtime and owned by this wrapper alone,
        // which is why Dispose destroys it.
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        m_MapControls = asset.AddActionMap("MapControls");
        m_MapControls_Show_Hide_Game_Stats = m_MapControls.AddAction("Show_Hide_Game_Stats", InputActionType.Button, "<Keyboard>/tab");
        m_MapControls_Show_Hide_Options = m_MapControls.AddAction("Show_Hide_Options", InputActionType.Button, "<Keyboard>/escape");
        m_MapControls_Show_Hide_ServerCommands_Leaderboard = m_MapControls.AddAction("Show_Hide_ServerCommands_Leaderboard", InputActionType.Button, "<Keyboard>/l");
    }

    public void Enable() => asset.Enable();
    public void Disable() => asset.Disable();
    public void Dispose() => Object.Destroy(asset);

    /// <summary>
    /// Each access builds a new struct, but it only holds a reference to this wrapper, so every
    /// copy reaches the same actions.
    /// </summary>
    public MapControlsActions MapControls => new MapControlsActions(this);

    public struct MapControlsActions
    {
        private readonly MapInput m_Wrapper;
        public MapControlsActions(MapInput wrapper) { m_Wrapper = wrapper; }
        public InputAction Show_Hide_Game_Stats => m_Wrapper.m_MapControls_Show_Hide_Game_Stats;
        public InputAction Show_Hide_Options => m_Wrapper.m_MapControls_Show_Hide_Options;
        public InputAction Show_Hide_ServerCommands_Leaderboard => m_Wrapper.m_MapControls_Show_Hide_ServerCommands_Leaderboard;
        public void Enable() => m_Wrapper.m_MapControls.Enable();
        public void Disable() => m_Wrapper.m_MapControls.Disable();
    }
}
