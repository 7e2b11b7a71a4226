/*
 * Boots the game per test through the GameTest base, then acts as a player would: plain console
 * commands and slash-prefixed input lines go through Line, Wait advances game time, and each test
 * checks the active scene, singletons, network state and the log of printed lines. All tests share
 * the base's output and error lists. NoScriptErrors asserts that no script exception reached the
 * engine's handler during the test. Order matters inside a test: HostAs waits one second after
 * "shost" and Join waits 0.2 s, so later assertions see a running host and connected clients, and
 * many checks follow a Wait so that the game's timed steps have run.
 */
using System.IO;
using System.Linq;
using Cinemachine;
using TMPro;
using Unity.Collections;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>One short test for each job of the game, run from the start as a player would.</summary>
public class JobTests : GameTest
{
    [Fact]
    public void Job01_StartBringsUpTheLobby()
    {
        // Nothing is typed here, so booting alone must leave the Lobby scene active with every
        // listed singleton set.
        Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
        Assert.NotNull(DebugController.instance);
        Assert.NotNull(GenericGameSettings.Instance);
        Assert.NotNull(InGameUIController.Instance);
        Assert.NotNull(ServerGameManager.Instance);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<HostJoinController>());
        // Find prefers an active object of that name, and isActiveAndEnabled also needs it live in
        // the hierarchy, so both menu buttons must actually be shown.
        Assert.True(Find<Button>("Host").isActiveAndEnabled && Find<Button>("Join").isActiveAndEnabled);
        NoScriptErrors();
    }

    [Fact]
    public void Job02_ConsoleBasics()
    {
        Line("help");
        // Each help row is padded into columns: the id left-aligned to 12 characters and the
        // description to 50, then the format. The check runs over the joined log, so every
        // registered command must be printed in exactly this shape.
        foreach (var command in DebugController.instance.commandList)
            Assert.Contains(string.Format("{0,-12} - {1,-50} - {2}", command.commandId, command.commandDescription, command.commandFormat), Log);
        Line("nothing here");
        Assert.Contains("Command nothing here was not found.", Log);
        // One line is expected to turn off both audio and camera occlusion.
        Line("audio 0 occlude");
        Assert.False(GenericGameSettings.Instance.AudioOn);
        Assert.False(GenericGameSettings.Instance.CamOcclusionActivated);
        Line("clear");
        // After clear, the console's output text must be an empty string.
        Assert.Equal("", DebugController.instance.Get<TMP_Text>("outputText").text);
    }

    [Fact]
    public void Job03_SettingsSurviveARestartAndClear()
    {
        // A nonzero destination height is set first, so the later zero check shows the console
        // lines reset it.
        ConsoleWindowSizeController.instance.SetDestinationHeight(new Vector2(0, 300));
        // The bad "capfps x" and "setqual y" come after the valid "capfps 90" and "setqual 1". The
        // later checks expect 90 and 1, so a rejected entry must print a message and keep the
        // stored value.
        Line("audio 0", "occlude 0", "enableshake 0", "seffect 0", "showfps 1", "capfps 90", "setqual 1", "setprot 0", "setdebugaim 1",
             "setphys 25", "setpost 2", "setsens 3", "setip 127.0.0.7", "hidetimer 1", "capfps x", "setqual y", "resolution 800 600 0");
        Assert.Contains("x is an invalid FPS selection.", Log);
        Assert.Contains("y is an invalid quality level.", Log);
        Assert.Equal(800, UnityEngine.Screen.width);
        Assert.Equal(Vector2.zero, ConsoleWindowSizeController.instance.Get<Vector2>("destinationHeight"));

        // Boot resets the engine but keeps the same PlayerPrefs file, so everything checked below
        // must have been saved and read back, not held in memory.
        Boot();
        var s = GenericGameSettings.Instance;
        Assert.False(s.AudioOn || s.CamOcclusionActivated || s.EnableCamShake || s.ShowSmilerEffect || s.ShowProtectiveLayers);
        Assert.True(s.ShowFPS && s.DebugAiming && s.HideTimer);
        // setphys 25 is expected to read back as physics profile 10, while the other values come
        // back as typed.
        Assert.Equal((90, 1, 10, 2, 3f, "127.0.0.7"), (s.FpsCap, s.QualityLevel, s.PhysicsProfile, s.UsePostProcessing, s.Sensitivity, s.DefaultServerIP));
        // Saved settings are also applied to the engine on start: a frame cap of 90, quality level
        // 1, and the audio listener paused because audio was turned off.
        Assert.Equal((90, 1, true), (Application.targetFrameRate, QualitySettings.GetQualityLevel(), AudioListener.pause));
        Assert.True(Find<Text>("fpsText").enabled);
        // Post-processing setting 2 shows the "Preset 2" volume and hides "Preset 0".
        Assert.True(Find<Volume>("Preset 2").gameObject.activeSelf && !Find<Volume>("Preset 0").gameObject.activeSelf);

        // cprefs returns the settings to their defaults at once, without a restart, and updates
        // the FPS text to match.
        Line("cprefs");
        Assert.True(s.AudioOn && s.CamOcclusionActivated && !s.ShowFPS && !s.HideTimer);
        Assert.Equal(("127.0.0.1", 0, -1), (s.DefaultServerIP, s.UsePostProcessing, s.FpsCap));
        Assert.False(Find<Text>("fpsText").enabled);
    }

    [Fact]
    public void Job03_SettingsActOnTheGame()
    {
        HostAs(0);
        ulong other = Join("Bob", 0);
        // Bob is a second Backroomer, and his protective layer shows until setprot 0 hides it on
        // the host's screen.
        var protective = Player(other).GetComponent<PlayerObjectManager>().protectiveLayer;
        Assert.True(protective.activeSelf);
        Line("setprot 0");
        Assert.False(protective.activeSelf);
        Line("setsens 2.5");
        // The new sensitivity must reach the local PlayerMovement straight away.
        Assert.Equal(2.5f, Local.GetComponent<PlayerMovement>().Get<float>("sensitivity"));
        Line("enableshake 0", "occlude 0");
        // With shake off, the noise component on the first-person camera is disabled. With
        // occlusion off, the main camera stops occlusion culling.
        Assert.False(Local.GetComponent<PlayerObjectManager>().fpsVCam.GetComponent<CinemachineBasicMultiChannelPerlin>().enabled);
        Assert.False(Camera.main.useOcclusionCulling);
        Line("hidetimer 1");
        // hidetimer moves the timer canvas under TabMenu, so the timer shows only with that menu.
        Assert.Equal("TabMenu", TimerManager.instance.Get<GameObject>("timerCanvas").transform.parent.name);
        NoScriptErrors();
    }

    [Fact]
    public void Job04_HostAGame()
    {
        HostAs(0);
        // Character 0 makes the host a Backroomer on the default port 7777.
        Assert.True(Net.IsHost);
        Assert.Equal("NetworkLobby", SceneManager.GetActiveScene().name);
        Assert.Equal(7777, Net.GetComponent<UnityTransport>().ConnectionData.Port);
        Assert.Equal(PlayerType.BACKROOMER, State(0).PlayerType);
        var pom = Local.GetComponent<PlayerObjectManager>();
        Assert.True(pom.fpsVCam.gameObject.activeInHierarchy && Local.GetComponent<LocalPlayerInput>().enabled);
        // The local player's first-person camera must be the one Cinemachine is rendering.
        Assert.Equal(pom.fpsVCam, UnityEngine.Object.FindObjectOfType<CinemachineBrain>().ActiveVirtualCamera);
        // The host panel opens with its defaults: 20 players and a game length of 10 minutes.
        Assert.Equal("20", Find<TMP_InputField>("maxPlayersInput").text);
        Assert.Equal("10", Find<TMP_InputField>("gameLengthInput").text);
        NoScriptErrors();
    }

    [Fact]
    public void Job04_HostFormFallsBackAndWritesBack()
    {
        var (port, players) = (Find<TMP_InputField>("portNumber"), Find<TMP_InputField>("maxPlayers"));
        // The form gets an out-of-range port, a non-numeric player count, game length option 1,
        // host character 1, and power-ups off before Host is clicked.
        Line("/type portNumber 99999", "/type maxPlayers lots", "/select GameLength 1", "/select HostCharacter 1", "/toggle allowSpectatorsToggle 1", "/toggle allowPowerUps 0", "/click Host");
        Wait(0.5f);
        // Bad entries fall back to 7777 and 20, and those values are written back into the form
        // fields.
        Assert.Equal(("7777", "20"), (port.text, players.text));
        // Game length option 1 is stored as 300, and the power-ups toggle reaches the server
        // manager.
        Assert.Equal((20, 300, false), (ServerGameManager.Instance.maxPlayers, ServerGameManager.Instance.gameLength, ServerGameManager.Instance.allowPowerUps));
        Assert.Equal(PlayerType.SMILER, State(0).PlayerType);
    }

    [Fact]
    public void Job05_JoinAGame()
    {
        // cserver takes an address and a character, and it starts a client at once, before any
        // server answers.
        Line("cserver 127.0.0.1 1");
        Assert.True(Net.IsClient);
        Assert.Equal("127.0.0.1", Net.GetComponent<UnityTransport>().ConnectionData.Address);
        // Reads back the connection payload the client will send for approval. The using block
        // disposes the reader over its Allocator.Temp buffer.
        using (var reader = new FastBufferReader(Net.NetworkConfig.ConnectionData, Allocator.Temp))
        {
            reader.ReadNetworkSerializable(out ClientConnectionData sent);
            Assert.Equal(("Test Client", 1), (sent.playerName, sent.playerCharacterSelection));
        }
        // A quit while still connecting is refused with a message.
        Line("qq 0");
        Assert.Contains("[message] Can't do this right now.", Log);
        // No server listens, so after 1.5 s the attempt must have failed and the client stopped.
        Wait(1.5f);
        Assert.Contains("[message] Connection failed", Log);
        Assert.False(Net.IsClient);

        // An address that does not parse is rejected before any connection starts.
        Line("/type ipInput not-an-ip", "/click Join");
        Assert.Contains("[message] Invalid address - CLIENT: not-an-ip", Log);
        // Port 70000 is out of range, so it is replaced by 7777 in the field and the join goes
        // ahead.
        Line("/type ipInput 127.0.0.1", "/type serverPort 70000", "/click Join");
        Assert.Equal("7777", Find<TMP_InputField>("serverPort").text);
        Assert.True(Net.IsClient);
    }

    [Fact]
    public void Job06_JoinApproval()
    {
        // Hosted from the form, whose in-game join toggle starts off.
        Line("/click Host");
        Wait(1f);
        // Approval is off, so Bob joins straight away as the Smiler he chose.
        ulong bob = Join("Bob", 1);
        Assert.Equal(PlayerType.SMILER, State(bob).PlayerType);

        // With approval on, Carl waits outside the connected clients while the panel shows his
        // name and chosen role.
        Line("/press l", "/toggle joinApprovalToggle 1");
        ulong carl = Join("Carl", 1);
        Assert.False(Net.ConnectedClients.ContainsKey(carl));
        Assert.Equal("Carl wants to play as Smiler", Find<TMP_Text>("playerNameAndIntentShowcase").text);
        // The host may change the role on approval; choice 4 makes Carl a SANDWESHE.
        Line("/select CharacterChoice 4", "/click Approve");
        Wait(0.2f);
        Assert.Equal(PlayerType.SANDWESHE, State(carl).PlayerType);

        ulong dan = Join("Dan", 0);
        // Rejecting Dan keeps him out of the connected clients.
        Line("/click Reject");
        Assert.False(Net.ConnectedClients.ContainsKey(dan));

        // Host, Bob and Carl make three connected players, so a cap of 3 refuses Gus as full. The
        // cap goes back to 20 so that the next refusal can only come from the game having started.
        ServerGameManager.Instance.maxPlayers = 3;
        Line("/join Gus 0");
        Assert.Contains("was refused: The game is full.", Log);
        ServerGameManager.Instance.maxPlayers = 20;
        Line("start", "/join Hal 0");
        Assert.Contains("was refused: The game has already started.", Log);
        NoScriptErrors();
    }

    [Fact]
    public void Job07_StartTheGame()
    {
        // start without hosting only prints a message.
        Line("start");
        Assert.Contains("Your are not in a game to start.", Log);
        HostAs(0);
        Line("/press l", "/click startGame");
        // About two seconds of the 600-second default have passed, so the timer reads 09:58 and
        // the pre-game settings are hidden.
        Wait(2.1f);
        Assert.True(ServerGameManager.Instance.hasGameStarted.Value);
        Assert.Equal("09:58", TimerManager.instance.Get<TMP_Text>("timerText").text);
        Assert.False(Find<RectTransform>("PreGameSettings").gameObject.activeSelf);
        // A second start is refused with a message.
        Line("start");
        Assert.Contains("The game was already started.", Log);
    }

    [Fact]
    public void Job07_NormalStartFromTheHostPanel()
    {
        HostAs(0);
        // A normal start loads the map scene, finishes starting, spawns three keys and leaves the
        // host without invincibility.
        Line("/press l", "/click normalStartGame");
        Wait(1f);
        Assert.Equal("MapDesignMap", SceneManager.GetActiveScene().name);
        Assert.True(ServerGameManager.Instance.hasGameStarted.Value && !ServerGameManager.Instance.isStarting.Value);
        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<NetworkedKey>().Length);
        Assert.False(State(0).IsInvincible.Value);
        NoScriptErrors();
    }

    [Fact]
    public void Job08_ServerCommands()
    {
        // The log is cleared before each command, so every one of them must print its own "You
        // can't" refusal when there is no host.
        foreach (var command in new[] { "spawnkeys", "relocate", "rteleport", "respawn", "setinv 1", "minimap 1", "cw", "clobby", "spawnend", "fend" })
        {
            output.Clear();
            Line(command);
            Assert.Contains("You can't", Log);
        }
        HostAs(0);
        // A host cannot quit; it must end the game instead.
        Line("quit");
        Assert.Contains("Your are a host. End the game instead.", Log);
        // cw loads the map scene.
        Line("cw");
        Wait(0.5f);
        Assert.Equal("MapDesignMap", SceneManager.GetActiveScene().name);
        // Walking first moves the player away from the start, so a z within half a metre of zero
        // shows rteleport moved them.
        Line("/hold w 1", "rteleport");
        Assert.InRange(Local.transform.position.z, -0.5f, 0.5f);
        // "powerups 4 f" is expected to leave exactly four pick-ups with enabled colliders.
        Line("spawnkeys", "spawnend", "powerups 4 f", "setinv 0", "minimap 0");
        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<NetworkedKey>().Length);
        Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<SafeArea>());
        Assert.Equal(4, UnityEngine.Object.FindObjectsOfType<PowerupBehaviour>().Count(p => p.GetComponent<CapsuleCollider>().enabled));
        Assert.False(ServerGameManager.Instance.playersInvincible.Value || ServerGameManager.Instance.playerMinimapState.Value);
        // setinv 0 and minimap 0 also untick the matching toggles on the host panel.
        Assert.False(Find<Toggle>("invincibleBackroomerToggle").isOn || Find<Toggle>("activateMapBackroomerToggle").isOn);
        // goTestWorld takes the host back to the network lobby scene.
        Line("/press l", "/click goTestWorld");
        Wait(0.5f);
        Assert.Equal("NetworkLobby", SceneManager.GetActiveScene().name);
        NoScriptErrors();
    }

    [Fact]
    public void Job09_HostPanelPreGameFields()
    {
        HostAs(0);
        // Each bad entry sits between valid ones. Max players 1 is rejected and then 8 is taken.
        // Keys 2 is rejected and then 60 is taken. 11 Smiler slots is rejected, leaving 3. 0
        // Backroomer slots and a burst of 99 are taken. 100 seconds is rejected, leaving 30.
        Line("/press l", "/type maxPlayersInput 1", "/type maxPlayersInput 8", "/type gameLengthInput 5", "/type keysToSpawnCount 2", "/type keysToSpawnCount 60",
             "/type powerupSlotsSmilerInput 11", "/type powerupSlotsBackroomerInput 0", "/type powerupSpawnAmountInput 99", "/type powerupSpawnSecondsInput 100",
             "/toggle PowerUpsToggle 0", "/toggle customizationToggle 0", "/toggle invincibleBackroomerToggle 0", "/toggle activateMapBackroomerToggle 0");
        var g = ServerGameManager.Instance;
        Assert.Contains("[message] Invalid max player entry: 1", Log);
        Assert.Contains("[message] Invalid number of keys: 2", Log);
        Assert.Contains("[message] Invalid number of powerups: 11", Log);
        Assert.Contains("[message] Invalid powerup amount: 100", Log);
        // The game length is typed in minutes and kept in seconds: 5 × 60 = 300.
        Assert.Equal((8, 300, 60, 3, 0, 99, 30), (g.maxPlayers, g.gameLength, g.keysToSpawn, g.smilerMaxPowerupCount, g.playersMaxPowerupCount, g.powerupSpawnBurstAmount, g.powerupSpawnBurstEvery));
        // The new length is also pushed into the time synchronizer's networked value.
        Assert.Equal(300, g.GetComponent<ServerTimeSynchronizer>().gameLength.Value);
        Assert.False(g.allowPowerUps || g.playersInvincible.Value || g.playerMinimapState.Value);
    }

    [Fact]
    public void Job10_Moving()
    {
        HostAs(0);
        var movement = Local.GetComponent<PlayerMovement>();
        Line("/down w");
        Wait(1f);
        // Walking speed is 4. After one second the player is past 2.5 m and moving forward.
        Assert.Equal(4f, movement.Get<float>("currentSpeed"));
        float walked = Local.transform.position.z;
        Assert.True(walked > 2.5f);
        Assert.Equal(MoveDirection.FORWARD, Local.GetComponent<PlayerMovementAudioManager>().Get<NetworkVariable<MoveDirection>>("isForwardComponentPresent").Value);
        Assert.True(State(0).Speed.Value > 0);
        Line("/down leftShift");
        Wait(1f);
        // Running doubles the speed to 8. That is the top speed, so the normalized speed is 1, and
        // the camera shake gain rises to 1.5.
        Assert.Equal((8f, 1f), (movement.Get<float>("currentSpeed"), movement.GetCurrentNormalizedSpeed()));
        Assert.Equal(1.5f, Local.GetComponent<PlayerObjectManager>().fpsVCam.GetComponent<CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain);
        // The running second must cover more ground than the first, walking second did.
        Assert.True(Local.transform.position.z - walked > walked);
        Assert.True(Find<AudioSource>("RunSteps").isPlaying);
        // Crouching at running speed slides.
        Line("/press c");
        Assert.True(movement.IsSliding);
        Line("/up leftShift", "/up w");
        Wait(1.5f);
        Line("/hold s 0.5");
        // Walking backwards plays the walk steps at pitch 0.7.
        Assert.Equal(0.7f, Find<AudioSource>("WalkSteps").pitch);
        Wait(1f);
        float top = 0;
        Line("/down space");
        // Samples height once per frame for a second to find the top of the jump, expected near 1
        // m.
        for (int i = 0; i < 60; i++) { Wait(1f / 60); top = Mathf.Max(top, Local.transform.position.y); }
        Line("/up space");
        Assert.InRange(top, 0.9f, 1.1f);
        Assert.Contains(Find<AudioSource>("JumpEvents").oneShots, clip => clip.name == "Jump");
        Wait(1f);
        Line("/down c");
        Wait(0.5f);
        // Holding crouch shrinks the capsule to 1.25.
        Assert.Equal(1.25f, Local.GetComponent<CapsuleCollider>().height);
        Line("/up c");
        Wait(3f);
        // Three seconds after crouch is released, the player is back on the ground.
        Assert.InRange(Local.transform.position.y, 0f, 0.05f);
        Line("/look 60 0");
        // A horizontal look of 60 is expected to turn the camera's yaw to 10 degrees.
        Assert.Equal(10f, movement.CamOrientation.y, 3);
        NoScriptErrors();
    }

    [Fact]
    public void Job11_Keys()
    {
        HostAs(0);
        Line("cw");
        Wait(0.5f);
        // relocate puts the player by a key, and looking down aims at it, so e picks it up.
        Line("spawnkeys", "relocate", "/look 0 -60");
        Line("/press e");
        Wait(0.2f);
        // One of the three keys is gone, and exactly one of the three key slots shows a sprite.
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<NetworkedKey>().Length);
        var slots = KeyUIHandler.Instance.transform.Find("Keys").Cast<Transform>().ToList();
        Assert.Equal(3, slots.Count);
        Assert.Single(slots, s => s.GetComponent<Image>().sprite != null);
        var smiler = Player(Join("Bob", 1)).GetComponent<PlayerObjectManager>();
        // A Smiler touching a key is refused.
        Assert.False(UnityEngine.Object.FindObjectOfType<NetworkedKey>().TouchKey(smiler));
        // Once the host Backroomer holds all the keys, the escape points spawn.
        foreach (var key in UnityEngine.Object.FindObjectsOfType<NetworkedKey>()) key.TouchKey(Local.GetComponent<PlayerObjectManager>());
        Wait(0.2f);
        Assert.True(EscapePointsManger.Instance.AreEscapePointsSpawned);
        NoScriptErrors();
    }

    [Fact]
    public void Job12_Doors()
    {
        HostAs(0);
        Line("cw");
        Wait(0.5f);
        // Interact acts when pressed and on every frame it is held: two frames open the door.
        Line("/hold w 1.2", "/hold e 0.03");
        var door = UnityEngine.Object.FindObjectOfType<NetworkedDoor>();
        Assert.True(door.isOpen.Value);
        // The open door's hinge turns to 90 degrees.
        Assert.Equal(90f, door.transform.Find("Hinge").localEulerAngles.y, 2);
        // A second short hold closes the door again.
        Line("/hold e 0.03");
        Assert.False(door.isOpen.Value);
    }

    [Fact]
    public void Job13_PowerupsPickedUpAndUsed()
    {
        HostAs(0);
        Line("cw");
        Wait(0.5f);
        // A fixed draw, so the first powerup on the walk is one a Backroomer takes.
        UnityEngine.Random.InitState(1);
        // Turning 540, which is 180 plus a full turn, faces the player back along the row of five
        // pick-ups, and the walk reaches the first one.
        Line("powerups 5 f", "/look 540 0", "/hold w 4.2");
        Wait(1.5f);
        var controller = Local.GetComponent<PlayerPowerupController>();
        var list = controller.Get<NetworkList<int>>("listOfAquiredPowerups");
        // One powerup is held, its count shows 1, and four of the five pick-ups remain.
        Assert.Equal(1, list.Count);
        Assert.Equal("1", Find<TMP_Text>("numberText").text);
        var type = (PowerupType)list[0];
        Assert.Equal(4, UnityEngine.Object.FindObjectsOfType<PowerupBehaviour>().Count(p => p.GetComponent<CapsuleCollider>().enabled));
        // Key 1 uses the held powerup, empties the list, shows the effect, and creates one
        // executor named after its type.
        Line("/press 1");
        Assert.Equal(0, list.Count);
        Assert.True(controller.Get<Transform>("_powerupEffect").gameObject.activeSelf);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<PowerupExecuter>(), e => e.name.StartsWith(type + " Executor"));
        NoScriptErrors();
    }

    [Fact]
    public void Job13_EachPowerupTakesEffect()
    {
        HostAs(0);
        ulong other = Join("Bob", 0);
        Line("setinv 0");
        var controller = Local.GetComponent<PlayerPowerupController>();
        var movement = Local.GetComponent<PlayerMovement>();
        // Grants a powerup on the server, uses it with key 1, and waits 1.3 s for it to take
        // effect.
        void Use(PowerupType type) { controller.Server_NewPowerupAquired(type); Line("/press 1"); Wait(1.3f); }

        foreach (var type in new[] { PowerupType.SPEED_BOOST, PowerupType.TEMP_SHIELD, PowerupType.MAP }) controller.Server_NewPowerupAquired(type);
        Line("/press 1");
        Wait(1.3f);
        // The speed boost raises top speed from 8 to 12, and after four more seconds it is back to
        // 8.
        Assert.Equal(12f, movement.MaxSpeed);
        Wait(4f);
        Assert.Equal(8f, movement.MaxSpeed);

        // The shield's slot is now the first; its button uses the shield, not the map behind it.
        UnityEngine.Object.FindObjectsOfType<UIPowerUpEntry>().Single(e => e.Get<TMP_Text>("numberText").text == "1").Get<Button>("powerupButton").Click();
        Wait(1.3f);
        // The shield makes the host invincible for a while.
        Assert.True(State(0).IsInvincible.Value);
        Wait(4f);
        Assert.False(State(0).IsInvincible.Value);

        Line("/press 1");
        Wait(1.3f);
        // The map powerup opens the minimap with the keys shown, and it hides them again
        // afterwards.
        Assert.True(MapController.Instance.showKeys && MapController.Instance.Map.gameObject.activeSelf);
        Wait(4f);
        Assert.False(MapController.Instance.showKeys);

        // Bob is killed first so that the respawn powerup has a teammate to bring back.
        Player(other).GetComponent<PlayerObjectManager>().ServerPlayerKillSequence();
        Use(PowerupType.RESPAWN_TEAMMATE);
        Assert.True(State(other).IsAlive);
        Wait(4f);

        var before = Local.transform.position;
        Use(PowerupType.RANDOM_TELEPORT);
        // A random teleport must move the player.
        Assert.NotEqual(before, Local.transform.position);

        // The automatic start brings powerups in waves of the host's burst size.
        Line("/press l", "/type powerupSpawnAmountInput 2", "/type powerupSpawnSecondsInput 10", "/click normalStartGame");
        int Available() => UnityEngine.Object.FindObjectsOfType<PowerupBehaviour>().Count(p => p.GetComponent<CapsuleCollider>().enabled);
        Wait(10.5f);
        Assert.Equal(2, Available());
        Wait(10f);
        Assert.Equal(4, Available());
        NoScriptErrors();
    }

    [Fact]
    public void Job14_SmilerAttack()
    {
        // The host plays Smiler 1. Bob stands 1 m ahead, and Cat stands beside him with her own
        // shield. setinv 0 turns off the game-wide invincibility, so only Cat's shield protects
        // her.
        HostAs(1);
        ulong human = Join("Bob", 0);
        ulong shielded = Join("Cat", 2);
        Line("setinv 0");
        Line($"/put {human} 0 0 1", $"/put {shielded} 0.3 0 1");
        State(shielded).SetIsInvincible(true);
        Wait(0.1f);
        Line("/press mouse.leftButton");
        var smiler = Local.GetComponent<PlayerSmiler>();
        // The first attack uses the left swing and sets the next one to the right.
        Assert.True(smiler.Get<Animator>("_modelAnimator").IsTriggerSet(Animator.StringToHash("LAttack")));
        Assert.False(smiler.Get<bool>("nextAttackLeft"));
        Wait(0.6f);
        // After 0.6 s the unshielded human is dead, the shielded one lives, and one attack sound
        // has played.
        Assert.False(State(human).IsAlive);
        Assert.True(State(shielded).IsAlive);
        Assert.Single(Local.GetComponentInChildren<SmilerSoundInducer>().Get<AudioSource>("aSource").oneShots);
        Wait(0.5f);
        Line("/press mouse.leftButton");
        // The next swing, half a second later, is the right one.
        Assert.True(smiler.Get<Animator>("_modelAnimator").IsTriggerSet(Animator.StringToHash("RAttack")));
    }

    [Fact]
    public void Job15_DyingAndSpectating()
    {
        HostAs(0);
        ulong bob = Join("Bob", 0);
        Join("Cat", 3);
        // Killing the host makes it spectate Bob, the first player who joined. The camera, name
        // label and follower all point at Bob, and the host's body is frozen.
        ServerGameManager.Instance.KillPlayer(0);
        Wait(0.2f);
        var probe = UnityEngine.Object.FindObjectOfType<SpectateController>();
        Assert.NotNull(probe);
        Assert.Equal(Player(bob).transform, probe.Get<CinemachineVirtualCamera>("_spectacteVcam").LookAt);
        Assert.Equal("Bob", probe.Get<GameObject>("spectateArrowUI").GetComponentInChildren<TMP_Text>().text);
        Assert.Equal(Player(bob).transform.position, probe.Get<FollowTarget>("controlledFollowerInstnace").transform.position);
        Assert.Equal(RigidbodyConstraints.FreezeAll, Local.GetComponent<Rigidbody>().constraints);
        Line("respawn");
        Wait(0.2f);
        Assert.True(State(0).IsAlive);
        // respawn removes the spectate controller and brings back the first-person camera.
        Assert.Null(UnityEngine.Object.FindObjectOfType<SpectateController>());
        Assert.True(Local.GetComponent<PlayerObjectManager>().fpsVCam.gameObject.activeInHierarchy);
        NoScriptErrors();
    }

    [Fact]
    public void Job16_SpectatorFlies()
    {
        HostAs(3);
        // Character 3 joins as a spectator, and spectator movement is on.
        Assert.True(Local.GetComponent<SpectatorMovement>().enabled);
        Line("/hold w 1", "/hold space 0.5");
        Assert.True(Local.transform.position.z > 1);
        Assert.True(Local.transform.position.y > 3);
        // Rising is capped at the walking speed, 8 m/s, however long jump is held.
        Line("/down space");
        Wait(2f);
        float risen = Local.transform.position.y;
        Wait(1f);
        // Over one second of held jump, the height gained stays between 7.5 and 8.1 m.
        Assert.InRange(Local.transform.position.y - risen, 7.5f, 8.1f);
        NoScriptErrors();
    }

    [Fact]
    public void Job17_EscapeEndsTheRound()
    {
        HostAs(0);
        // Each world draws its zones from all the spawn points, so fewer than all of them do not
        // always end with the last spawn point.
        var lastOfFewer = new System.Collections.Generic.List<string>();
        for (int world = 0; world < 16; world++)
        {
            Line("cw");
            Wait(0.1f);
            var selected = EscapePointsManger.Instance.selectedEscapePoints;
            // Only worlds with fewer than seven chosen zones are recorded, by the name of their
            // last zone.
            if (selected.Count < 7) lastOfFewer.Add(selected.Last().name);
        }
        Assert.Contains(lastOfFewer, name => name != "EscapeSpawns 6");
        Line("cw");
        Wait(0.5f);
        Line("start", "spawnend");
        var zone = UnityEngine.Object.FindObjectsOfType<SafeArea>()[0];
        // Placing the player 1 m above the zone gets them protected, and the round ends as an
        // escape.
        Local.GetComponent<PlayerMovement>().Teleport(zone.transform.position + Vector3.up);
        Wait(1.5f);
        Assert.Contains(State(0), zone.protectedPlayers);
        Assert.Contains("[end of round] The Backroomers escaped!", Log);
        Wait(5f);
        // Five seconds after the round ends, the game is back in the network lobby and not
        // started.
        Assert.Equal("NetworkLobby", SceneManager.GetActiveScene().name);
        Assert.False(ServerGameManager.Instance.hasGameStarted.Value);

        Line("start");
        // A one-second game ends on time within 2.5 s, as a Smilers' win.
        ServerGameManager.Instance.GetComponent<ServerTimeSynchronizer>().SetGameLength(1);
        Wait(2.5f);
        Assert.Contains("[end of round] Time is up! The Smilers win.", Log);
        Wait(5f);
        // fend ends a running game from the host.
        Line("start", "fend");
        Wait(0.1f);
        Assert.Contains("[end of round] The host ended the game.", Log);
        NoScriptErrors();
    }

    [Fact]
    public void Job18_Timer()
    {
        HostAs(0);
        Line("start");
        Wait(65.2f);
        // About 65 s of the 600-second default have run, leaving 08:55 on the timer.
        Assert.Equal("08:55", TimerManager.instance.Get<TMP_Text>("timerText").text);
    }

    [Fact]
    public void Job19_Leaderboard()
    {
        HostAs(0);
        ulong bob = Join("Bob", 1);
        Join("Cat", 1);
        Line("/press l");
        Wait(0.6f);
        // Only active rows count: host, Bob and Cat make three, and the two Smilers give a count
        // of 2.
        var rows = UnityEngine.Object.FindObjectsOfType<PlayerLeaderboardEntry>(true).Where(r => r.gameObject.activeSelf).ToList();
        Assert.Equal(3, rows.Count);
        Assert.Contains(rows, r => r.Get<TMP_Text>("nameTXT").text == "(You) Host");
        Assert.Equal("2", Find<TMP_Text>("Smiler Count").text);
        var bobRow = rows.First(r => r.clientID == bob);
        // The same button kills a live player, then reads RESPAWN and revives him.
        bobRow.Get<Button>("respawnKillButton").onClick.Invoke();
        Wait(0.6f);
        Assert.False(State(bob).IsAlive);
        Assert.Equal("RESPAWN", bobRow.Get<Button>("respawnKillButton").GetComponent<TMP_Text>().text);
        bobRow.Get<Button>("respawnKillButton").onClick.Invoke();
        Assert.True(State(bob).IsAlive);
        // Kicking Bob disconnects him and drops the Smiler count to 1.
        bobRow.Get<Button>("KickButton").onClick.Invoke();
        Wait(0.6f);
        Assert.False(Net.ConnectedClients.ContainsKey(bob));
        Assert.Equal("1", Find<TMP_Text>("Smiler Count").text);
        NoScriptErrors();
    }

    [Fact]
    public void Job20_Minimap()
    {
        HostAs(0);
        ulong smiler = Join("Bob", 1);
        ulong human = Join("Cat", 0);
        // Cat, the human, is placed 50 m along x. After 5.5 s the minimap shows three dots.
        Line($"/put {human} 50 0 0");
        Wait(5.5f);
        var points = MapController.Instance.Map.Cast<Transform>().Select(t => t.GetComponent<Image>()).ToList();
        Assert.Equal(3, points.Count);
        Assert.Contains(points, p => p.color.r == 1 && p.color.g == 0 && p.color.a == 1);
        // The human at x = 50 is drawn green at local x −200.
        Assert.Contains(points, p => p.color == new Color(0, 1, 0, 1) && p.transform.localPosition.x == -200);
        Assert.Contains(points, p => p.color.a == 0);
        // The Smiler's dot is compared to white regardless of its alpha.
        Assert.Equal(Color.white, MapController.Instance.Get<System.Collections.Generic.Dictionary<GameObject, PlayerObjectManager>>("pointsToPlayers")
            .First(kv => kv.Value.OwnerClientId == smiler).Key.GetComponent<Image>().color with { a = 1 });
    }

    [Fact]
    public void Job21_SmilerCloseIndicator()
    {
        HostAs(0);
        var left = SmilerCloseIndicator.Instance.Get<Material>("leftMaterial");
        var right = SmilerCloseIndicator.Instance.Get<Material>("rightMaterial");
        // A Smiler 5 m to the left fills the left edge effect more than the right one.
        Line($"/put {Join("Bob", 1)} -5 0 0");
        Wait(1f);
        Assert.True(left.GetFloat("_CurrentScroll") < right.GetFloat("_CurrentScroll"));
        Assert.True(left.GetFloat("_CurrentScroll") < 1);
        // With the effect off, the left edge goes back to 1 within 1.2 s.
        Line("seffect 0");
        Wait(1.2f);
        Assert.Equal(1f, left.GetFloat("_CurrentScroll"));
    }

    [Fact]
    public void Job22_Appearance()
    {
        HostAs(0);
        // Bob joins with his own body color, which shows on his material.
        ulong bob = Host.RemoteJoin("Bob", 0, new Color(0.1f, 0.2f, 0.3f));
        Wait(0.2f);
        var colors = Player(bob).GetComponentInChildren<BodyColorManager>();
        Assert.Equal(new Color(0.1f, 0.2f, 0.3f), colors.GetBodyMaterial().GetColor("_BaseColor"));
        // Turning customization off replaces the chosen color with yellow.
        Line("/press l", "/toggle customizationToggle 0");
        Assert.Equal(Color.yellow, colors.GetBodyMaterial().GetColor("_BaseColor"));
    }

    [Fact]
    public void Job23_LeavingAsAClient()
    {
        // A client that was in a game has the in-game UI up; a game hosted here before puts it up.
        HostAs(0);
        Join("Bob", 0);
        Wait(0.6f);
        // The host shuts down. cserver then starts a client, and quit leaves it for the Lobby.
        Net.Shutdown();
        Line("cserver 127.0.0.1 0", "quit");
        Assert.Contains("Quitting...", Log);
        Wait(0.2f);
        Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
        Assert.False(Net.IsClient);
        Line("/down tab");
        // Back in the Lobby, tab no longer opens the in-game tab menu.
        Assert.False(InGameUIController.Instance.Get<GameObject>("tabMenu").activeSelf);
        Line("/up tab");

        // The next game's host panel and leaderboard start clean: each control acts once, and a
        // reused client id shows its new player's name.
        HostAs(0);
        // Cat's client id may have been used before; her row must still show her own name.
        ulong cat = Join("Cat", 0);
        Line("/press l");
        Wait(0.6f);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<PlayerLeaderboardEntry>(), r => r.clientID == cat && r.Get<TMP_Text>("nameTXT").text == "Cat");
        output.Clear();
        Line("/toggle PowerUpsToggle 0", "/click startGame");
        // Each control acts once: one toggle prints one message, and startGame starts the game
        // only once.
        Assert.Single(output, l => l.Contains("Powerups Spawn deactivated."));
        Assert.DoesNotContain("The game was already started.", Log);
        // The clean-up's later check for the Lobby went with the informer the new Lobby replaced.
        Wait(5f);
        // Five seconds later the host is still in the network lobby scene.
        Assert.Equal("NetworkLobby", SceneManager.GetActiveScene().name);
        NoScriptErrors();
    }

    [Fact]
    public void Job24_SmallScreensAndKeys()
    {
        Line("showfps 1");
        Wait(1f);
        // The FPS text shows a number above 50.
        Assert.True(int.Parse(Find<Text>("fpsText").text) > 50);
        var seen = new System.Collections.Generic.HashSet<string>();
        // Over 30 frames, which is half a second, the loading label cycles through all four
        // Waiting texts.
        for (int i = 0; i < 30; i++) { Wait(1f / 60); seen.Add(Find<TMP_Text>("LoadingLabel").text); }
        Assert.Equal(new[] { "Waiting", "Waiting.", "Waiting..", "Waiting..." }, seen.OrderBy(t => t.Length));
        var shots = Directory.Exists("Assets/Screenshots") ? Directory.GetFiles("Assets/Screenshots").Length : 0;
        Line("/press p");
        // p saves one more screenshot into Assets/Screenshots, and the folder is counted as empty
        // if it does not exist yet.
        Assert.Equal(shots + 1, Directory.GetFiles("Assets/Screenshots").Length);
        Line("/press t");
        // t turns on the recording light.
        Assert.True(Find<Light>("RecLight").gameObject.activeSelf);
        Line("help", "/scroll 1");
        // Scrolling the help list moves it off the bottom.
        Assert.True(Find<ScrollRect>("Scroll").verticalNormalizedPosition > 0);
        var window = Find<RectTransform>("Window");
        Line("/drag 15 -5");
        // Dragging moves the console window by the drag delta.
        Assert.Equal(new Vector3(15, -5, 0), window.position);
    }

    [Fact]
    public void Job25_Upnp()
    {
        // The same port is mapped twice. The first mapping succeeds and the second is refused, and
        // both the external IP and the existing mapping are logged.
        Line("/upnp 7777", "/upnp 7777");
        Assert.Contains("[upnp] external IP: 127.0.0.1", Log);
        Assert.Contains("[upnp] mapping: Udp 7777 -> 7777", Log);
        Assert.Contains("[upnp] mapping: refused", Log);
        Assert.Contains("[upnp] check: Udp 7777 (Backrooms game)", Log);
    }
}
