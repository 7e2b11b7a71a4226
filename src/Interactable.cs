using UnityEngine;

/// <summary>
/// Something the player can look at and use; its highlight shows while the view ray is on it.
/// </summary>
public class Interactable : MonoBehaviour
{
    [SerializeField] private GameObject highlight;

    public void Highlight() => highlight.SetActive(true);

    public void UnHighlight() => highlight.SetActive(false);
}
