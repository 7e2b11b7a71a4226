/*
 * Applies each character's appearance to a rigged model. Awake caches one material from each of
 * the mask, back hanger, gloves, cloth, belt and shoes renderers, and the setters then write
 * colours into those cached materials or switch the optional pieces on and off. ApperanceValues
 * carries the same appearance as plain data, serialises it field by field for Netcode, and
 * compares two appearances within a tolerance. The two Using-Apperance methods pass that struct to
 * the renderers, and Awake must run before any colour setter.
 */
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

public class BodyColorManager : MonoBehaviour
{
    [Header("Objects")]
    [SerializeField] private SkinnedMeshRenderer mask;
    [SerializeField] private SkinnedMeshRenderer backHanger;
    [SerializeField] private SkinnedMeshRenderer gloves;
    [SerializeField] private SkinnedMeshRenderer cloth;
    [SerializeField] private SkinnedMeshRenderer belt;
    [SerializeField] private SkinnedMeshRenderer shoes;

    [Header("Acquired at runtime")]
    [SerializeField] private Material eyesMat;
    [SerializeField] private Material maskMat;
    [SerializeField] private Material maskVentMat;
    [SerializeField] private Material backMat;
    [SerializeField] private Material glovesMat;
    [SerializeField] private Material bodyMat;
    [SerializeField] private Material beltMat;
    [SerializeField] private Material shoesMat;
    /// <summary>
    /// Reading Renderer.materials gives this renderer its own material instances, so colour changes
    /// touch only this character and not the shared assets. The mask renderer needs at least three
    /// slots: slot 0 is the mask, 1 the vent and 2 the eyes.
    /// </summary>
    public void Awake()
    {
        eyesMat = mask.materials[2];
        maskMat = mask.materials[0];
        maskVentMat = mask.materials[1];
        backMat = backHanger.materials[0];
        glovesMat = gloves.materials[0];
        bodyMat = cloth.materials[0];
        beltMat = belt.materials[0];
        shoesMat = shoes.materials[0];
    }
    /// <summary>
    /// Unlike SetColorsUsingApperance, this takes the emission colour as given instead of deriving
    /// it from the eye colour.
    /// </summary>
    public void SetColors(Color eyes, Color eyesEmmission, Color mask, Color maskVent, Color back, Color golves, Color belt, Color body, Color shoes)
    {
        eyesMat.SetColor("_BaseColor", eyes);
        eyesMat.SetColor("_EmissionColor", eyesEmmission);
        maskMat.SetColor("_BaseColor", mask);
        maskVentMat.SetColor("_BaseColor", maskVent);
        backMat.SetColor("_BaseColor", back);
        glovesMat.SetColor("_BaseColor", golves);
        beltMat.SetColor("_BaseColor", belt);
        bodyMat.SetColor("_BaseColor", body);
        shoesMat.SetColor("_BaseColor", shoes);
    }

    public void SetObjectVisibility(bool backVisible, bool glovesVisible, bool beltVisible)
    {
        // Only the GameObjects are switched off, and the cached materials stay valid, so colours
        // can still be set while a piece is hidden.
        backHanger.gameObject.SetActive(backVisible);
        belt.gameObject.SetActive(beltVisible);
        gloves.gameObject.SetActive(glovesVisible);
    }
    public void SetVisibilityUsingApperance(ApperanceValues cA) => SetObjectVisibility(cA.backpackVisible, cA.glovesVisible, cA.beltVisible);
    public void SetColorsUsingApperance(ApperanceValues cA)
    {
        // Emission is the eye colour scaled by intensity squared. Intensity 2 with eye colour
        // (0.5, 0.2, 0.1) gives emission (2.0, 0.8, 0.4), and the three-argument Color constructor
        // sets alpha to 1.
        float intensitySquared = cA.eyesIntensity * cA.eyesIntensity;
        Color eyesBaseColor = new Color(cA.eyesCol.r * intensitySquared, cA.eyesCol.g * intensitySquared, cA.eyesCol.b * intensitySquared);
        eyesMat.SetColor("_BaseColor", cA.eyesCol);
        eyesMat.SetColor("_EmissionColor", eyesBaseColor);
        maskMat.SetColor("_BaseColor", cA.maskCol);
        maskVentMat.SetColor("_BaseColor", cA.maskVentCol);
        backMat.SetColor("_BaseColor", cA.BackpackCol);
        glovesMat.SetColor("_BaseColor", cA.glovesCol);
        beltMat.SetColor("_BaseColor", cA.beltCol);
        bodyMat.SetColor("_BaseColor", cA.bodyCol);
        shoesMat.SetColor("_BaseColor", cA.shoesCol);
    }
    /// <summary>
    /// Returns the per-renderer instance cached in Awake, not the shared asset; before Awake it
    /// holds whatever the inspector assigned.
    /// </summary>
    public Material GetBodyMaterial() => bodyMat;
}

[System.Serializable]
public struct ApperanceValues : INetworkSerializable
{
    public Color eyesCol;
    public float eyesIntensity;
    public Color maskCol;
    public Color maskVentCol;
    public Color BackpackCol;
    public Color glovesCol;
    public Color beltCol;
    public Color bodyCol;

    public bool backpackVisible;
    public bool glovesVisible;
    public bool beltVisible;
    public Color shoesCol;

    /// <summary>
    /// One method both writes and reads, so this sequence is the wire format and both peers must
    /// agree on it; moving a line changes the layout.
    /// </summary>
    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        serializer.SerializeValue(ref eyesCol);
        serializer.SerializeValue(ref eyesIntensity);
        serializer.SerializeValue(ref maskCol);
        serializer.SerializeValue(ref maskVentCol);
        serializer.SerializeValue(ref BackpackCol);
        serializer.SerializeValue(ref glovesCol);
        serializer.SerializeValue(ref beltCol);
        serializer.SerializeValue(ref bodyCol);
        serializer.SerializeValue(ref backpackVisible);
        serializer.SerializeValue(ref glovesVisible);
        serializer.SerializeValue(ref beltVisible);
        serializer.SerializeValue(ref shoesCol);
    }

    /// <summary>
    /// Colours and intensity match when every channel differs by less than tolerance, so 0.50
    /// against 0.52 passes and 0.50 against 0.55 fails, while the visibility flags must match
    /// exactly. This is an overload that takes ApperanceValues, not an override of object.Equals.
    /// </summary>
    public bool Equals(ApperanceValues other)
    {
        if (!CloseColors(this.eyesCol, other.eyesCol)) return false;
        if (!FloatCompare(this.eyesIntensity, other.eyesIntensity)) return false;
        if (!CloseColors(this.maskCol, other.maskCol)) return false;
        if (!CloseColors(this.maskVentCol, other.maskVentCol)) return false;
        if (!CloseColors(this.BackpackCol, other.BackpackCol)) return false;
        if (!CloseColors(this.glovesCol, other.glovesCol)) return false;
        if (!CloseColors(this.beltCol, other.beltCol)) return false;
        if (!CloseColors(this.bodyCol, other.bodyCol)) return false;
        if (!CloseColors(this.shoesCol, other.shoesCol)) return false;

        if (this.backpackVisible != other.backpackVisible) return false;
        if (this.glovesVisible != other.glovesVisible) return false;
        if (this.beltVisible != other.beltVisible) return false;

        return true;
    }

    private bool CloseColors(Color a, Color b)
    {
        if (!FloatCompare(a.r, b.r)) return false;
        if (!FloatCompare(a.g, b.g)) return false;
        if (!FloatCompare(a.b, b.b)) return false;
        if (!FloatCompare(a.a, b.a)) return false;
        return true;
    }

    private bool FloatCompare(float a, float b) => Mathf.Abs(a - b) < tolerance;

    /// <summary>
    /// An absolute threshold shared by every colour channel and the eye intensity.
    /// </summary>
    private static float tolerance = 0.03f;
}
