/*
 * Replicates a yaw angle from the owner to the server and eases the server-side rotation toward
 * it. A coroutine on the owner writes its y Euler angle into yRot once per network tick. Each
 * frame the server rotates toward that yaw at rotateSpeed degrees per second, leaving rotation
 * unchanged when within 1 degree.
 */
using System.Collections;
using Unity.Netcode;
using UnityEngine;

public class RotationSyncer : NetworkBehaviour
{
    private float oldYrot;
    private NetworkVariable<float> yRot= new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    [SerializeField] private float rotateSpeed = 30f;
    private float tickRate;
    private void Awake() {
        tickRate = NetworkManager.Singleton.NetworkTickSystem.TickRate;
    }
    public override void OnNetworkSpawn()
    {
        if(IsOwner)
            StartCoroutine(NetworkSyncer());
        if(IsServer)
            yRot.OnValueChanged += (old, newVal)=>{
                oldYrot = old;
                yRot.Value = newVal;
            };
    }
    public void Update()
    {
        if(!IsServer) return;
        Quaternion targetRotation = Quaternion.Euler(0, yRot.Value, 0);
        float targetAngle = Quaternion.Angle(transform.rotation, targetRotation);
        if(targetAngle > 1f){
            transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, rotateSpeed * Time.deltaTime);
        }
    }
    IEnumerator NetworkSyncer()
    {
        while (true)
        {
            yRot.Value = transform.rotation.eulerAngles.y;
            // At a tick rate of 30 this waits about 0.033 seconds between samples.
            yield return new WaitForSeconds(1/tickRate);
        }
    }
}
