/*
 * Runs one match of a two-player bastion game as a Unity component, in single-player against an AI
 * or over a uLink network between a server and a client. Awake loads element config and the level,
 * creates the players and one Bastion per player from tagged build zones, lays out the platforms,
 * spawns the local character, and picks a starting state. Each frame Update rebuilds the on-screen
 * messages, handles input and steps a state machine: Loading → Editor → PreAction → Action →
 * AfterMatch, with Failed reachable from anywhere through Fail. On the master, timed transitions
 * and winner checks happen locally. The server sends each state change and the winner to the other
 * peer by RPC, and the client follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Loading is the default value, so a fresh component already counts as Loading before any
/// SetGameState call.
/// </summary>
public enum GameState {
    Loading,
    Editor,
    PreAction,
    Action,
    AfterMatch,
    Failed,
}


public enum NetworkGameMode {
	Single,
	Network,
}

public enum GUI_State {
	None,
	Menu,
	Description,
	Settings,
	EditorSaveScene,
	EditorLoadScene,
}

public enum LogicType {
    Master,
    Slave,
}

/// <summary>
/// The players and bastions dictionaries are both keyed by Player.name, so the two players' names
/// must differ.
/// </summary>
public class GameLogic : uLink.MonoBehaviour {
    public Transform character_prefab;
    public AudioClip winSound;
    public AudioClip loseSound;
    public bool load_level = true;

    internal LogicType logic_type;
    internal ElementManager manager;
    internal Level current_level;
    internal List<Element> elements;
    internal List<Level> levels;
    internal Dictionary <Element.Name, Element> elements_by_name;

    internal Dictionary <string, Bastion> bastions = new Dictionary <String, Bastion> ();
    internal Dictionary <string, Player> players = new Dictionary <String, Player> ();

    internal Player local_player;
    internal Player remote_player;
    /// <summary>
    /// Null means no result yet, and it also stands for a draw after SetWinner(null, null).
    /// </summary>
    internal Player winner;

    internal string current_tool;

    private Transform character;
    internal bool cursor_locked;
    internal GUI_State gui_state;
    internal GameState game_state;

    private EditorCharacterController editor_character_controller;
    private ActionCharacterController action_character_controller;

    private string fail_msg = string.Empty;
    private string winner_comment = string.Empty;

    internal NetworkGameMode network_game_mode;
    /// <summary>
    /// Seconds to show the AfterMatch screen before LoadNextLevel: 3 in single-player and -1 in
    /// network games, where the countdown text is hidden.
    /// </summary>
    private float aftermatch_delay;
    internal Messages messages = new Messages ();
    /// <summary>
    /// Set once the level's bastion scenes are loaded, so the per-frame Loading check stops
    /// re-downloading and re-applying them.
    /// </summary>
    private bool instant_bastion_loaded = false;

    internal TimeInfo time_info = new TimeInfo();

    void Awake() {
        Style.Start ();
        messages.Start ();

        // The order matters. Levels come from config, bastions need players, scene layout resizes
        // the build zones the bastions hold, and spawning the character needs both bastions.
        LoadConfig();
        ShooseLevel();
        MakeGame();
        CreatePlayers();
        SetupScene();
        SetupLocalPlayer();

        ResetGameState();

        // apply gravity
        if (current_level != null) {
            Physics.gravity = current_level.gravity;
        }
    }

    /// <summary>
    /// Picks current_level from Config.change_level_kind. SinglePlayer indexes the campaign list
    /// with Config.current_singleplayer_level. None gives no level at all when load_level is false.
    /// </summary>
    void ShooseLevel() {
        switch (Config.change_level_kind) {
        case Config.ChangeLevelKind.Editor:
            current_level = Config.EditorLevel();
            break;
        case Config.ChangeLevelKind.None:
            if (load_level) {
                current_level = Config.DefaultSingleplayerLevel();
            } else {
                current_level = null;
            }
            break;
        case Config.ChangeLevelKind.SinglePlayer:
            current_level = levels [Config.current_singleplayer_level];
            break;
        case Config.ChangeLevelKind.MultiPlayer:
            current_level = Config.multiplayer_level;
            break;
        }
    }

    /// <summary>
    /// Builds the player set for the mode. SinglePlayer and MultiPlayer open the level description
    /// first, and Loading waits for it to be closed before marking the player ready.
    /// </summary>
    void MakeGame() {
        switch (Config.change_level_kind) {
        case Config.ChangeLevelKind.None:
        case Config.ChangeLevelKind.Editor:
            CreateSingleGamePlayers();
            SetCursorLock(true);
            break;
        case Config.ChangeLevelKind.SinglePlayer:
            CreateSingleGamePlayers();
            current_level = levels[Config.current_singleplayer_level];
            OpenGUI (GUI_State.Description);
            break;
        case Config.ChangeLevelKind.MultiPlayer:
            MakeMultiPlayerGame();
            OpenGUI (GUI_State.Description);
            break;
        }
    }

    void FinalScreen() {
        LoadLevel("FinalScreen");
    }

    /// <summary>
    /// On a single-player win this advances the campaign index, showing the final screen once it
    /// runs past the last level. On a loss it replays the same level, and network games return to
    /// the main menu.
    /// </summary>
    void LoadNextLevel() {
        switch (network_game_mode) {
        case NetworkGameMode.Single:
            if (winner == local_player ) {
                Config.current_singleplayer_level++;

                if (levels == null || Config.current_singleplayer_level >= levels.Count) {
                    current_level = null;
                    FinalScreen();
                    return;
                }

                current_level = levels [Config.current_singleplayer_level];

                Clear();
                LoadScene(current_level);
            } else {
                Restart();
            }
            break;
        case NetworkGameMode.Network:
            MainMenu();
            break;
        }
    }

    /// <summary>
    /// Sets game_state directly rather than through SetGameState, so no RPC is sent and no
    /// controller or timeScale change happens before the scene load.
    /// </summary>
    void LoadScene(Level level) {
        game_state = GameState.Loading;
        Config.current_scene = level.map.scene;
        Debug.Log("Loading " + Config.current_scene);
        LoadLevel(Config.current_scene);
    }

    void LoadLevel(string scene) {
        SetCursorLock(false);
        Application.LoadLevel(scene);
    }


    /// <summary>
    /// Builds a human on buildzone1 and an AI on buildzone2, the AI turned 180° about the up axis
    /// to face the human. The AI uses the level's AI settings or a new AI. Single-player is always
    /// Master.
    /// </summary>
    void CreateSingleGamePlayers () {
        LoadConfig();

        players.Clear();

        local_player = new Player (Player.Control.Human, "Human player", "buildzone1", Quaternion.identity, null);
        players.Add (local_player.name, local_player);

        remote_player = new Player (Player.Control.AI, "Computer", "buildzone2", Quaternion.AngleAxis(180, Vector3.up), current_level != null && current_level.ai != null ? current_level.ai : new AI ());
        players.Add (remote_player.name, remote_player);
            
        logic_type = LogicType.Master;
        aftermatch_delay = 3;
    }

    /// <summary>
    /// Both sides create the same two players. The server takes p1 and becomes Master, and the
    /// client takes p2 and becomes Slave, so each peer's local_player is the opposite entry.
    /// </summary>
    void MakeMultiPlayerGame () {
        Player p1 = new Player (Player.Control.Human, "(Server)", "buildzone1", Quaternion.identity, null);
        Player p2 = new Player (Player.Control.Human, "(Client)", "buildzone2", Quaternion.AngleAxis(180, Vector3.up), null);

        if (uLink.Network.peerType == uLink.NetworkPeerType.Server) {
            local_player = p1;
            remote_player = p2;

            logic_type = LogicType.Master;
        } else {
            local_player = p2;
            remote_player = p1;

            logic_type = LogicType.Slave;
        }

        local_player.description += "You " + local_player.name;
        remote_player.description += "Enemy " + remote_player.name;

        players.Clear ();

        players.Add (p1.name, p1);
        players.Add (p2.name, p2);

        // Both peers use the same fixed view ID, so RPCs sent through this networkView reach the
        // matching GameLogic on the other side.
        networkView.SetManualViewID(1);

        aftermatch_delay = -1;
    }

    /// <summary>
    /// Places the character just outside its own build zone, on the side facing away from the
    /// enemy, then turns it toward the enemy zone at its own height. Both controllers start
    /// disabled, and the state machine enables them later.
    /// </summary>
    void SetupLocalPlayer () {
        try {
            // Unit vector from the enemy build zone toward our own.
            Vector3 off = (bastions [local_player.name].buildzone.position - getEnemyBastion(local_player).buildzone.position).normalized;
            Transform buildzone = bastions [local_player.name].buildzone;
            // Half the zone's extent along that vector plus the controller radius. For example,
            // with zones at z=-10 and z=+10 and a scale of (8,2,6), off=(0,0,-1), the dot product
            // gives 3, and a radius of 0.5 puts the spawn at z=-13.5.
            float len = Mathf.Abs(Vector3.Dot(off, buildzone.localScale/2))+character_prefab.GetComponent<CharacterController>().radius;
            Vector3 pos = buildzone.position + off*len;
            // Drops to the zone's bottom face, then raises by the controller height so the capsule
            // stands on the ground.
            pos.y = pos.y - buildzone.transform.localScale.y/2 + character_prefab.GetComponent<CharacterController>().height;

            character = InstantiateNetwork (character_prefab, pos, Quaternion.identity) as Transform;
            Vector3 enemy = getEnemyBastion(local_player).buildzone.transform.position;
            enemy.y = character.transform.position.y;
            character.LookAt(enemy);

            // Scene-wide lookup: these are whatever controller instances FindObjectOfType returns
            // first, wired to the local bastion.
            editor_character_controller = (EditorCharacterController) FindObjectOfType (typeof (EditorCharacterController));
            editor_character_controller.bastion = bastions [local_player.name];
            editor_character_controller.elements_by_name = elements_by_name;

            action_character_controller = (ActionCharacterController) FindObjectOfType (typeof (ActionCharacterController));
            action_character_controller.bastion = bastions [local_player.name];

            character.GetComponent<ActionCharacterController>().Disable();
            character.GetComponent<EditorCharacterController>().Disable();
            character.GetComponent<EditorCharacterController>().SetEnabledAll(false);
        } catch (Exception e) {
            Fail ("SetupTerrain: " + e);
        }
    }

    /// <summary>
    /// A missing build-zone tag or a duplicate player name throws inside the loop, and the loop
    /// ends in Fail, leaving bastions partly filled.
    /// </summary>
    void CreatePlayers () {
        try {
            bastions.Clear ();

            foreach (Player player in players.Values) {

                GameObject buildzone = GameObject.FindWithTag (player.buildzone);

                if (buildzone == null) {
                    throw new Exception ("No buildzone " + player.buildzone);
                }

                Bastion bastion = new Bastion (buildzone.transform, player, this);
                bastions.Add (player.name, bastion);
            }
        } catch (Exception e) {
            Fail ("SetupTerrain: " + e);
        }
    }

    /// <summary>
    /// Only configurable levels reshape the scene. Index 0 goes to negative z and index 1 to
    /// positive z.
    /// </summary>
    void SetupScene () {
        if (current_level != null && current_level.configurable) {
            for (int i = 0; i < 2; i++) {
                // setup platforms
                string platform_tag = "platform" + (i+1);
                GameObject platform = GameObject.FindWithTag (platform_tag);
                if (platform == null) {
                    Fail ("Cannon find object with tag " + platform_tag);
                    return;
                }
                platform.transform.localScale = new Vector3 (current_level.platform_size.x, platform.transform.localScale.y, current_level.platform_size.y);
                // For example, with platform_distance 10 and platform_size.y 20, the centers land
                // at z=±15, leaving inner edges at ±5 and a gap of 10.
                platform.transform.position = new Vector3 (0, platform.transform.position.y, (i * 2 - 1) * (current_level.platform_distance/2 + current_level.platform_size.y/2));

                // apply levels configuration
                string tag = "buildzone" + (i+1);
                GameObject buildzone = GameObject.FindWithTag (tag);
                if (buildzone == null) {
                    Fail ("Cannon find object with tag " + tag);
                    return;
                }
                buildzone.transform.localScale = new Vector3 (platform.transform.localScale.x, current_level.buildzone_height, platform.transform.localScale.z);
                // The zone is centered at half its height, so its base sits at y=0.
                buildzone.transform.position = new Vector3 (platform.transform.position.x, current_level.buildzone_height/2, platform.transform.position.z);

                // "stretch" texture
                platform.renderer.material.mainTextureScale = current_level.platform_size;
            }
        }
    }

    void ResetGameState () {
        switch (Config.change_level_kind) {
        case Config.ChangeLevelKind.MultiPlayer:
            network_game_mode = NetworkGameMode.Network;
            break;
        case Config.ChangeLevelKind.None:
        case Config.ChangeLevelKind.SinglePlayer:
        case Config.ChangeLevelKind.Editor:
            network_game_mode = NetworkGameMode.Single;
            break;
        }

        this.winner = null;

        // a setup that failed in Awake keeps its failure on the screen
        if (game_state == GameState.Failed) {
            return;
        }

        // With no level in single-player, play starts straight in the editor. Because game_state
        // already defaults to Loading, the other branch returns at SetGameState's equality check,
        // so it neither sends an RPC nor starts the Loading timer.
        if (current_level == null && network_game_mode == NetworkGameMode.Single) {
            SetGameState(GameState.Editor);
        } else {
            SetGameState(GameState.Loading);
        }
    }

    /// <summary>
    /// Drops the references tied to the current scene before the next one loads.
    /// </summary>
    void Clear () {
        character = null;
        this.players.Clear ();
        this.bastions.Clear ();
    }

    /// <summary>
    /// In editor mode the bastion is reset in place. Otherwise the current scene reloads, and Awake
    /// runs again with the unchanged campaign index.
    /// </summary>
    internal void Restart() {

        if (Config.change_level_kind == Config.ChangeLevelKind.Editor) {
            RestartEditor();
        } else {
            LoadLevel(Application.loadedLevelName);
        }
    }

    /// <summary>
    /// Removes every tagged bullet, restores each block of the local bastion and resets it. Physics
    /// is switched off last because Restore enables it.
    /// </summary>
    void RestartEditor() {
        SetGameState(GameState.Editor);

        // clear bullets
        foreach (GameObject bullet in GameObject.FindGameObjectsWithTag("bullet")) {
            DestroyNetwork (bullet);
        }

        // restore blocks
        foreach (Block block in bastions[local_player.name].blocks.Values) {
            block.script.Restore ();
        }

        bastions[local_player.name].Restart ();
        // Restore turned physics on: the editor's blocks stand still
        bastions[local_player.name].SetSimulation (false);
    }

    /// <summary>
    /// Polled every frame during Loading. It returns false while DownloadManager.getScene yields
    /// null for a needed scene and is retried next frame. The AI scene is used only in
    /// single-player.
    /// </summary>
    bool LoadInstantBastion (Level new_level) {
        if (instant_bastion_loaded)
            return true;

        string ai_scene = null;
        string user_scene = null;

        try {
            // load AI scene
            if (!string.IsNullOrEmpty (new_level.ai_bastion) && network_game_mode == NetworkGameMode.Single) {
                ai_scene = DownloadManager.getScene (new_level.ai_bastion);
                if (ai_scene == null)
                    return false;
            }

            // load user scene
            if (!string.IsNullOrEmpty(new_level.instant_bastion)) {
                user_scene = DownloadManager.getScene (new_level.instant_bastion);
                if (user_scene == null)
                    return false;
            }

            // load scene to bastions
            if (user_scene != null) {
                bastions[local_player.name].LoadScene (user_scene, elements_by_name, local_player.rotation, true);
            }

            if (ai_scene != null) {
                bastions[remote_player.name].LoadScene (ai_scene, elements_by_name, remote_player.rotation, false);
            }

            // apply element limits
            if (new_level.limit_element_count) {
                // The limit either mirrors the element counts used by the AI's loaded bastion or
                // takes the level's fixed limit.
                bastions[local_player.name].element_limit = new_level.elemets_limit_same_as_ai_scene ? bastions[remote_player.name].getUsedElements () : new_level.element_limit;
            }

            // apply price
            bastions[local_player.name].element_price = new_level.limit_element_price ? new_level.element_price : null;
            local_player.money = new_level.initial_money;
            
            instant_bastion_loaded = true;

            return true;
        } catch (Exception e) {
            // A failure reports the exception and the AI scene text, then returns false.
            Fail (string.Format ("LoadLevel {0}\n{1}", e, ai_scene));
            return false;
        }
    }

    /// <summary>
    /// Returns the bastion of the first player whose name differs. With two players this is the
    /// other one, and it is null if none differ.
    /// </summary>
    public Bastion getEnemyBastion (Player player) {
        foreach (string key in players.Keys) {
            if (key != player.name)
                return bastions[key];
        }

        return null;
    }

    /// <summary>
    /// True locks the cursor and enables mouse look on the body and the "Camera" child plus FPS
    /// input. False frees the mouse for GUI use.
    /// </summary>
    public void SetCursorLock (bool cursor_enabled) {
        if (character != null) {
            character.GetComponent<MouseLook> ().enabled = cursor_enabled;
            character.GetComponent<FPSInputController> ().enabled = cursor_enabled;
            character.Find ("Camera").GetComponent<MouseLook> ().enabled = cursor_enabled;
        }

        Screen.lockCursor = cursor_enabled;
        cursor_locked = cursor_enabled;
    }

    /// <summary>
    /// Joins a to b's rigidbody. The joint breaks once force exceeds 1000 or torque exceeds 4000.
    /// </summary>
    void CreateJoint(Block a, Block b) {
        FixedJoint joint = a.transform.gameObject.AddComponent ("FixedJoint") as FixedJoint;
        joint.connectedBody = b.transform.rigidbody;
        joint.breakForce = 1000.0F;
        joint.breakTorque = 4000.0F;

    }

	/// <summary>
	/// A missing ElementManager is only logged. Duplicate element names make Dictionary.Add throw.
	/// levels is replaced only when a campaign exists.
	/// </summary>
	void LoadConfig () {
        manager = (ElementManager) FindObjectOfType (typeof (ElementManager));
		if (manager == null) {
			Debug.LogError ("Cannot find ElementManager");
		}

        elements = Config.getElements ();

        elements_by_name = new Dictionary<Element.Name, Element> ();

        foreach (Element element in elements) {
            elements_by_name.Add (element.name, element);
        }

        if (Config.campaign != null) {
            levels = Config.campaign.levels;
        }
	}

    /// <summary>
    /// Linear search by numeric key, returning null when no element matches.
    /// </summary>
    public Element getElement (int key) {
        foreach (Element element in elements) {
            if (element.key == key)
                return element;
        }

        return null;
    }

    /// <summary>
    /// Single-player is always Master, so isMaster is true there while isServer and isClient are
    /// false.
    /// </summary>
    public bool isServer() {
        return logic_type == LogicType.Master && network_game_mode == NetworkGameMode.Network;
    }

    public bool isNetwork() {
        return network_game_mode == NetworkGameMode.Network;
    }

    public bool isSingle() {
        return network_game_mode == NetworkGameMode.Single;
    }

    public bool isMaster() {
        return logic_type == LogicType.Master;
    }

    public bool isClient() {
        return logic_type == LogicType.Slave && network_game_mode == NetworkGameMode.Network;
    }

    /// <summary>
    /// Each peer reports itself here during Loading. Once every player is ready, the master moves
    /// to Editor, and SetGameState forwards that to the client. An unknown name throws
    /// KeyNotFoundException.
    /// </summary>
    [RPC]
    public void SetPlayerReady(string player) {
        players [player].ready = true;
        if (players.Values.Aggregate(true, (bool current, Player p) => current && p.ready)) {
            SetGameState(GameState.Editor);
        }
    }

    [RPC]
    public void SetGameStateRPC(GameState new_state) {
        SetGameState(new_state);
    }

	/// <summary>
	/// Repeating the current state does nothing: no RPC, no timer restart. The server broadcasts
	/// before applying. time_info.Start records when the state began for later checkLimit calls.
	/// </summary>
	public void SetGameState (GameState new_state) {
        if (game_state == new_state) {
            return;
        }

        if (isServer ()) {
            networkView.RPC ("SetGameStateRPC", uLink.RPCMode.Others, new_state);
        }

		game_state = new_state;
        time_info.Start (game_state);

        switch (game_state) {
            case GameState.Loading:
                character.GetComponent<ActionCharacterController>().Disable();
                character.GetComponent<EditorCharacterController>().Disable();
                // Loading and AfterMatch freeze game time, and every other handled state runs it
                // at normal speed.
                Time.timeScale = 0f;
                break;
        	case GameState.Editor:
            		character.GetComponent<ActionCharacterController>().Disable();
            		character.GetComponent<EditorCharacterController>().Enable();
            		character.GetComponent<EditorCharacterController>().SetEnabledAll(true);
                Time.timeScale = 1f;
        		break;
        	case GameState.PreAction:
            		character.GetComponent<EditorCharacterController>().Disable();
            		character.GetComponent<ActionCharacterController>().Enable();
                Time.timeScale = 1f;
        		break;
        	case GameState.Action:
            		character.GetComponent<EditorCharacterController>().Disable();
            		character.GetComponent<ActionCharacterController>().Enable();

            		foreach (Bastion bastion in bastions.Values) {
                		// Action is where bastion physics is switched on for both sides.
                		bastion.SetSimulation (true);
            		}
                Time.timeScale = 1f;
        		break;
        	case GameState.AfterMatch:
            		if (isMaster ()) {
                		// game_state is already AfterMatch here, so the SetGameState call inside
                		// SetWinner returns at its equality check instead of recursing.
                		CheckWinner();
            		}
            		character.GetComponent<ActionCharacterController>().Disable();
            		character.GetComponent<EditorCharacterController>().Disable();
                Time.timeScale = 0f;
        		break;
        }
	}

    /// <summary>
    /// Any open GUI releases the cursor, and CloseGUI locks it again.
    /// </summary>
    public void OpenGUI (GUI_State state) {
        gui_state = state;
        SetCursorLock (false);
    }

    void ShowMainGUI () {
        gui_state = GUI_State.None;
    }

    public void CloseGUI() {
        ShowMainGUI ();
        SetCursorLock (true);
    }

    void ProcessInput() {
        // Only the master may cut the editing phase short.
        if (isMaster () && Input.GetButtonDown("ToggleEditorMode") && game_state == GameState.Editor) {
            SetGameState (GameState.PreAction);
        }

        // Escape toggles the menu only in these states. During PreAction and Action it is ignored.
        // OnGUI draws DefaultMenu only for Loading, AfterMatch and Failed.
        if (Input.GetKeyDown ("escape")) {
            switch (game_state)
            {
                case GameState.Loading:
                case GameState.Editor:
                case GameState.AfterMatch:
                case GameState.Failed:
                    if (gui_state == GUI_State.None) {
                        OpenGUI (GUI_State.Menu);
                    } else {
                        CloseGUI ();
                    }
                    break;
            }
        }
    }

    [RPC]
    void SetWinner(string winner_player, string winner_comment) {
        this.winner = winner_player != null ? players[winner_player] : null;
        this.winner_comment = winner_comment;
        SetGameState (GameState.AfterMatch);

        if (isServer ()) {
            networkView.RPC ("SetWinner", uLink.RPCMode.Others, winner_player, winner_comment);
        }

        audio.PlayOneShot (winner == local_player ? winSound : loseSound);
    }

    /// <summary>
    /// The message is kept for the Failed screen in DrawGUI. Controllers are disabled here because
    /// SetGameState has no case for Failed.
    /// </summary>
    public void Fail (string msg) {
        Debug.LogError (msg);
        fail_msg = msg;
        SetGameState (GameState.Failed);

        if (character != null) {
        character.GetComponent<ActionCharacterController>().Disable();
        character.GetComponent<EditorCharacterController>().Disable();
    }
    }

    /// <summary>
    /// Does nothing once a winner exists. If the rules reach no decision, the match continues. If
    /// they decide, the first player in dictionary order marked Win wins, and otherwise the result
    /// is a draw.
    /// </summary>
    void CheckWinner () {
        if (this.winner == null) {
            Dictionary<string, Rules.WinState> states;
            Dictionary<string, string> comments;
            bool state_found;
            Rules.CheckWin (current_level, this, out states, out comments, out state_found);

            if (state_found) {
                foreach (string player in players.Keys)
                {
                    if (states [player] == Rules.WinState.Win)
                    {
                        SetWinner (player, comments [player]);
                        return;
                    }
                }

                SetWinner (null, null);
            }
        }
    }

    /// <summary>
    /// Per-frame state driver. Editor, PreAction and Action advance on the master when the level's
    /// time limit for that state is reached, and the AfterMatch delay runs on every peer.
    /// </summary>
    void ProcessGameRules () {
        switch (game_state) {
            case GameState.Loading:
                if (LoadInstantBastion (current_level)) {
                    // Waits until the description box is closed, so the player has read it before
                    // play begins, and reports ready only once.
                    if (!local_player.ready && gui_state == GUI_State.None) {
                        SetCursorLock (true);
                        local_player.ready = true;

                        if (network_game_mode == NetworkGameMode.Single) {
                            SetGameState (GameState.Editor);
                        } else {
                            networkView.RPC ("SetPlayerReady", uLink.RPCMode.Server, local_player.name);
                        }
                    }
                }
                break;
            case GameState.Editor:
                if (isMaster () && current_level != null && time_info.checkLimit(game_state, current_level.editor_time_limit)) {
                    SetGameState (GameState.PreAction);
                }
                break;
            case GameState.PreAction:
                if (isMaster () && current_level != null && time_info.checkLimit(game_state, current_level.preaction_time_limit)) {
                    SetGameState (GameState.Action);
                }
                break;
            case GameState.Action:
                if (isMaster ()) {
                    if (current_level != null && time_info.checkLimit(game_state, current_level.action_time_limit)) {
                        SetGameState (GameState.AfterMatch);
                    } else {
                        // While time remains, the rules are checked every frame so a win can end
                        // the match early.
                        CheckWinner ();
                    }
                }
                break;
            case GameState.AfterMatch:
                if (current_level != null && time_info.checkLimit (game_state, aftermatch_delay)) {
                    LoadNextLevel ();
                }
                break;
        }
    }

    /// <summary>
    /// Centers a 500×400 box. On a 1280×720 screen it starts at (390, 160). The content area is
    /// inset by the border, with a double top margin below the box title. Ok closes the GUI, which
    /// lets Loading proceed.
    /// </summary>
    void DescriptionBox () {

        const int width = 500;
        const int height = 400;
        const int border = 20;

        Rect rect = new Rect(Screen.width/2 - width/2, Screen.height/2 - height/2, width, height);
         
        GUI.Box(rect, current_level.name);

        GUILayout.BeginArea(new Rect(rect.xMin+border, rect.yMin+2*border, width-border*2, height-border*3));
        GUILayout.BeginVertical ();

        GUILayout.Label (current_level.description);
        GUILayout.FlexibleSpace ();

        if(GUILayout.Button("Ok")) {
            CloseGUI ();
        }

        GUILayout.EndVertical();
        GUILayout.EndArea ();
    }

    /// <summary>
    /// Re-evaluates the rules each time it is called and queues one line per player. It expects
    /// states and comments to hold an entry for every player name.
    /// </summary>
    public void DrawPlayersStat () {
        if (current_level == null)
            return;

        Dictionary<string, Rules.WinState> states;
        Dictionary<string, string> comments;
        bool state_found;
        Rules.CheckWin (current_level, this, out states, out comments, out state_found);

        foreach (Player player in players.Values) {
            string msg = string.Format("{0}: {1} {2}", player.description, Rules.GetWinState(states[player.name]), comments[player.name]);
            messages.Add(msg, MessageKind.PlayerInfo);
        }
    }

    /// <summary>
    /// Messages are rebuilt each frame because Update clears them first. OnGUI then draws whatever
    /// was queued.
    /// </summary>
    void DrawGUI () {
        switch (game_state) {
            case GameState.Loading:
                messages.Add ("Loading", MessageKind.Tool);
                if (!instant_bastion_loaded)
                    messages.Add("Loading", MessageKind.Centred);
                break;
            case GameState.AfterMatch:
                messages.Add ("AfterMatch", MessageKind.Tool);
                messages.Add("The Game is over", MessageKind.SubCentred);

                DrawPlayersStat();

                if (winner == null) {
                    messages.Add("Level Draw", MessageKind.Centred);
                } else {
                    messages.Add(winner.name + " wins", MessageKind.Centred);
                    messages.Add(winner_comment, MessageKind.SubCentred);
                }

                switch (network_game_mode) {
                    case NetworkGameMode.Single:
                        if (local_player == winner) {
                            messages.Add("Loading next level", MessageKind.SubCentred);
                        } else {
                            messages.Add("Try one more time", MessageKind.SubCentred);
                        }
                        break;
                }

                if (aftermatch_delay >= 0) {
                    // For example, with a delay of 3 and 1.4 seconds elapsed, 1.6 rounds to 2, so
                    // "Wait 2 seconds" is shown.
                    float time_left = aftermatch_delay - time_info.getTime (GameState.AfterMatch);
                    messages.Add(String.Format("Wait {0} seconds", System.Math.Round (time_left)), MessageKind.SubCentred);
                }
                break;
            case GameState.Failed:
                messages.Add ("Fatal Error", MessageKind.Tool);

                messages.Add ("Fatal Error", MessageKind.Centred);
                messages.Add (fail_msg, MessageKind.SubCentred);
                break;
        }
    }
    /// <summary>
    /// Messages are queued in Update, so repeated OnGUI calls within one frame redraw the same set
    /// without adding to it.
    /// </summary>
    void OnGUI () {
        messages.Draw ();

        // Draw menu
        switch (gui_state) {
        case GUI_State.Description:
            {
                DescriptionBox();
                break;
            }
        case GUI_State.Menu:
            switch (game_state) {
                case GameState.Loading:
                case GameState.AfterMatch:
                case GameState.Failed:
                    DefaultMenu ();
                    break;
            }
            break;
        }
    }



    /// <summary>
    /// Main Menu and Quit appear only when Config allows them. Cancel just closes the menu.
    /// </summary>
    void DefaultMenu() {
        Menu.Begin ("AfterMatch Menu", 3, 150, 0);

        if (GUILayout.Button ("Cancel")) {
            CloseGUI ();
        }
        if (Config.MainMenu() && GUILayout.Button("Main Menu")) {
            MainMenu ();
        }
        if (Config.Quit() && GUILayout.Button ("Quit")) {
            Quit ();
        }
        
        Menu.End ();
    }

    /// <summary>
    /// In network mode the object is created through uLink so it also appears on the other peer.
    /// Returns null for a mode outside the two handled ones.
    /// </summary>
    public UnityEngine.Object InstantiateNetwork (UnityEngine.Object original, Vector3 position, Quaternion rotation) {
        switch (network_game_mode) {
            case NetworkGameMode.Single:
                return Instantiate (original, position, rotation);
            case NetworkGameMode.Network:
                return uLink.Network.Instantiate (original, position, rotation);
        }

        return null;
    }

    public void DestroyNetwork (GameObject game_object) {
        switch (network_game_mode) {
            case NetworkGameMode.Single:
                GameObject.Destroy (game_object);
                break;
            case NetworkGameMode.Network:
                uLink.Network.Destroy (game_object);
                break;
        }
    }

    /// <summary>
    /// Server-side: removes the departed client's objects and buffered RPCs, then ends the match
    /// with a Failed screen.
    /// </summary>
    void uLink_OnPlayerDisconnected (uLink.NetworkPlayer player) {
        uLink.Network.DestroyPlayerObjects (player);
        uLink.Network.RemoveRPCs(player);

        Fail ("Client disconnected");
    }

    void uLink_OnDisconnectedFromServer(NetworkDisconnection mode) {
        Fail("Server disconnected");
    }

    /// <summary>
    /// Disconnects before loading the menu scene so the peer is not left connected.
    /// </summary>
    internal void MainMenu() {
        if (isNetwork()) {
            uLink.Network.Disconnect();
        }
        LoadLevel(Config.GetMainMenuLevel());
    }

    internal void Quit() {
        if (isNetwork()) {
            uLink.Network.Disconnect();
        }
        Application.Quit();
    }
    
    /// <summary>
    /// The slider ranges from 0 to 50, and every MouseLook under the character picks up the value
    /// each time the menu is drawn.
    /// </summary>
    internal void SettingsMenu () {
        Menu.Begin ("Settings", 3, 300, 0);

        GUILayout.Label (string.Format ("Mouse sensetivity: {0:0.0}", Config.MouseSensetivity));
        Config.MouseSensetivity = GUILayout.HorizontalSlider (Config.MouseSensetivity, 0, 50);

        foreach (MouseLook mouse_look in character.GetComponentsInChildren<MouseLook> ()) {
            mouse_look.sensitivityX = Config.MouseSensetivity;
            mouse_look.sensitivityY = Config.MouseSensetivity;
        }

        if (GUILayout.Button ("Close")) {
            CloseGUI();
        }

        Menu.End ();
    }

    void UpdateHUD () {
        messages.Add("Press Escape to open menu", MessageKind.Tool);
    }

    /// <summary>
    /// The order is fixed: clear the messages, add the HUD hint, handle input, advance the rules,
    /// then queue the state's messages for OnGUI.
    /// </summary>
    void Update() {
        messages.Clear();
        UpdateHUD ();

        ProcessInput ();
        ProcessGameRules();
        DrawGUI ();
    }
}
