// The host's input and screen: a plain line is typed into the game's console; a line starting with
// "/" is host input (keys, sticks, clicks, fields, remote players, waiting, printing the screen).
// What a screen would show is written to the output: the console log as it grows, the on-screen
// messages, the end-of-round text, and on "/screen" the visible texts and form fields, the players,
// the key and powerup bars, the keys, powerups, escape zones and doors in the world, the minimap,
// the smiler-close indicator and the timer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class Host
{
    public const float FrameTime = 1f / 60;
    readonly Action<string> write;
    string lastConsole = "";
    readonly HashSet<int> shownMessages = new();
    string lastEnd = "";

    public const string Usage =
        "host lines: /hold <control> <seconds> | /press <control> | /down <control> | /up <control> | /move <x> <y> | " +
        "/look <dx> <dy> (one frame) | /click <button> | /type <field> <text> | /toggle <toggle> <0|1> | /select <dropdown> <index> | " +
        "/join <name> <character 0-4> [look r,g,b] | /leave <client id> | /put <client id> <x> <y> <z> | /wait <seconds> | " +
        "/scroll <amount> | /drag <dx> <dy> | /upnp <port> | /screen";

    public Host(Action<string> write)
    {
        this.write = write;
        Engine.OnEndOfFrame += Observe;
    }

    /// <summary>Runs the game for the given seconds at the fixed frame time.</summary>
    public static void Wait(float seconds) => Engine.Run(seconds, FrameTime);

    /// <summary>One line of input, then one frame.</summary>
    public void Line(string line)
    {
        line = line.TrimEnd('\r', '\n');
        if (line.Length == 0) return;
        try
        {
            if (line.StartsWith("/")) Command(line.Substring(1).Split(' ', StringSplitOptions.RemoveEmptyEntries));
            else TypeIntoConsole(line);
        }
        catch (Exception e) { Engine.onScriptException(e); }
        Engine.Step(FrameTime);
    }

    static void TypeIntoConsole(string line)
    {
        var console = DebugController.instance;
        if (!console.Get<bool>("showConsole")) Tap("<Keyboard>/backquote");
        console.Get<TMP_InputField>("inputField").text = line;
        Tap("<Keyboard>/enter");
    }

    static void Tap(string path) { InputSystemHost.Press(path); InputSystemHost.Release(path); }

    static string ControlPath(string name) =>
        name.StartsWith("<") ? name : name.StartsWith("mouse.") ? "<Mouse>/" + name.Substring(6) : "<Keyboard>/" + name;

    static KeyCode? LegacyKey(string name)
    {
        if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
        return Enum.TryParse(name, true, out KeyCode k) ? k : null;
    }

    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static T Named<T>(string name) where T : Component =>
        Object.FindObjectsOfType<T>().FirstOrDefault(c => c.name == name) ?? throw new ArgumentException("no visible " + typeof(T).Name + " named '" + name + "'");

    void Command(string[] a)
    {
        try
        {
            switch (a.Length > 0 ? a[0] : "")
            {
                case "hold":
                    Hold(a[1], a.Length > 2 ? F(a[2]) : FrameTime);
                    break;
                case "press":
                    Hold(a[1], FrameTime);
                    break;
                case "down":
                    Down(a[1]);
                    break;
                case "up":
                    Up(a[1]);
                    break;
                case "move":
                    InputSystemHost.Set("<Gamepad>/leftStick", new Vector2(F(a[1]), F(a[2])));
                    break;
                case "look":
                    // A mouse movement lasts one frame, as a real one does.
                    InputSystemHost.Set("<Mouse>/delta", new Vector2(F(a[1]), F(a[2])));
                    Engine.Step(FrameTime);
                    InputSystemHost.Set("<Mouse>/delta", Vector2.zero);
                    break;
                case "click":
                    Named<Button>(a[1]).Click();
                    break;
                case "type":
                    Named<TMP_InputField>(a[1]).TypeAndEndEdit(string.Join(" ", a.Skip(2)));
                    break;
                case "toggle":
                    Named<Toggle>(a[1]).isOn = a[2] == "1";
                    break;
                case "select":
                    Named<TMP_Dropdown>(a[1]).value = int.Parse(a[2]);
                    break;
                case "join":
                    Watch(NetworkManager.Singleton);
                    write("[host] " + a[1] + " asks to join with character " + a[2]);
                    RemoteJoin(a[1], int.Parse(a[2]), a.Length > 3 ? ParseColor(a[3]) : null);
                    break;
                case "leave":
                    NetworkManager.Singleton.RemotePlayerLeave(ulong.Parse(a[1]));
                    break;
                case "put":
                    // A remote player's own client moves its body; here the host does it for them.
                    if (!NetworkManager.Singleton.ConnectedClients.TryGetValue(ulong.Parse(a[1]), out var client) || client.PlayerObject == null)
                        throw new ArgumentException("no player " + a[1]);
                    client.PlayerObject.transform.position = new Vector3(F(a[2]), F(a[3]), F(a[4]));
                    break;
                case "wait":
                    Wait(F(a[1]));
                    break;
                case "scroll":
                    Input.Scroll(new Vector2(0, F(a[1])));
                    break;
                case "drag":
                    Drag(new Vector2(F(a[1]), F(a[2])));
                    break;
                case "upnp":
                    Upnp(int.Parse(a[1]));
                    break;
                case "screen":
                    write(Screen());
                    break;
                default:
                    write(Usage);
                    break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException || e is InvalidOperationException)
        {
            write("[host] " + (e is IndexOutOfRangeException || e is FormatException ? "missing or bad value" : e.Message) + ". " + Usage);
        }
    }

    NetworkManager watched;

    /// <summary>Reports what became of the remote players' requests.</summary>
    void Watch(NetworkManager manager)
    {
        if (watched == manager) return;
        watched = manager;
        manager.RemotePlayerRefused += (id, reason) => write("[host] remote player " + id + " was refused: " + reason);
        manager.OnClientConnectedCallback += id => { if (id != manager.LocalClientId) write("[host] remote player " + id + " joined"); };
    }

    static void Hold(string control, float seconds)
    {
        Down(control);
        Wait(seconds);
        Up(control);
    }

    /// <summary>The control goes down and stays held across lines until /up.</summary>
    static void Down(string control)
    {
        InputSystemHost.Press(ControlPath(control));
        if (LegacyKey(control) is KeyCode key) Input.PressKey(key);
    }

    static void Up(string control)
    {
        InputSystemHost.Release(ControlPath(control));
        if (LegacyKey(control) is KeyCode key) Input.ReleaseKey(key);
    }

    static Color? ParseColor(string s)
    {
        var p = s.Split(',').Select(F).ToArray();
        return new Color(p[0], p[1], p[2], p.Length > 3 ? p[3] : 1);
    }

    /// <summary>A remote player's join request, with its look (body colour) if given.</summary>
    public static ulong RemoteJoin(string name, int character, Color? body = null)
    {
        // A remote client sends the look stored on its own machine: the default one here.
        var look = World.DefaultLook();
        if (body.HasValue) look.bodyCol = body.Value;
        using var writer = new FastBufferWriter(256, Allocator.Temp);
        writer.WriteNetworkSerializable(new ClientConnectionData { playerName = name, playerCharacterSelection = character, playerLook = look, serverIP = "", serverPort = 7777 });
        return NetworkManager.Singleton.RemotePlayerJoin(writer.ToArray());
    }

    static void Drag(Vector2 delta)
    {
        var window = Object.FindObjectsOfType<DraggableConsoleWindow>().FirstOrDefault() ?? throw new ArgumentException("the console window is hidden");
        var e = new PointerEventData { delta = delta };
        window.OnPointerEnter(e); window.OnPointerDown(e); window.OnPointerMove(e); window.OnPointerUp(e); window.OnPointerExit(e);
    }

    void Upnp(int port)
    {
        var upnp = UPNPSupport.Instance;
        upnp.deviceFound ??= new StandInRouter();
        write("[upnp] external IP: " + upnp.GetExternalIP().Result);
        var mapping = upnp.CreatePortMapping(port, port, "Backrooms game").Result;
        write("[upnp] mapping: " + (mapping == null ? "refused" : mapping.Protocol + " " + mapping.PrivatePort + " -> " + mapping.PublicPort));
        var check = upnp.ValidateMapping(port).Result;
        write("[upnp] check: " + (check == null ? "none" : check.Protocol + " " + check.PublicPort + " (" + check.Description + ")"));
    }

    /// <summary>Writes what changed on screen during the frame: console output, messages, end text.</summary>
    void Observe()
    {
        var console = DebugController.instance ? DebugController.instance.Get<TMP_Text>("outputText") : null;
        if (console)
        {
            string now = console.text;
            if (now.StartsWith(lastConsole)) { if (now.Length > lastConsole.Length) write(now.Substring(lastConsole.Length).TrimEnd('\n')); }
            else write("[console cleared]" + (now.Length > 0 ? "\n" + now.TrimEnd('\n') : ""));
            lastConsole = now;
        }
        if (ErrorLoggingSystem.Instance)
            foreach (Transform row in ErrorLoggingSystem.Instance.transform.Find("Messages"))
                if (shownMessages.Add(row.gameObject.GetInstanceID())) write("[message] " + row.GetComponent<TMP_Text>().text);
        if (EndGameUIController.Instance)
        {
            string end = EndGameUIController.Instance.Get<TextMeshProUGUI>("endText").text;
            if (end != lastEnd && end != "") write("[end of round] " + end);
            lastEnd = end;
        }
    }

    public static string Screen()
    {
        var lines = new List<string> { $"=== screen: scene {SceneManager.GetActiveScene().name}, t={Time.time:F1}s ===" };
        var console = DebugController.instance ? DebugController.instance.Get<TMP_Text>("outputText") : null;
        foreach (var t in Object.FindObjectsOfType<TMP_Text>().Where(t => t != console && t.enabled && t.text != "" && t.color.a > 0.01f))
            lines.Add($"  text {t.name}: {t.text}");
        foreach (var t in Object.FindObjectsOfType<Text>().Where(t => t.enabled && t.text != "" && t.color.a > 0.01f))
            lines.Add($"  text {t.name}: {t.text}");
        foreach (var t in Object.FindObjectsOfType<Toggle>())
            lines.Add($"  toggle {t.name}: {(t.isOn ? "on" : "off")}");
        var consoleInput = DebugController.instance ? DebugController.instance.Get<TMP_InputField>("inputField") : null;
        foreach (var f in Object.FindObjectsOfType<TMP_InputField>().Where(f => f != consoleInput))
            lines.Add($"  field {f.name}: {f.text}");
        foreach (var d in Object.FindObjectsOfType<TMP_Dropdown>())
            lines.Add($"  dropdown {d.name}: {(d.value < d.options.Count ? d.options[d.value].text : d.value.ToString())}");
        var nm = NetworkManager.Singleton;
        if (nm != null)
            foreach (var client in nm.ConnectedClients.Values.Where(c => c.PlayerObject != null))
            {
                var state = client.PlayerObject.GetComponent<PlayerNetworkStateManager>();
                string name = ServerPlayerStatsController.instance ? ServerPlayerStatsController.instance.ClientIdToNameAllCLients(client.ClientId) : "?";
                var body = client.PlayerObject.GetComponentInChildren<BodyColorManager>();
                lines.Add($"  player {client.ClientId} \"{name}\" {state.PlayerType} at {client.PlayerObject.transform.position} " +
                          (state.IsAlive ? "alive" : "dead") + (state.IsInvincible.Value ? " invincible" : "") +
                          (body ? " body " + body.GetBodyMaterial().GetColor("_BaseColor") : ""));
            }
        if (KeyUIHandler.Instance)
        {
            var slots = KeyUIHandler.Instance.transform.Find("Keys").Cast<Transform>().ToList();
            lines.Add($"  keys found: {slots.Count(s => s.GetComponent<Image>().sprite != null)} of {slots.Count}");
            if (slots.Count > 0) lines.Add("  key bar: " + string.Join(", ", slots.Select(s => s.GetComponent<Image>().sprite?.name ?? "empty")));
        }
        foreach (var e in Object.FindObjectsOfType<UIPowerUpEntry>().OrderBy(e => int.Parse(e.Get<TMP_Text>("numberText").text)))
            lines.Add($"  powerup bar slot {e.Get<TMP_Text>("numberText").text}: {e.Get<Image>("powerupThumbnail").sprite.name.Replace(" icon", "")}");
        foreach (var k in Object.FindObjectsOfType<NetworkedKey>())
            lines.Add($"  {(KeyType)k.KeyType} key at {k.transform.position}");
        foreach (var p in Object.FindObjectsOfType<PowerupBehaviour>().Where(p => p.GetComponent<CapsuleCollider>().enabled))
            lines.Add($"  powerup {p.Get<PowerupType>("powerupType")} at {p.transform.position}");
        foreach (var z in Object.FindObjectsOfType<SafeArea>())
            lines.Add($"  escape zone at {z.transform.position}");
        foreach (var d in Object.FindObjectsOfType<NetworkedDoor>())
            lines.Add($"  door at {d.transform.position}: {(d.isOpen.Value ? "open" : "shut")}");
        if (MapController.Instance)
            foreach (Transform point in MapController.Instance.Map)
            {
                var c = point.GetComponent<Image>().color;
                lines.Add($"  minimap point {c with { a = 1 }} at {(Vector2)point.localPosition} " + (c.a > 0 ? "shown" : "hidden"));
            }
        var indicator = SmilerCloseIndicator.Instance;
        if (indicator && indicator.Get<Transform>("aimPivot"))
            lines.Add($"  smiler-close indicator: left {indicator.Get<Material>("leftMaterial").GetFloat("_CurrentScroll"):F2}, " +
                      $"right {indicator.Get<Material>("rightMaterial").GetFloat("_CurrentScroll"):F2} (1 is none, lower is stronger)");
        if (TimerManager.instance) lines.Add("  timer: " + TimerManager.instance.Get<TMP_Text>("timerText").text);
        return string.Join("\n", lines);
    }
}
