using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using System.IO;

public class EditorCharacterController : MonoBehaviour {
    public Transform center_hilight, crosshair;
    public AudioClip placeErrorSound, eraseSound;

    private enum PlaceSelectMode { Radius3D, Radius2D, Stick, Raw };
    private static string[] PlaceSelectModeArray = Enumerable.Cast<object>(Enum.GetValues(typeof(PlaceSelectMode)))
        .Select(type => type.ToString()).ToArray();

    GameLogic game_logic;
    internal Bastion bastion;
    internal Dictionary<Element.Name, Element> elements_by_name;

    Transform Camera;
    /// <summary>
    /// Hilight in 3d space
    /// </summary>
    Transform _3d_space_marker, screen_crosshair;
    Vector3 marking_grid;
    GameObject highlighted_block;
    public float place_distance;
    PlaceSelectMode place_select_mode;
    Tool current_tool, last_tool, backup_tool;
    bool quick_erase;
    bool simulation;
    UndoManager undo;
    Bastion.PlaceErorCode error;
    CharacterMotor motor;

    void Awake() {
        _3d_space_marker = Instantiate(center_hilight, Vector3.zero, Quaternion.identity) as Transform;
        screen_crosshair = Instantiate(crosshair, new Vector3(0.5f,0.5f), Quaternion.identity) as Transform;
        motor = GetComponent<CharacterMotor>();
        motor.movement.fly_mode = true;
    }

    void Start() {
        game_logic = FindObjectOfType(typeof(GameLogic)) as GameLogic;
        if (game_logic == null) {
            throw new Exception("Cannot find GameLogic");
        }

        Camera = transform.Find("Camera");
        if (Camera == null) {
            throw new Exception("Cannot find Camera component");
        }

        SelectDefaultTool();
        marking_grid = Vector3.one;
        SetSelectMode(PlaceSelectMode.Stick);
        place_distance = Config.DEFAULT_HILIGHT_DISTANCE;
        undo = new UndoManager(bastion);
    }

    void SelectDefaultTool() {
        foreach (Element element in game_logic.elements) {
            var tool = new Tool(ToolKind.Block, element, Quaternion.identity);
            if (checkBlockLimit(tool.getTotalElements()) && checkMoneyLimit(tool.GetElements())) {
                SelectTool(tool);
                break;
            }
        }
    }

    bool checkBlockLimit(Dictionary<Element.Name, int> needed_elements) {
        if (bastion.element_limit == null) {
            return true;
        }

        foreach (var ne in needed_elements) {
            int element_limit = bastion.element_limit.elements.ContainsKey(ne.Key) ? bastion.element_limit.elements[ne.Key] : 0;
            int new_quantity = needed_elements[ne.Key] + bastion.used_elements.Get(ne.Key);
            if (new_quantity > element_limit) {
                return false;
            }
        }
        return true;
    }

    public int getTotalPrice(List<Element> elements, ElementDict element_price) {
        int result = 0;
        foreach (Element e in elements) {
            if (!element_price.elements.ContainsKey(e.name)) {
                return -1;
            }
            result += element_price.elements[e.name];
        }
        return result;
    }

    bool checkMoneyLimit(List<Element> elemetns) {
        if (bastion.element_price == null) {
            return true;
        }
        int total_price = getTotalPrice(elemetns, bastion.element_price);
        // -1: an element with no price cannot be bought
        return total_price >= 0 && total_price <= bastion.player.money;
    }

    static void MakeVisible(Transform obj, bool visible) {
        foreach (var renderer in obj.GetComponentsInChildren<Renderer>()) {
            renderer.enabled = visible;
        }
    }

    void SetCrosshair(bool visible) {
        screen_crosshair.guiTexture.enabled = visible;
    }

    void SetSelectMode(PlaceSelectMode mode) {
        place_select_mode = mode;
        if (place_select_mode == PlaceSelectMode.Stick) {
            MakeVisible(_3d_space_marker, false);
            SetCrosshair(true);
        } else {
            MakeVisible(_3d_space_marker, true);
            SetCrosshair(false);
        }
    }

    void SelectTool(Tool tool) {
        if (current_tool != null) {
            switch (current_tool.kind) {
                case ToolKind.Erase:
                    SetCrosshair(false);
                    ClearBlockHighlight();
                    break;
                case ToolKind.Bullet:
                    SetCrosshair(false);
                    break;
                case ToolKind.Block:
                    current_tool.RemoveHilight();
                    MakeVisible(_3d_space_marker, false);
                    break;
            }
        }

        current_tool = tool;

        switch (current_tool.kind) {
            case ToolKind.Block:
                game_logic.current_tool = "block " + current_tool.element_name;
                bastion.Restart();
                current_tool.SetHilight();

                simulation = false;
                bastion.SetSimulation(simulation);
                SetSelectMode(place_select_mode);

                break;
            case ToolKind.Bullet:
                game_logic.current_tool = "bullet";
                SetCrosshair(true);

                simulation = true;
                bastion.SetSimulation(simulation);
                break;
            case ToolKind.Erase:
                game_logic.current_tool = "erase";
                SetCrosshair(true);
                break;
        }
    }

    Vector3 getRawPlaceRadius2D() {
        Vector3 r = Camera.transform.TransformDirection(Vector3.forward);
        r *= place_distance / Mathf.Sqrt(r.x*r.x + r.z*r.z);
        return Camera.transform.position + r;
    }

    Vector3 getRawPlaceRadius3D() {
        Vector3 r = Camera.transform.TransformDirection(Vector3.forward * place_distance);
        return Camera.transform.position + r;
    }

    Vector3 getRawPlaceRaw(Vector3 grid) {
        Vector3 point = getRawPlaceRadius3D();
        Align(ref point.x, grid.x, grid.x * 0.1f);
        Align(ref point.y, grid.y, grid.y * 0.1f);
        Align(ref point.z, grid.z, grid.z * 0.1f);
        return point;
    }

    void Align(ref float x, float g, float d) {
        float i = Mathf.Floor(x / g) * g;
        float up = x - i;
        float down = i + g - x;
        if (up < d) {
            x = i;
        } else if (down < d) {
            x = i + g;
        }
    }

    Vector3 getRawPlaceStick(IEnumerable<ElementTool> elements, Quaternion rotation) {
        Vector3 forward = Camera.transform.TransformDirection(Vector3.forward);
        Vector3 camera_center = Camera.transform.position;
        Vector3 path_sample = camera_center + forward * 2f;
        Vector3 result = MathDi.NormVector(getRawPlaceRadius2D(), marking_grid);
        float place_grid = marking_grid.x;
        place_grid = Mathf.Min(place_grid, marking_grid.y);
        place_grid = Mathf.Min(place_grid, marking_grid.z);
        place_grid /= 4f;
        const int MAX_ITER = 100;
        float best_score = float.NegativeInfinity;
        for (int i = 0; i < MAX_ITER; i++) {
            Vector3 sample_point = MathDi.NormVector(path_sample, marking_grid);
            float score = 0;
            foreach (var e in elements) {
                OrientedElement c = e.oelement.getWithParentOrientation(sample_point, rotation);
                if (bastion.canPlaceCube(c)) {
                    score += bastion.getCommonSideCount(c);
                    score += (MathDi.hasCommonSide(
                        c.position, c.element.size, c.rotation,
                        new Vector3(0, -0.5f, 0), new Vector3(1000f, 1f, 1000f), Quaternion.identity
                        ) ? 0.5f : 0);
                }
            }
            float distance_error = -Math.Abs(place_distance - (camera_center - path_sample).magnitude) * 0.25f;
            score += distance_error;
            if (score > best_score) {
                best_score = score;
                result = sample_point;
            }
            path_sample += forward * place_grid;
        }
        return result;
    }

    Vector3 getPlaceCenter(PlaceSelectMode mode, out Vector3 center) {
        Vector3 ret;
        switch (mode) {
            case PlaceSelectMode.Radius2D:
                center = getRawPlaceRadius2D();
                ret = MathDi.NormVector(center, marking_grid);
                break;
            case PlaceSelectMode.Radius3D:
                center = getRawPlaceRadius3D();
                ret = MathDi.NormVector(center, marking_grid);
                break;
            case PlaceSelectMode.Stick:
                center = ret = getRawPlaceStick(current_tool.elements, current_tool.rotation);
                break;
            case PlaceSelectMode.Raw:
                center = ret = getRawPlaceRaw(marking_grid);
                break;
            default:
                center = ret = Vector3.zero;
                Debug.LogError("Unknown SelectMode " + mode);
                break;
        }
        return ret;
    }

    Vector3 getPlace(PlaceSelectMode mode) {
        Vector3 center;
        return getPlaceCenter(mode, out center);
    }


    void SelectBlock(int index) {
        Element element = game_logic.getElement(index);
        if (element != null) {
            SelectTool(new Tool(ToolKind.Block, element, current_tool.rotation));
        }
    }

    void ToggleFlyMode() {
        motor.movement.fly_mode = !motor.movement.fly_mode;
    }

    void LoadScene (string text, bool clear, bool add_manually, Vector3 offset, Dictionary<Element.Name, Element> elements_by_name) {
        if (clear) {
            Clear();
        }
        Scene scene = Scene.ReadXML(text);
        List<Block> cubes = scene.getCubes(elements_by_name);
        if (add_manually) {
            SetTool(cubes);
        } else {
            foreach (Block cube in cubes) {
                OrientedElement oe = cube.original_element.addOffset(offset);
                if (bastion.CreateElement(oe) != null) {
                    undo.AddElement(oe);
                }
            }
        }
    }

    void EraseLogic() {
        ClearBlockHighlight();
        RaycastHit hit;
        if (Physics.Raycast (Camera.transform.position,
                Camera.transform.TransformDirection (Vector3.forward), out hit) &&
            hit.rigidbody != null && hit.rigidbody.gameObject.tag == "cube") {
                GameObject target = hit.rigidbody.gameObject;
                BlockScript target_cube = target.GetComponent<BlockScript> ();
                if (target_cube.bastion == bastion && !target_cube.block.instant) {
                    highlighted_block = target;
                    SetBlockHighlight(target, Style.COLOR_HIGHLIGHT);
                    if (Input.GetButtonDown("Fire1")) {
                        undo.NewCommand();
                        bastion.DeleteBlock(target_cube.block, undo);
                        audio.PlayOneShot(eraseSound);
                    }
                }
        }
    }

    private bool canPlaceElements(Vector3 position) {
        Bastion.PlaceErorCode error;
        return canPlaceElements(position, out error);
    }

    private bool canPlaceElements(Vector3 position, out Bastion.PlaceErorCode error) {
        if (!checkBlockLimit(current_tool.getTotalElements())) {
            error = Bastion.PlaceErorCode.OutOfResource;
            return false;
        }
        if (!checkMoneyLimit(current_tool.GetElements())) {
            error = Bastion.PlaceErorCode.OutOfMoney;
            return false;
        }
        return current_tool.canPlaceElements(bastion, position, out error);
    }

    void PlaceElements() {
        Vector3 position = getPlace(place_select_mode);
        if (canPlaceElements(position)) {
            undo.NewCommand();
            foreach (ElementTool e in current_tool.elements) {
                OrientedElement oe = e.oelement.getWithParentOrientation(position, current_tool.rotation);
                Block block = bastion.CreateElement(oe);
                undo.AddElement(oe);
                block.transform.gameObject.audio.PlayOneShot(oe.element.config.createSound);
            }
        } else {
            audio.PlayOneShot(placeErrorSound);
        }
    }

    internal void SetTool(List<Block> cubes) {
        var tool = new Tool(ToolKind.Block);
        tool.elements = new List<ElementTool>();
        foreach (Block block in cubes) {
            tool.elements.Add(new ElementTool(block.original_element));
        }
        SelectTool(tool);
    }

    public void Disable() {
        // the game disables the editor more than once; the tool is kept only while it is enabled
        if (enabled) {
            backup_tool = current_tool;
        }
        SelectTool(new Tool(ToolKind.None));
        enabled = false;
    }

    public void SetEnabledAll(bool enabled) {
        GetComponent<MouseLook>().enabled = enabled;
        GetComponent<CharacterMotor>().enabled = enabled;
        GameObject.Find("Camera").GetComponent<MouseLook>().enabled = enabled;
    }

    public void Enable() {
        enabled = true;
        if (backup_tool != null) {
            SelectTool(backup_tool);
        }
    }

    public void Fire (Transform prefab, Transform camera) {
        Vector3 point = camera.transform.position +
            camera.transform.TransformDirection (Vector3.forward);
        Transform ball = game_logic.InstantiateNetwork (
            prefab, point, Quaternion.identity) as Transform;
        ball.rigidbody.velocity = camera.transform.TransformDirection (Vector3.forward * 20);
        ball.GetComponent<BallScript>().game_logic = game_logic;
    }

    static void SetBlockColor(Transform block, Color color) {
        block.GetComponent<ColorScript> ().SetColor(color);
    }

    static void RestoreBlockColor(Transform block) {
        block.GetComponent<ColorScript>().RestoreColor();
    }

    void SetBlockHighlight (GameObject block, Color color) {
        ClearBlockHighlight();
        SetBlockColor (block.transform, color);
        highlighted_block = block;
    }

    void ClearBlockHighlight() {
        if (highlighted_block != null) {
            RestoreBlockColor(highlighted_block.transform);
            highlighted_block = null;
        }
    }

    void LateUpdate() {
        if (current_tool.elements != null) {
            Vector3 c;
            Vector3 position = getPlaceCenter (place_select_mode, out c);
            bool valid = canPlaceElements (position, out error);
            foreach (ElementTool e in current_tool.elements) {
                OrientedElement oe = e.oelement.getWithParentOrientation(position, current_tool.rotation);
                e.highlight.position = oe.getBlockPlacePhysic();
                e.highlight.rotation = oe.GetRealRotation();
                if (valid) {
                    SetBlockColor(e.highlight, Style.COLOR_TRANSPARENT);
                } else {
                    SetBlockColor(e.highlight, Style.COLOR_ILLEGAL);
                }
            }

            if (_3d_space_marker != null) {
                _3d_space_marker.position = c;
            }
        }
    }

    void Clear() {
        foreach (GameObject bullet in GameObject.FindGameObjectsWithTag("bullet")) {
            game_logic.DestroyNetwork(bullet);
        }
        bastion.Clear(undo, false);
    }

    public void ToggleSimulation() {
        simulation = !simulation;
        bastion.SetSimulation(simulation);
    }

    public void Restart() {
        foreach (GameObject bullet in GameObject.FindGameObjectsWithTag("bullet")) {
            game_logic.DestroyNetwork(bullet);
        }
        bastion.Restart();
    }

    void SaveScene(string filename, bool normalize_coordinates) {
        Scene scene = new Scene();
        scene.SetCubes(bastion.blocks, normalize_coordinates);
        scene.CreateXML(Path.Combine(Config.LEVLES_DIRECTORY, filename));
        #if !UNITY_WEBPLAYER
            DownloadManager.Clear();
        #endif
    }

    string save_file_name = "scene";
    bool save_file_normalize = true;
    void SaveSceneMenu () {
        #if !UNITY_WEBPLAYER
            GUI.Box (new Rect(
                Screen.width / 2 - 60 - 20,
                Screen.height / 2 - 80,
                160, 160), "Save Menu");

            save_file_name = GUI.TextField (new Rect(
                Screen.width/2 - 50,
                Screen.height/2 - 50,
                100, 40), save_file_name);

            save_file_normalize = GUI.Toggle(new Rect(
                Screen.width/2 - 75,
                Screen.height/2 + 80 - 90,
                150, 20), save_file_normalize, "Normalize coordinates");

            if (GUI.Button (new Rect(
                Screen.width/2 - 10 - 50,
                Screen.height/2 + 10, 50, 40), "Save") ||
                Input.GetButtonDown ("MenuSelect")) {
                SaveScene (save_file_name + ".bst", save_file_normalize);
                game_logic.CloseGUI();
            }

            if (GUI.Button (new Rect(
                Screen.width/2 + 10,
                Screen.height/2 + 10, 50, 40), "Cancel")) {
                game_logic.CloseGUI();
            }
        #endif
    }

    int load_file_selected;
    string[] load_file_string;

    /// <summary>Try to receive and load scene via DownloadManager</summary>
    /// <returns>true if scene was loaded</returns>
    bool LoadSceneGUI() {
        try {
            string text = DownloadManager.getScene(load_file_string[load_file_selected]);
            if (text == null) {
                load_retry = true;
                return false;
            }
            LoadScene(text, load_file_add_to_scene == 0, load_file_add_to_scene == 2, new Vector3(
                    float.Parse(load_file_offset_x), float.Parse(load_file_offset_y), float.Parse(load_file_offset_z)
                ), elements_by_name);
            return true;
        } catch (Exception e) {
            game_logic.Fail (e.ToString());
            return false;
        }
    }

    int load_file_add_to_scene = 2;
    string load_file_offset_x = "0", load_file_offset_y = "0", load_file_offset_z = "0";
    bool load_retry;
    void LoadSceneMenu () {
        int menu_width = Screen.width - 100;
        int menu_height = Screen.height - 40;
        GUI.Box (new Rect(
            Screen.width / 2 - menu_width / 2,
            Screen.height / 2 - menu_height / 2,
            menu_width, menu_height), "Load Menu");

        load_file_selected = GUI.SelectionGrid(new Rect(
            Screen.width / 2 - menu_width / 2 + 50,
            Screen.height / 2 - menu_height / 2 + 50,
            menu_width - 100, menu_height - 40 - 40 - 100),
            load_file_selected, load_file_string,
            (int)Mathf.Ceil(Mathf.Sqrt(load_file_string.Length)));

        load_file_add_to_scene = GUI.Toolbar(new Rect(
            Screen.width / 2 - 350,
            Screen.height / 2 + menu_height / 2 - 90 - 5,
            330, 30), load_file_add_to_scene, new string[] { "Overwrite", "Add with offset", "Add manually" });
        GUI.Label(new Rect(
            Screen.width / 2,
            Screen.height / 2 + menu_height / 2 - 90,
            50, 25), "Offset X");
        load_file_offset_x = GUI.TextField(new Rect(
            Screen.width / 2 + 50,
            Screen.height / 2 + menu_height / 2 - 90,
            40, 25), load_file_offset_x);
        GUI.Label(new Rect(
            Screen.width / 2 + 100,
            Screen.height / 2 + menu_height / 2 - 90,
            20, 25), "Y");
        load_file_offset_y = GUI.TextField(new Rect(
            Screen.width / 2 + 120,
            Screen.height / 2 + menu_height / 2 - 90,
            40, 25), load_file_offset_y);
        GUI.Label(new Rect(
            Screen.width / 2 + 180,
            Screen.height / 2 + menu_height / 2 - 90,
            20, 25), "Z");
        load_file_offset_z = GUI.TextField(new Rect(
            Screen.width / 2 + 200,
            Screen.height / 2 + menu_height / 2 - 90,
            40, 25), load_file_offset_z);

        if (load_retry || GUI.Button (new Rect(
                Screen.width/2 - 60 - 10,
                Screen.height/2 + menu_height/2 - 50, 60, 40), "Load") ||
                Input.GetButtonDown ("MenuSelect")) {
            if (load_file_add_to_scene != 2) {
                undo.NewCommand ();
            }
            if (LoadSceneGUI ()) {
                game_logic.CloseGUI();
            }
        }

        if (GUI.Button (new Rect(
            Screen.width/2 + 10,
            Screen.height/2 + menu_height/2 - 50, 60, 40), "Cancel")) {
            game_logic.CloseGUI();
        }
    }

    static string RelativePath(string path, string directory) {
        if (path == directory) {
            return string.Empty;
        } else if (path.StartsWith(directory)) {
            return path.Substring(directory.Length + 1);
        } else {
            return path;
        }
    }

    void OpenLoadScene() {
        load_retry = false;
        DirectoryInfo di = new DirectoryInfo(Config.LEVLES_DIRECTORY);
        FileInfo[] files = di.GetFiles("*.bst", SearchOption.AllDirectories);
        load_file_string = files.Select(fi => Path.Combine(RelativePath(fi.DirectoryName, di.FullName), fi.Name)).ToArray();
        game_logic.OpenGUI(GUI_State.EditorLoadScene);
    }

    void EditorMenu () {
        int buttons = 5 + (game_logic.isMaster() ? 1 : 0) + (game_logic.isSingle() ? 1 : 0)
            + (Config.Quit() ? 1 : 0) + (Config.MainMenu() ? 1 : 0);
        Menu.Begin("Editor Menu", buttons, 150, -170);

        if (GUILayout.Button("Cancel")) {
            game_logic.CloseGUI();
        }
        if (GUILayout.Button("About Level")) {
            game_logic.CloseGUI();
            game_logic.OpenGUI(GUI_State.Description);
        }
        if (GUILayout.Button("Settings")) {
            game_logic.CloseGUI();
            game_logic.OpenGUI(GUI_State.Settings);
        }
        if (GUILayout.Button("Save (F2)")) {
            game_logic.CloseGUI();
            game_logic.OpenGUI(GUI_State.EditorSaveScene);
        }
        if (GUILayout.Button("Load (F3)")) {
            game_logic.CloseGUI();
            OpenLoadScene();
        }
        if (game_logic.isMaster() && GUILayout.Button("Play Action (F1)")) {
            game_logic.SetGameState(GameState.PreAction);
            game_logic.CloseGUI();
        }
        if (game_logic.isSingle() && GUILayout.Button("Restart")) {
            game_logic.Restart();
            game_logic.CloseGUI();
        }
        if (Config.MainMenu() && GUILayout.Button("Main Menu")) {
            game_logic.MainMenu();
        }
        if (Config.Quit() && GUILayout.Button("Quit")) {
            game_logic.Quit();
        }

        Menu.End();

        Menu.Begin("Buttons", 8, 440, 170);

        GUILayout.BeginHorizontal();
        GUILayout.Label("Select Mode (F4)");
        SetSelectMode((PlaceSelectMode)GUILayout.Toolbar((int)place_select_mode, PlaceSelectModeArray));
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label(string.Format("Grid {0}", marking_grid.x));
        if (GUILayout.Button("-")) {
            marking_grid /= 2;
        }
        if (GUILayout.Button("+")) {
            marking_grid *= 2;
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Restart (F5)")) {
            Restart();
            game_logic.CloseGUI();
        }
        bool new_simulation = GUILayout.Toggle(simulation, "Physics (F6)");
        if (simulation != new_simulation) {
            simulation = new_simulation;
            bastion.SetSimulation(new_simulation);
        }

        CharacterMotor motor = this.GetComponent<CharacterMotor>();
        motor.movement.fly_mode = GUILayout.Toggle(motor.movement.fly_mode, "Fly (F7)");

        GUILayout.EndHorizontal();


        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Undo (backspace)")) {
            undo.Undo();
            game_logic.CloseGUI();
        }
        if (GUILayout.Button("Redo (insert)")) {
            undo.Redo();
            game_logic.CloseGUI();
        }
        if (GUILayout.Button("Clear (del)")) {
            undo.NewCommand();
            Clear();
            game_logic.CloseGUI();
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Rotate");
        if (GUILayout.Button("<-")) {
            Rotate(Vector3.up);
        }
        if (GUILayout.Button("^")) {
            Rotate(Vector3.forward);
        }

        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Blocks");
        foreach (Element element in Config.getElements()) {
            if (bastion.element_limit != null && !bastion.element_limit.elements.ContainsKey(element.name)) {
                continue;
            }
            if (bastion.element_price != null && !bastion.element_price.elements.ContainsKey(element.name)) {
                continue;
            }
            GUILayout.BeginHorizontal(Style.WINDOW_BACKGROUND);
            bool same = current_tool.IsSameAs(element);
            bool legal = checkBlockLimit(new Dictionary<Element.Name, int> { { element.name, 1 } }) &&
                checkMoneyLimit(new List<Element> { element });
            var co_style = Style.DEFAULT_ELEMENT;
            if (!legal) {
                co_style = Style.ILLEGAL_ELEMENT;
            } else if (same) {
                co_style = Style.CURRENT_ELEMENT;
            }
            if (GUILayout.Button(element.texture, co_style)) {
                SelectBlock(element.key);
                game_logic.CloseGUI();
            }
            GUILayout.EndHorizontal();
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Tools");

        if (GUILayout.Button("Bullet (9)")) {
            SelectTool(new Tool(ToolKind.Bullet));
            game_logic.CloseGUI();
        }
        if (GUILayout.Button("Erase (0)")) {
            SelectTool(new Tool(ToolKind.Erase));
            game_logic.CloseGUI();
        }

        GUILayout.EndHorizontal();

        Menu.End();
    }

    void DrawHUD() {
        GUILayout.BeginVertical();
        foreach (Element element in Config.getElements()) {
            if (bastion.element_limit != null && !bastion.element_limit.elements.ContainsKey(element.name)) {
                continue;
            }
            if (bastion.element_price != null && !bastion.element_price.elements.ContainsKey(element.name)) {
                continue;
            }
            GUILayout.BeginHorizontal(Style.WINDOW_BACKGROUND);
            GUILayout.Label(string.Format("{0}", element.key));
            bool same = current_tool.IsSameAs(element);
            bool legal = checkBlockLimit(new Dictionary<Element.Name, int> { { element.name, 1 } }) &&
                checkMoneyLimit(new List<Element> { element });
            var co_style = Style.DEFAULT_ELEMENT;
            if (!legal) {
                co_style = Style.ILLEGAL_ELEMENT;
            } else if (same) {
                co_style = Style.CURRENT_ELEMENT;
            }
            GUILayout.Label(element.texture, co_style);
            if (bastion.element_limit != null && bastion.element_limit.elements.ContainsKey(element.name)) {
                GUILayout.Label(string.Format("{1}/{0}", bastion.element_limit.elements[element.name],
                    bastion.used_elements.Get(element.name)));
            }
            if (bastion.element_price != null && bastion.element_price.elements.ContainsKey(element.name)) {
                GUILayout.Label(string.Format("${0}", bastion.element_price.elements[element.name]));
            }
            GUILayout.EndHorizontal();
        }
        GUILayout.EndVertical();
    }

    void UpdateHUD() {
        game_logic.messages.Add("Press F1 to start action");
        game_logic.messages.Add("Editor Mode");
        int block_count, joint_count, treasure_count, cannon_count;
        bastion.getStatistics(out block_count, out joint_count, out treasure_count, out cannon_count);
        if (error != Bastion.PlaceErorCode.Ok && current_tool.kind == ToolKind.Block) {
            game_logic.messages.Add(error.ToString(), MessageKind.Centred, MessageChannel.BlockPlaceError, 0f, null);
        }
        game_logic.messages.Add("Block count = " + block_count);
        game_logic.messages.Add("Physic: " + (simulation ? "enabled" : "disabled"));
        game_logic.messages.Add("Mouse: " + ((game_logic.cursor_locked) ? ("locked") : ("unlocked")));
        game_logic.messages.Add("Tool: " + current_tool.kind.ToString());
        game_logic.messages.Add("SelectMode: " + place_select_mode.ToString());
        if (bastion.element_price != null) {
            game_logic.messages.Add(string.Format("Total money ${0}", bastion.player.money));
            if (current_tool != null) {
                game_logic.messages.Add(string.Format("Current price ${0}",
                    getTotalPrice(current_tool.GetElements(), bastion.element_price)));
            }
        }
        if (game_logic.current_level != null) {
            game_logic.DrawPlayersStat();
            if (game_logic.current_level.editor_time_limit > 0) {
                float time_left = game_logic.current_level.editor_time_limit - game_logic.time_info.getTime(GameState.Editor);
                game_logic.messages.Add("Editor Time Left: " + Math.Round(time_left));
            }
        }
    }

    void OnGUI() {
        if (game_logic.game_state != GameState.Editor) {
            return;
        }

        DrawHUD();

        switch (game_logic.gui_state) {
            case GUI_State.None:
                if (Input.GetMouseButton(0)) {
                    game_logic.SetCursorLock(true);
                }
                break;
            case GUI_State.Menu:
                EditorMenu();
                break;
            case GUI_State.EditorSaveScene:
                SaveSceneMenu();
                break;
            case GUI_State.EditorLoadScene:
                LoadSceneMenu();
                break;
            case GUI_State.Settings:
                game_logic.SettingsMenu();
                break;
        }
    }

    void ProcessInput() {
        //Lock/Unlock should be processed outside form here
        switch (current_tool.kind) {
            case ToolKind.Block:
                bool condition = false;
                condition = condition || (place_select_mode == PlaceSelectMode.Stick && Input.GetButtonDown("Fire1"));
                condition = condition || (place_select_mode != PlaceSelectMode.Stick && Input.GetButton("Fire1"));
                if (condition) {
                    PlaceElements();
                }
                break;
            case ToolKind.Bullet:
                if (Input.GetButtonDown("Fire1")) {
                    Fire(game_logic.manager.bullet, Camera);
                }
                break;
            case ToolKind.Erase:
                EraseLogic();
                break;
        }

        if (Input.GetButtonDown("Fire2")) {
            Vector3 ax = Vector3.up;
            if (Input.GetKey("left shift")) {
                ax = Vector3.forward;
            }
            if (Input.GetKey("right shift")) {
                ax = Vector3.right;
            }
            Rotate(ax);
        }

        for (int i = 1; i <= 8; i++) {
            if (Input.GetButtonDown("Tool" + i)) {
                SelectBlock(i);
            }
        }
        if (Input.GetButtonDown("Tool9")) {
            SelectTool(new Tool(ToolKind.Bullet));
        }
        if (Input.GetButtonDown("Tool0")) {
            SelectTool(new Tool(ToolKind.Erase));
        }
        if (Input.GetButtonDown("ToggleFlyMode")) {
            ToggleFlyMode();
        }
        if (Input.GetButtonDown("IncreaseMarkingGrid")) {
            marking_grid *= 2;
        }
        if (Input.GetButtonDown("DecreaseMarkingGrid")) {
            marking_grid /= 2;
        }
        if (Input.GetButton("EraseMode") && !quick_erase) {
            last_tool = current_tool;
            SelectTool(new Tool(ToolKind.Erase));
            quick_erase = true;
        }
        if (!Input.GetButton("EraseMode") && quick_erase) {
            SelectTool(last_tool);
            quick_erase = false;
        }
        if (Input.GetButtonDown("Undo")) {
            undo.Undo();
        }
        if (Input.GetButtonDown("Redo")) {
            undo.Redo();
        }
        if (Input.GetButtonDown("Clear")) {
            undo.NewCommand();
            Clear();
        }
        if (Input.GetButtonDown("SaveScene")) {
            game_logic.OpenGUI(GUI_State.EditorSaveScene);
        }
        if (Input.GetButtonDown("LoadScene")) {
            OpenLoadScene();
        }
        if (Input.GetButtonDown("Reset")) {
            Restart();
        }
        if (Input.GetButtonDown("ToggleSimulation")) {
            ToggleSimulation();
        }
        if (current_tool.kind == ToolKind.Block && Input.GetButtonDown("SelectMode")) {
            switch (place_select_mode) {
                case PlaceSelectMode.Radius2D:
                    SetSelectMode(PlaceSelectMode.Radius3D);
                    break;
                case PlaceSelectMode.Radius3D:
                    SetSelectMode(PlaceSelectMode.Stick);
                    break;
                case PlaceSelectMode.Stick:
                    SetSelectMode(PlaceSelectMode.Raw);
                    break;
                case PlaceSelectMode.Raw:
                    SetSelectMode(PlaceSelectMode.Radius2D);
                    break;
            }
        }

        place_distance += Input.GetAxis("Mouse ScrollWheel") * 10;
        place_distance = Mathf.Max(place_distance, 0.5f);
    }

    void Rotate(Vector3 axis) {
        current_tool.rotation_x += axis.x;
        current_tool.rotation_y += axis.y;
        current_tool.rotation_z += axis.z;
        Vector3 angle = new Vector3(current_tool.rotation_x, current_tool.rotation_y, current_tool.rotation_z) * 90;
        current_tool.rotation = Quaternion.Euler(angle);
    }

    void Update() {
        UpdateHUD();

        if (game_logic.gui_state == GUI_State.None || game_logic.gui_state == GUI_State.Menu) {
            if (game_logic.cursor_locked) {
                ProcessInput();
            }
        }
    }
}
