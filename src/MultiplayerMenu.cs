/*
 * Runs the multiplayer lobby as a set of menus drawn in OnGUI. From the common menu the player
 * either configures a Level and starts a uLink server, or enters an address and connects as a
 * client. When a client connects, the server sends it the level by RPC, and both sides load the
 * map's scene through StartGame. Escape is latched in Update and consumed once by whichever menu
 * checks it. Awake fixes the view ID and registers bit stream codecs for the enum and dictionary
 * types before any RPC runs.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class MultiplayerMenu : uLink.MonoBehaviour
{
    /// <summary>
    /// Selects the menu OnGUI draws; apart from its initializer, only OpenMenu and CloseMenu change
    /// it.
    /// </summary>
    enum State
    {
        CommonMenu,
        Server,
        ServerSetupRules,
        ServerSetupPlatform,
        ServerSetupResources,
        Client,
    };
    
    private State state = State.CommonMenu;

    /// <summary>
    /// Set by Fail and shown above every menu.
    /// </summary>
    private string error_message;
    /// <summary>
    /// Captured when Connect is pressed, so the connecting view shows the address that was actually
    /// dialled.
    /// </summary>
    private string connecting_to;

    public string server_ip = "127.0.0.1";
    public int server_port = 7100;

    /// <summary>
    /// The level being configured; the setup menus edit it in place, and StartServer publishes it
    /// through Config.multiplayer_level.
    /// </summary>
    Level level = Config.DefaultMultiplayerLevel();
    /// <summary>
    /// Scene names kept parallel to all_maps, so a grid index picks the matching Map.
    /// </summary>
    private string[] maps;
    private int selected_map;
    private List<Map> all_maps;

    /// <summary>
    /// WinCondition names in the order Enum.GetValues returns them.
    /// </summary>
    private string[] types;
    private int selected_type;

    /// <summary>
    /// Element names parallel to Config.getElements; they are parsed back to Element.Name when
    /// selected.
    /// </summary>
    private string[] elements;
    private int selected_element;
    private Element.Name element;

    private Vector2 scroll_position = Vector2.zero;

    public AudioClip clickSound;

    /// <summary>
    /// Plays the click sound on press, using this object's audio source.
    /// </summary>
    private bool Button(string text)
    {
        if (GUILayout.Button(text))
        {
            
            audio.PlayOneShot(clickSound);
            return true;
        }
        return false;
    }

    void Awake()
    {
        all_maps = Config.getMaps().Values.ToList();
        maps = all_maps.Select(m => m.scene).ToArray();

        // A fixed view ID lets the ReceiveLevel RPC address this same object on the other peer.
        networkView.SetManualViewID(2);
        types = Enum.GetValues(typeof(Rules.WinCondition)).Cast<object>().Select(type => type.ToString()).ToArray();
        elements = Config.getElements().Select(e => e.name.ToString()).ToArray();

        // Enums are written as ints, and the element dictionary uses Level's own codec.
        uLink.BitStreamCodec.Add<Rules.WinCondition>(DeserializeEnum, SerializeEnum);
        uLink.BitStreamCodec.Add<Element.Name>(DeserializeEnum, SerializeEnum);
        uLink.BitStreamCodec.Add<GameState>(DeserializeEnum, SerializeEnum);
        uLink.BitStreamCodec.Add<Dictionary<Element.Name, int>>(Level.DeserializeElementNameDictionary, Level.SerializeElementNameDictionary);
    }

    /// <summary>
    /// OnGUI runs several times per frame, so the key press is latched here and cleared by the
    /// first Escape call, and one press closes only one menu.
    /// </summary>
    private bool escape;

    private bool Escape()
    {
        bool ret = escape;
        escape = false;
        return ret;
    }

    void Update()
    {
        escape = escape || Input.GetKeyDown("escape");
    }

    void Fail(string error)
    {
        error_message = error;
        Debug.LogError(error);
    }

    /// <summary>
    /// A field that holds no number, as when it is cleared to type a new one, keeps the old value.
    /// </summary>
    static int ParseField(string text, int old_value)
    {
        int value;
        // For example, typing a letter after "7100" fails to parse, so the port stays 7100 and the
        // field is redrawn without the letter.
        return Int32.TryParse(text, out value) ? value : old_value;
    }

    private void OpenMenu(State new_state)
    {
        state = new_state;
    }

    private void CloseMenu()
    {
        state = State.CommonMenu;
    }

    private void OnGUI()
    {
        if (error_message != null)
        {
            GUILayout.Label("Error: " + error_message);
        }

        switch (state)
        {
            case State.CommonMenu:
                CommonMenu();
                break;
            case State.Server:
                ServerMenu();
                break;
            case State.ServerSetupRules:
                ServerSetupRules();
                break;
            case State.ServerSetupPlatform:
                ServerSetupPlatform();
                break;
            case State.ServerSetupResources:
                ServerSetupResources();
                break;
            case State.Client:
                ClientMenu();
                break;
        }
    }

    private void CommonMenu()
    {
        Menu.Begin("Multiplayer Menu", 3);

        if (Button("Create Server"))
        {
            OpenMenu(State.Server);
        }

        if (Button("Join Game"))
        {
            OpenMenu(State.Client);
        }

        if (Button("Main Menu") || Escape())
        {
            Application.LoadLevel(Config.GetMainMenuLevel());
        }

        Menu.End();
    }

    private void ServerMenu()
    {
        // Once the server is running, only the waiting view is shown.
        if (uLink.Network.peerType == uLink.NetworkPeerType.Server)
        {
            Menu.Begin("Server Created", 3, 250);

            string host_name = uLink.Network.player.ipAddress;
            string port = uLink.Network.player.port.ToString();

            GUILayout.Label("Server Adress: " + host_name + ":" + port);

            GUILayout.Label("Waiting for players...");
            
            if (Button("Cancel") || Escape())
            {
                // After disconnecting the peer is no longer a server, so the create form returns.
                uLink.Network.Disconnect();
            }

            Menu.End();
        }
        else
        {
            Menu.Begin("Create Server", 9, 200);

            scroll_position = GUILayout.BeginScrollView(scroll_position);

            // The chosen map is written into the level and checked again on every GUI pass.
            selected_map =  GUILayout.SelectionGrid(selected_map, maps, 2);
            level.map = all_maps[selected_map];
            level.configurable = true;
            level.Check();

            GUILayout.EndScrollView();

            GUILayout.Label(level.map.description);

            // The platform menu is offered only for configurable maps.
            if (level.map.configurable && Button("Setup Platform"))
            {
                OpenMenu(State.ServerSetupPlatform);
            }

            if (Button("Setup Rules"))
            {
                OpenMenu(State.ServerSetupRules);
            }

            if (Button("Setup Resources"))
            {
                OpenMenu(State.ServerSetupResources);
            }

            GUILayout.BeginHorizontal();
            GUILayout.Label("Port");
            server_port = ParseField(GUILayout.TextField("" + server_port), server_port);
            GUILayout.EndHorizontal();

            if (Button("Start Server"))
            {
                StartServer();
            }

            if (Button("Cancel") || Escape())
            {
                CloseMenu();
            }

            Menu.End();
        }
    }

    /// <summary>
    /// Builds a text summary of the rules, then starts a server for 32 connections on the chosen
    /// port. uLink_OnServerInitialized reports success.
    /// </summary>
    private void StartServer()
    {
        Config.multiplayer_level = level;
        Config.multiplayer_level.description = String.Format("Win condition: {0}\r\neditor_time_limit {1}\r\naction_time_limit {2}\r\ngravity {3}\r\n",
            level.win_condition, level.editor_time_limit, level.action_time_limit, level.gravity);
        uLink.Network.InitializeServer(32, server_port);
    }

    private void ServerSetupPlatform()
    {
        Menu.Begin("Setup Platform", 6, 200);

        GUILayout.BeginHorizontal();
        GUILayout.Label("Platform width");
        // The current value is cut to an int before parsing. If the width held 12.5, the text
        // "12.5" would not parse as an Int32, so the width becomes 12.
        level.platform_size.x = ParseField(GUILayout.TextField(level.platform_size.x.ToString()), (int)level.platform_size.x);
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Platform depth");
        level.platform_size.y = ParseField(GUILayout.TextField(level.platform_size.y.ToString()), (int)level.platform_size.y);
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Distance");
        level.platform_distance = ParseField(GUILayout.TextField(level.platform_distance.ToString()), (int)level.platform_distance);
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Buildzone height");
        level.buildzone_height = ParseField(GUILayout.TextField(level.buildzone_height.ToString()), (int)level.buildzone_height);
        GUILayout.EndHorizontal();
 
        if (Button("Check"))
        {
            level.Check();
        }

        // Close checks the level again before returning to the server menu.
        if (Button("Close") || Escape())
        {
            level.Check();
            OpenMenu(State.Server);
        }

        Menu.End();
    }

    private void ServerSetupResources()
    {
        Menu.Begin("Setup Resources", 9, 350);

        level.limit_element_count = GUILayout.Toggle(level.limit_element_count, "Limit count");
        level.limit_element_price = GUILayout.Toggle(level.limit_element_price, "Limit price");

        GUILayout.BeginHorizontal();
        GUILayout.Label("Money");
        level.initial_money = ParseField(GUILayout.TextField(level.initial_money.ToString()), level.initial_money);
        GUILayout.EndHorizontal();

        selected_element = GUILayout.SelectionGrid(selected_element, elements, 3);
        // The selected name is parsed back into the enum value it came from.
        element = (Element.Name)Enum.Parse(typeof(Element.Name), elements[selected_element]);

        // An element seen for the first time gets 0 entries, so the Count and Price fields have a
        // value to show; this happens even if the host changes nothing.
        if (!level.element_limit.elements.ContainsKey(element))
        {
            level.element_limit.elements.Add(element, 0);
        }

        if (!level.element_price.elements.ContainsKey(element))
        {
            level.element_price.elements.Add(element, 0);
        }

        GUILayout.BeginHorizontal();
        GUILayout.Label("Count");
        level.element_limit.elements[element] = ParseField(GUILayout.TextField("" + level.element_limit.elements[element]), level.element_limit.elements[element]);
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Price");
        level.element_price.elements[element] = ParseField(GUILayout.TextField("" + level.element_price.elements[element]), level.element_price.elements[element]);
        GUILayout.EndHorizontal();

        if (Button("Close") || Escape())
        {
            OpenMenu(State.Server);
        }

        Menu.End();
    }

    private void ServerSetupRules()
    {
        Menu.Begin("Setup Rules", 6, 420);

        GUILayout.Label("Win condition");

        selected_type = GUILayout.SelectionGrid(selected_type, types, 3);
        // The grid index is cast straight to the enum, so it matches the named value only while
        // the enum's values run 0, 1, 2 and so on in order.
        level.win_condition = (Rules.WinCondition)selected_type;

        GUILayout.BeginHorizontal();
        GUILayout.Label("Editor time (seconds, -1 for unlimited)");
        level.editor_time_limit = ParseField(GUILayout.TextField(level.editor_time_limit.ToString()), (int)level.editor_time_limit);
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Action time (seconds, -1 for unlimited)");
        level.action_time_limit = ParseField(GUILayout.TextField(level.action_time_limit.ToString()), (int)level.action_time_limit);
        GUILayout.EndHorizontal();

        if (Button("Close") || Escape())
        {
            OpenMenu(State.Server);
        }

        Menu.End();
    }

    private void ClientMenu()
    {
        // While the peer type is Client, this shows the target address and offers to cancel.
        if (uLink.Network.peerType == uLink.NetworkPeerType.Client)
        {
            Menu.Begin("Connecting", 3, 250);

            GUILayout.Label("Server Adress: " + connecting_to);
            GUILayout.Label("Connecting to server...");
            
            if (Button("Cancel") || Escape())
            {
                uLink.Network.Disconnect();
            }

            Menu.End();
        }
        else
        {
            Menu.Begin("Join Game", 4, 200);

            GUILayout.BeginHorizontal();
            GUILayout.Label("Server IP");
            server_ip = GUILayout.TextField(server_ip);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("Server port");
            server_port = ParseField(GUILayout.TextField(server_port.ToString()), server_port);
            GUILayout.EndHorizontal();

            if (Button("Connect"))
            {
                connecting_to = server_ip + ":" + server_port;
                // A failed connection arrives in uLink_OnFailedToConnect and is shown through
                // Fail.
                uLink.Network.Connect(server_ip, server_port);
            }

            if (Button("Cancel") || Escape())
            {
                CloseMenu();
            }

            Menu.End();
        }
    }

    void uLink_OnServerInitialized()
    {
        Debug.Log("Server successfully started");
    }

    void uLink_OnConnectedToServer()
    {
        Debug.Log("Now connected to server");
    }

    void uLink_OnPlayerDisconnected(uLink.NetworkPlayer player)
    {
        // Removes the objects and buffered RPCs of the player who left.
        uLink.Network.DestroyPlayerObjects(player);
        uLink.Network.RemoveRPCs(player);
    }

    void uLink_OnFailedToConnect(uLink.NetworkConnectionError error)
    {
        Fail(error.ToString());
    }

    void uLink_OnPlayerConnected(uLink.NetworkPlayer player)
    {
        Debug.Log("Player connected from " + player.ipAddress + ":" + player.port);
        // The level is sent to the new player before the server loads the scene itself.
        SendLevel(player);
        StartGame();
    }

    [RPC]
    void ReceiveLevel(Level server_level)
    {
        // On the client, the received level replaces the local one before the scene loads.
        Config.multiplayer_level = server_level;
        StartGame();
    }

    void SendLevel(uLink.NetworkPlayer player)
    {
        // The level is checked again before it is sent, and it goes only to the player who
        // connected.
        Config.multiplayer_level.Check();
        networkView.RPC("ReceiveLevel", player, Config.multiplayer_level);
    }

    void StartGame()
    {
        // Marks the scene change as multiplayer, then loads the map's scene.
        Config.change_level_kind = Config.ChangeLevelKind.MultiPlayer;
        Application.LoadLevel(Config.multiplayer_level.map.scene);
    }

    public static void SerializeEnum(uLink.BitStream stream, object value, params object[] args)
    {
        stream.Write<int>((int)value);
    }

    /// <summary>
    /// Returns the raw int that was read; the target type is not used.
    /// </summary>
    public static object DeserializeEnum(uLink.BitStream stream, Type type, params object[] args)
    {
        return stream.Read<int>();
    }
}
