using Cinemachine;
using UnityEngine;

/// <summary>
/// Chooses which of the player's virtual cameras is live; the first-person one by default.
/// </summary>
public class CameraHandlerPlayer : MonoBehaviour
{
    [SerializeField] private int livePriority = 20;
    [SerializeField] private int standbyPriority = 0;

    private CinemachineVirtualCamera fpsVCam, frontVCam, topCam;

    public void AssignCameraReferences(PlayerObjectManager playerObjectManager)
    {
        fpsVCam = playerObjectManager.fpsVCam;
        frontVCam = playerObjectManager.frontVCam;
        topCam = playerObjectManager.topCam;
    }

    public void Init()
    {
        fpsVCam.Priority = livePriority;
        frontVCam.Priority = standbyPriority;
        topCam.Priority = standbyPriority;
    }
}
