/*
 * Keeps exactly one post-processing volume active, chosen by
 * GenericGameSettings.UsePostProcessing, and switches it whenever that setting changes.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class PostProcessingController : MonoBehaviour
{
    [SerializeField]
    private Volume[] postVolumes;

    // Start is called before the first frame update
    void Start()
    {
        if(!GenericGameSettings.Instance)
        {
            Debug.LogWarning("There is no settings object.");
            return;
        }
        ToggleVolume(GenericGameSettings.Instance.UsePostProcessing);
        GenericGameSettings.Instance.UsePostProcessingValueChanged.AddListener((oldVal, newVal) => 
        {
            ToggleVolume(newVal);
        });
    }

    /// <summary>
    /// Treats the setting as an index: only the volume at that index is enabled. An index outside
    /// the array disables all of them.
    /// </summary>
    private void ToggleVolume(int index)
    {
        for (int i = 0; i < postVolumes.Length; i++)
        {
            postVolumes[i].gameObject.SetActive(i == index);
            
        }
    }
}
