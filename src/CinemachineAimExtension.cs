/*
 * Replaces the camera's raw orientation in Cinemachine's Aim stage with an Euler rotation read
 * from an assigned movement component, and only while the virtual camera has a Follow target.
 */
using UnityEngine;
using Cinemachine;

    public class CinemachineAimExtension : CinemachineExtension
    {
        [SerializeField] private LocalPlayerInput _localPlayerInput = null;
        [SerializeField] private PlayerMovement movement;
       [SerializeField] private SpectatorMovement sMovement;
        protected override void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
        {
            if (vcam.Follow)
            {
                if (stage == CinemachineCore.Stage.Aim)
                {
                    if (movement)
                    {
                   state.RawOrientation = Quaternion.Euler(movement.CamOrientation);
                    }

                    // Checked after movement, so when both components are assigned the spectator's
                    // orientation overwrites the player's.
                    if (sMovement)
                    {
                  state.RawOrientation = Quaternion.Euler(sMovement.CamOrientation);

                    }}
            }
        }
}
