using UnityEngine;

/// <summary>
/// The player's own light follows this component's enabled state.
/// </summary>
public class LightActivator : MonoBehaviour
{
    [SerializeField] private Light playerLight;

    private void OnEnable() => playerLight.enabled = true;

    private void OnDisable() => playerLight.enabled = false;
}
