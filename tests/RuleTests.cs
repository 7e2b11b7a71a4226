/*
 * Checks game rules end to end through the shared test harness. Each test drives the game with
 * console lines, simulated presses and waits, then asserts on the log, network state or UI
 * objects. Several tests host and let the round load with "cw" and a short wait before using spawn
 * points. Some tests depend on timing thresholds and on rows, keys or markers that earlier steps
 * created.
 */
using System.Linq;
using Cinemachine;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using Xunit;

/// <summary>The rules, branches and error paths the jobs rest on.</summary>
public class RuleTests : GameTest
{
    [Fact]
    public void ConsoleMatchingAndArguments()
    {
        // The double space between command and address must not match the command, so the default
        // server IP stays empty.
        Line("setip  127.0.0.8");
        Assert.Equal("", GenericGameSettings.Instance.DefaultServerIP);
        // The argument must be exactly two characters, and this check runs before any host exists.
        Line("minimap 123");
        Assert.Contains("Wrong argument length.", Log);
        HostAs(0);
        // Going by the log and the later asserts, the first character sets the player markers and
        // the second sets the smiler markers. "-" leaves that side as it is, so "-0" turns smilers
        // off and keeps players on.
        Line("minimap 1-");
        Assert.Contains("Setting new minimap visibility - Smilers: -, Players: ON", Log);
        Line("minimap -0");
        Assert.False(ServerGameManager.Instance.smilerMinimapState.Value);
        Assert.True(ServerGameManager.Instance.playerMinimapState.Value);
    }

    [Fact]
    public void KeyCountsByPlayersAndByTheHostWithinTheSpawnPoints()
    {
        HostAs(0);
        Line("cw");
        Wait(0.5f);
        var keys = KeySpawnManager.keyManger;
        // Worked expectations for the key count: 3, 4, 11 and 16 with -1 sum to 3, 7, 10 and 12.
        // 30 with 2 sums to 3. 1 with 60 yields three groups of 4.
        Assert.Equal(3, keys.DecideKeyCount(3, -1).Sum());
        Assert.Equal(7, keys.DecideKeyCount(4, -1).Sum());
        Assert.Equal(10, keys.DecideKeyCount(11, -1).Sum());
        Assert.Equal(12, keys.DecideKeyCount(16, -1).Sum());
        Assert.Equal(3, keys.DecideKeyCount(30, 2).Sum());
        Assert.Equal(new[] { 4, 4, 4 }, keys.DecideKeyCount(1, 60));
        ServerGameManager.Instance.keysToSpawn = 5;
        Line("spawnkeys");
        // The spawn command must honour keysToSpawn and give every key a distinct ID.
        Assert.Equal(5, Object.FindObjectsOfType<NetworkedKey>().Length);
        Assert.Equal(5, Object.FindObjectsOfType<NetworkedKey>().Select(k => k.KeyID).Distinct().Count());
    }

    [Fact]
    public void NoSurvivorsEndsTheRound()
    {
        HostAs(1);
        Line("cw");
        Wait(0.5f);
        Line("start", "spawnend");
        Wait(0.5f);
        Assert.Contains("[end of round] The Smilers got everyone!", Log);
        // Exactly one end-of-round line must be logged, so the round must not end twice.
        Assert.Single(output, l => l.StartsWith("[end of round]"));
    }

    [Fact]
    public void ApprovalRowsTimeOutAt29SecondsAndAreReused()
    {
        HostAs(0);
        ServerGameManager.Instance.joinApprovalRequired = true;
        var handler = ApprovalUiHandler.instance;
        int answers = 0;
        bool lastApproved = true;
        var request = new ClientConnectionData { playerName = "Out", playerCharacterSelection = 2 };
        handler.AppendNewRequest(2, ref request, (id, approved, character) => { answers++; lastApproved = approved; });
        var row = Object.FindObjectsOfType<ApproveUI>(true).Single();
        // Half a second before the 29-second limit, no answer may have arrived yet. One second
        // later there must be exactly one refusal.
        Wait(28.5f);
        Assert.Equal(0, answers);
        Wait(1f);
        Assert.Equal((1, false), (answers, lastApproved));

        // A second request must reuse the same row object rather than add one. Its text must come
        // from the request's name and character selection 2.
        handler.AppendNewRequest(3, ref request, (id, approved, character) => { answers++; lastApproved = approved; });
        Assert.Same(row, Object.FindObjectsOfType<ApproveUI>(true).Single());
        Assert.Equal("Out wants to play as Original Backroomer", row.Get<TMP_Text>("playerNameAndIntentShowcase").text);
    }

    [Fact]
    public void PowerupsUseOnlyFreePoints()
    {
        HostAs(0);
        Line("cw");
        Wait(0.5f);
        var manager = PowerupGameManager.instance;
        Assert.Equal(3, manager.SpawnNewPowerUps(3, false));
        // A draw is taken between the two waves to detect whether the second wave reseeds the
        // shared generator.
        int afterOneWave = Random.Range(0, int.MaxValue);
        Assert.Equal(3, manager.SpawnNewPowerUps(3, false));
        // Each wave draws its own types, so the shared random state is not set back to one seed.
        Assert.NotEqual(afterOneWave, Random.Range(0, int.MaxValue));
        // Normal order is expected to begin at the point named "PowerupSpawn 6".
        var firstThree = manager.AquireAvailableSpawnLocationsNormalOrder(3);
        Assert.Equal("PowerupSpawn 6", firstThree[0].name);
        Line("powerups 20 x");
        // After the two waves, only 6 of the 20 requested spawn, so the count is capped by free
        // points. The trailing "x" does not stop the command.
        Assert.Contains("Spawned 6 of 20 powerups at random points.", Log);
        Line("powerups 2");
        // With every point now occupied, the next request places none.
        Assert.Contains("Spawned 0 of 2 powerups", Log);
        Line("powerups many");
        Assert.Contains("Amount provided many is invalid.", Log);
    }

    [Fact]
    public void PowerupsFitTheSideAndTheSlots()
    {
        HostAs(1);
        ulong human = Join("Bob", 0);
        var smiler = Local.GetComponent<PlayerPowerupController>();
        var backroomer = Player(human).GetComponent<PlayerPowerupController>();
        int Count(PlayerPowerupController c) => c.Get<NetworkList<int>>("listOfAquiredPowerups").Count;
        // Guardian angel and temporary shield fit only the backroomer side, and wall vision fits
        // only the smiler side.
        Assert.False(smiler.IsPowerupCompitable(PowerupType.GAURDIAN_ANGLE) || smiler.IsPowerupCompitable(PowerupType.TEMP_SHIELD));
        Assert.True(smiler.IsPowerupCompitable(PowerupType.WALL_VISION) && backroomer.IsPowerupCompitable(PowerupType.GAURDIAN_ANGLE));
        Assert.False(backroomer.IsPowerupCompitable(PowerupType.WALL_VISION));

        ServerGameManager.Instance.smilerMaxPowerupCount = 1;
        smiler.Server_NewPowerupAquired(PowerupType.RESPAWN_TEAMMATE);
        smiler.Server_NewPowerupAquired(PowerupType.MAP);
        smiler.Server_NewPowerupAquired(PowerupType.SPEED_BOOST);
        // With the smiler limit set to 1, the second and third acquisitions are dropped.
        Assert.Equal(1, Count(smiler));
        backroomer.Server_NewPowerupAquired(PowerupType.TEMP_SHIELD);
        backroomer.Server_NewPowerupAquired(PowerupType.MAP);
        Assert.Equal(2, Count(backroomer));
        // Pressing slot 2 with only one powerup held consumes nothing. Slot 1 then empties the
        // list, and consuming index 0 of an empty list returns false.
        Line("/press 2");
        Assert.Equal(1, Count(smiler));
        Line("/press 1");
        Assert.Equal(0, Count(smiler));
        Assert.False(smiler.ConsumePowerupAt(0));
    }

    [Fact]
    public void WallVisionShowsPlayersThroughWallsForASmiler()
    {
        HostAs(1);
        var target = Player(Join("Bob", 0)).GetComponent<BRWallVisionTarget>();
        Local.GetComponent<PlayerPowerupController>().Server_NewPowerupAquired(PowerupType.WALL_VISION);
        Line("/press 1");
        // At 1.3 seconds the target is drawn with the wall vision material and occlusion off.
        // Three seconds later both are restored.
        Wait(1.3f);
        Assert.Equal("WallVision", target.body.material.name);
        Assert.False(target.body.allowOcclusionWhenDynamic);
        Wait(3f);
        Assert.True(target.body.allowOcclusionWhenDynamic);
        Assert.NotEqual("WallVision", target.body.material.name);
    }

    [Fact]
    public void GuardianAngelIsSpentInsteadOfDying()
    {
        HostAs(0);
        // The host is made vulnerable and the smiler is placed one unit away so its attack can
        // reach the host.
        Line("setinv 0");
        ulong smilerId = Join("Bob", 1);
        var smiler = Player(smilerId).GetComponent<PlayerSmiler>();
        Line($"/put {smilerId} 0 0 -1");
        var powerups = Local.GetComponent<PlayerPowerupController>();
        powerups.Server_NewPowerupAquired(PowerupType.GAURDIAN_ANGLE);
        smiler.SmilerPressesAttackServerRpc(true);
        Wait(0.6f);
        // The attack spends the guardian angel: the host lives and the powerup list is empty.
        Assert.True(State(0).IsAlive);
        Assert.Equal(0, powerups.Get<NetworkList<int>>("listOfAquiredPowerups").Count);
        Wait(1.5f);
        // By 2.1 seconds the host has moved off the origin in the horizontal plane.
        Assert.True(Helpers.SetVectorY(Local.transform.position, 0).magnitude > 0.01f);
        smiler.SmilerPressesAttackServerRpc(true);
        smiler.SmilerPressesAttackServerRpc(true);
        Wait(0.6f);
        // The test asserts the host is still alive after two further attack calls and a wait.
        Assert.True(State(0).IsAlive);
    }

    [Fact]
    public void TimerFormatAndRemainingTime()
    {
        // 125 seconds formats as 2 minutes and 5 seconds, "02:05".
        TimerManager.instance.CurretRemainingSeconds(125);
        Assert.Equal("02:05", TimerManager.instance.Get<TMP_Text>("timerText").text);
        HostAs(0);
        Line("start");
        Wait(2f);
        // Past the end the count stays at zero on the frame the round times out.
        ServerGameManager.Instance.GetComponent<ServerTimeSynchronizer>().SetGameLength(1);
        Wait(1f / 60);
        Assert.Equal("00:00", TimerManager.instance.Get<TMP_Text>("timerText").text);
    }

    [Fact]
    public void MinimapHidesTheOtherSideAndParksTheDead()
    {
        HostAs(1);
        ulong human = Join("Bob", 0);
        Join("Cat", 1);
        Wait(5.5f);
        var points = MapController.Instance.Get<System.Collections.Generic.Dictionary<GameObject, PlayerObjectManager>>("pointsToPlayers");
        UnityEngine.UI.Image Point(ulong id) => points.First(kv => kv.Value.OwnerClientId == id).Key.GetComponent<UnityEngine.UI.Image>();
        // With a smiler hosting, the human's marker is transparent and the other smiler's marker
        // is opaque.
        Assert.Equal(0, Point(human).color.a);
        Assert.Equal(1, Point(2).color.a);
        ServerGameManager.Instance.KillPlayer(human);
        MapController.Instance.showAllPlayers = true;
        Wait(0.5f);
        // A dead player's marker turns solid blue and is parked at 400, 400 once all players are
        // shown.
        Assert.Equal(new Color(0, 0, 1, 1), Point(human).color);
        Assert.Equal(new Vector3(400, 400, 0), Point(human).transform.localPosition);
    }

    [Fact]
    public void SpectatingWrapsAroundBothWays()
    {
        HostAs(0);
        ulong a = Join("A", 0), b = Join("B", 2);
        ServerGameManager.Instance.KillPlayer(0);
        Wait(0.2f);
        var probe = Object.FindObjectOfType<SpectateController>();
        var cam = probe.Get<CinemachineVirtualCamera>("_spectacteVcam");
        var first = cam.LookAt;
        // With two living targets, one right press moves to the other and a second press returns
        // to the first.
        Line("/press mouse.rightButton");
        Assert.NotSame(first, cam.LookAt);
        Line("/press mouse.rightButton");
        Assert.Same(first, cam.LookAt);
        ServerGameManager.Instance.KillPlayer(a);
        ServerGameManager.Instance.KillPlayer(b);
        Line("/press mouse.leftButton");
        // Once no living targets remain, a left press only logs a message.
        Assert.Contains("[message] No spectate targets found.", Log);
    }
}
