using Unity.Netcode;

public partial class PlayerObjectManager
{
    /// <summary>
    /// Every peer paints its copy of this player: colours and which outfit parts show. Characters
    /// without outfit parts have no BodyColorManager and keep their look.
    /// </summary>
    [Rpc(SendTo.Everyone)]
    public void ApplyNewColorToAllInstancesRpc(ApperanceValues value)
    {
        BodyColorManager body = GetComponentInChildren<BodyColorManager>(true);
        if (body == null) return;
        body.SetColorsUsingApperance(value);
        body.SetVisibilityUsingApperance(value);
    }
}
