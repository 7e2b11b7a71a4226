using TMPro;
using UnityEngine;

/// <summary>
/// Shows how many players chose each character, one text per PlayerType index.
/// </summary>
public class PlayerCountsController : MonoBehaviour
{
    [SerializeField] private TMP_Text[] countTexts;

    public void Initiate()
    {
        ServerPlayerStatsController.instance.PlayerCountsChanged.RemoveListener(ShowCounts);
        ServerPlayerStatsController.instance.PlayerCountsChanged.AddListener(ShowCounts);
        ShowCounts(ServerPlayerStatsController.instance.currentCounts);
    }

    private void ShowCounts(int[] counts)
    {
        for (int i = 0; i < countTexts.Length && i < counts.Length; i++)
        {
            countTexts[i].text = counts[i].ToString();
        }
    }
}
