// Stand-in for Cinemachine: virtual cameras (Follow, LookAt, Priority) with their noise component,
// extensions whose PostPipelineStageCallback runs at the Aim stage, and a brain that each frame moves
// and turns the camera it sits on (Camera.main) to the live virtual camera's state.
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    public struct CameraState
    {
        public Vector3 RawPosition;
        public Quaternion RawOrientation;
    }

    public static class CinemachineCore
    {
        public enum Stage { Body, Aim, Noise }
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public Transform Follow;
        public Transform LookAt;
        public int Priority = 10;

        /// <summary>The camera's state for this frame: placed at its follow target, turned to its look-at target, then the extensions.</summary>
        public CameraState ComputeState(float deltaTime)
        {
            var state = new CameraState
            {
                RawPosition = Follow ? Follow.position : transform.position,
                RawOrientation = transform.rotation,
            };
            if (LookAt) state.RawOrientation = Quaternion.LookRotation(LookAt.position - state.RawPosition);
            foreach (var stage in new[] { CinemachineCore.Stage.Body, CinemachineCore.Stage.Aim, CinemachineCore.Stage.Noise })
                foreach (var ext in GetComponents<CinemachineExtension>().Where(e => e.enabled))
                    ext.InvokePostPipelineStageCallback(this, stage, ref state, deltaTime);
            return state;
        }
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponent<T>();
    }

    public abstract class CinemachineComponentBase : MonoBehaviour { }

    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public float m_AmplitudeGain = 1;
        public float m_FrequencyGain = 1;
    }

    public abstract class CinemachineExtension : MonoBehaviour
    {
        protected abstract void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime);
        internal void InvokePostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
            => PostPipelineStageCallback(vcam, stage, ref state, deltaTime);
    }

    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineVirtualCameraBase ActiveVirtualCamera =>
            FindObjectsOfType<CinemachineVirtualCameraBase>().Where(v => v.enabled).OrderByDescending(v => v.Priority).FirstOrDefault();

        void LateUpdate()
        {
            var live = ActiveVirtualCamera;
            if (live == null) return;
            var s = live.ComputeState(Time.deltaTime);
            transform.position = s.RawPosition;
            transform.rotation = s.RawOrientation;
        }
    }
}
