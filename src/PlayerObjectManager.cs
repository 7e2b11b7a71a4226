/*
 * Drives how a player object appears and behaves on each peer: cameras, models, input, movement, a
 * spectator probe, the minimap and debug lines. The server kills or revives a player by
 * broadcasting EnablePlayerClientRpc and setting IsDead. Every client then toggles the collider
 * and model, but only the owner runs EnablePlayer. That swaps the camera rig for a spectator
 * probe, freezes or restores the rigidbody and stops or starts smiler scanning. Cameras are
 * detached from the player while in use and reparented under it when packed away. Local setup
 * waits until the server game manager has spawned.
 */
using Cinemachine;
using Unity.Netcode;
using UnityEngine;

public partial class PlayerObjectManager : NetworkBehaviour{
    
    [Header("Cameras parts")]
    [SerializeField] public CinemachineVirtualCamera fpsVCam, frontVCam, topCam;
    
    [Header("Object parts")]
    public GameObject playerModel;
    public GameObject handsModel;

    [Header("Comps")]
    [SerializeField] private LocalPlayerInput pInput;
    [SerializeField] private CameraHandlerPlayer cameraHandler;
    [SerializeField] private PlayerNetworkStateManager stateManager;
    public GameObject protectiveLayer;

    [Header("Prefabs")]
    [SerializeField] private GameObject spectatorProbePrefab;


    [Header("Spectator")]
    [SerializeField] private GameObject spawnedSpectatorProbe;
    [SerializeField] private RigidbodyConstraints InitialConstraints;
    [Header("Debugging"), Space(5), SerializeField] private bool debug;
    [SerializeField] private PlayerMovement movement;
    [SerializeField] private SpectatorMovement sMovement;
    [SerializeField] private LineRenderer playerForwardMovementLineRenderer, playerForwardRotatedLineRenderer;

    /// <summary>
    /// The starting constraints are cached so a respawn can restore them after FreezeAll.
    /// </summary>
    private void Awake() {
        movement = GetComponent<PlayerMovement>();

        InitialConstraints = GetComponent<Rigidbody>().constraints;
    }

    /// <summary>
    /// Cameras are activated and unparented, so they no longer follow this transform. They are then
    /// handed to cameraHandler if one is assigned; without one they stay active and only a warning
    /// is logged.
    /// </summary>
    public void SetupCameras(){
        fpsVCam.gameObject.SetActive(true);
        frontVCam.gameObject.SetActive(true);
        topCam.gameObject.SetActive(true);
        fpsVCam.transform.parent = null;
        frontVCam.transform.parent = null;
        topCam.transform.parent = null;

        if(cameraHandler){
            cameraHandler.enabled = true;
            cameraHandler.AssignCameraReferences(this);
            cameraHandler.Init();
        }
        else
            Debug.LogWarning("No Camera Handler is attached to this POM");
    }
    /// <summary>
    /// Reverses SetupCameras: the cameras are deactivated and reparented under the player, so they
    /// travel with it while unused.
    /// </summary>
    public void RepackageCamera(){
        fpsVCam.gameObject.SetActive(false);
        frontVCam.gameObject.SetActive(false);
        topCam.gameObject.SetActive(false);
        fpsVCam.transform.parent = transform;
        frontVCam.transform.parent = transform;
        topCam.transform.parent = transform;

    }
    /// <summary>
    /// Runs on the server, since IsDead is server-writable; the RPC goes out before the death flag
    /// changes.
    /// </summary>
    public void ServerPlayerKillSequence(){
        EnablePlayerClientRpc(false);
        GetComponent<PlayerNetworkStateManager>().IsDead.Value = true;
    }
    public void ServerRespawnPlayer(){
        EnablePlayerClientRpc(true);
        GetComponent<PlayerNetworkStateManager>().IsDead.Value = false;
    }
    /// <summary>
    /// Reached only on the owning client. Disabling packs the cameras, spawns a probe if none
    /// exists, freezes the body and stops scanning. Enabling restores the cached constraints,
    /// removes the probe, teleports the player, rebuilds the cameras and resumes scanning.
    /// </summary>
    public void EnablePlayer(bool enabled){
        GetComponent<PlayerMovement>().enabled = enabled;
        if(!enabled){
            RepackageCamera();
            SpawnSpectateProbe();
            GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll; 
            SmilerCloseIndicator.Instance.StopScanning();
        }
        else{
            GetComponent<Rigidbody>().constraints = InitialConstraints;
            DestroySpectateCam();
            // Respawns always land at (0, 3, 0), the same point SetupLocalPlayer uses for the
            // first spawn.
            PlayerTeleportTo(new Vector3(0,3f,0f));
            SetupCameras();
            SmilerCloseIndicator.Instance.StartScanning(transform);
        }
    }
    /// <summary>
    /// Without a PlayerMovement reference the destination is only logged.
    /// </summary>
    public void PlayerTeleportTo(Vector3 destination){
        Debug.Log(destination);
        if(movement){
            movement.Teleport(destination);
        }
    }
    /// <summary>
    /// SendTo.Owner makes a server-issued teleport execute only on the client that owns this
    /// object.
    /// </summary>
    [Rpc(SendTo.Owner)]
    public void ServerTeleportPlayerToRpc(Vector3 destination){
        PlayerTeleportTo(destination);
    }
    public void DestroySpectateCam(){
        // The reference is cleared after teardown so SpawnSpectateProbe will create a fresh probe
        // next time.
        spawnedSpectatorProbe.GetComponent<SpectateController>().DestroyProbe();
        spawnedSpectatorProbe = null;
    }
    public void SpawnSpectateProbe(){

        // The guard keeps a second probe from being created, for example when SceneLoad runs for a
        // player who is already dead.
        if(!spawnedSpectatorProbe)
            spawnedSpectatorProbe = Instantiate(spectatorProbePrefab, transform.position, transform.rotation);
    }

    [ClientRpc]
    public void EnablePlayerClientRpc(bool enabled){
        // The collider and model are toggled on every client so others neither see nor touch a
        // dead player; the rest is owner-only.
        GetComponent<Collider>().enabled = enabled;
        playerModel.SetActive(enabled);
        if(!IsOwner) return;
        EnablePlayer(enabled);
    }
    public void ApplyNewColor(ApperanceValues value){
        ApplyNewColorToAllInstancesRpc(value);
    }
    /// <summary>
    /// TargetClientIds limits delivery to the owner's client, so only that machine's input
    /// component changes.
    /// </summary>
    public void ServerTriggerLocalControlls(bool on){
        ClientRpcParams clientRpcParams = new ClientRpcParams{
            Send = new ClientRpcSendParams {
                TargetClientIds = new ulong[]{ NetworkObject.OwnerClientId }
            }
        };
        LocalControllsActivateClientRpc(on, clientRpcParams);
    }
    [ClientRpc]
    public void LocalControllsActivateClientRpc(bool on, ClientRpcParams par = default){
        GetComponent<LocalPlayerInput>().enabled = on;
    }
    #region scene changes management
        public void SceneUnload(){
            RepackageCamera();
        }
        public void SceneLoad(){
            
            // After a scene load, living players get their cameras back while dead players get a
            // probe if they lack one.
            if(!GetComponent<PlayerNetworkStateManager>().IsDead.Value){
                SetupCameras();
            }
            else
            {
                if(spectatorProbePrefab && !spawnedSpectatorProbe)
                    SpawnSpectateProbe();
            }
        }
    #endregion
    public override void OnNetworkSpawn()
    {
        // Only the owner's instance keeps LightActivator enabled.
        GetComponent<LightActivator>().enabled = IsOwner; 
        if(!IsOwner) return;
        // If the game manager is not spawned yet, SetupLocalPlayer is deferred to its spawned
        // event instead of running now.
        if(ServerGameManager.Instance.GetComponent<NetworkBehaviour>().IsSpawned){
            SetupLocalPlayer();
        }
        else{
            ServerGameManager.Instance.serverGameManagerSpawned.AddListener(SetupLocalPlayer);
        }
    }
    public void SetupLocalPlayer(){
        SetupCameras();
        pInput.enabled = true;
        if(handsModel)
            handsModel.SetActive(true);
        if(playerModel)
            playerModel.SetActive(true);
        if(movement){
            movement.enabled = true;
            movement.Teleport(new Vector3(0f, 3f, 0f));
        }
        if(sMovement){
            sMovement.enabled = true;
        }
        // Smiler players use the smiler minimap state; all others use the player minimap state.
        if(GetComponent<PlayerSmiler>())
            MapController.Instance.ActivateSystem(ServerGameManager.Instance.smilerMinimapState.Value);
        else
            MapController.Instance.ActivateSystem(ServerGameManager.Instance.playerMinimapState.Value);

        ServerGameManager.Instance.AttachGameUI();
        SmilerCloseIndicator.Instance.StartScanning(transform);
        LobbyCamController.Instance.ShutDown();
    }

    public void ServerCommandActivateClientMap(bool ShouldActivate){
        ActivateMapsClientRpc(ShouldActivate);
    }

    [ClientRpc]
    public void ActivateMapsClientRpc(bool ShouldActivate){
        // The ClientRpc reaches every client, but only the owner acts, so the map toggles on the
        // owning machine alone.
        if(!IsOwner)return;
        MapController.Instance.ActivateSystem(ShouldActivate);
    }
    public override void OnNetworkDespawn()
    {
        // When the local player despawns, its map is switched off and the key UI is reset.
        if(!IsOwner) return;
        MapController.Instance.ActivateSystem(false);
        KeyUIHandler.Instance.ResetObject();
    }
    
    private void Update() {
        if(debug){
            // The origin is the player position flattened to y = 0, then lifted 0.1 so the lines
            // sit just above the ground.
            Vector3 originPoint = Helpers.SetVectorY(transform.position, 0.0f) + new Vector3(0,0.1f,0);
            // draw player center
            playerForwardMovementLineRenderer.SetPosition(0, originPoint);
            playerForwardRotatedLineRenderer.SetPosition(0, originPoint);

            // Draw player forward direction
            Vector3 playerVelocityDir = movement.GetCurrentVelocityDiff().normalized * GetComponent<PlayerMovement>().GetCurrentActualSpeed();
            // Flattened and halved: a direction of (0.6, 0, 0.8) at speed 5 gives (3, 0, 4), which
            // becomes an end offset of (1.5, 0, 2).
            playerVelocityDir = Helpers.SetVectorY(playerVelocityDir, 0.0f) / 2f;
            playerForwardMovementLineRenderer.SetPosition(1, originPoint + playerVelocityDir);
        }
    }
}
