// The start: builds each scene the scripts load, and the prefabs, in code with the game's real classes,
// as Unity's editor made them. Art and sounds are blank placeholders named for what they stand for.
using System.Linq;
using UnityEngine;

public static class Scenes {
    /// <summary>
    /// Prefab roots built once by MakePrefabs. Being static they outlive scene loads, and a set
    /// ball marks them as made.
    /// </summary>
    static GameObject ball, character, particles;
    /// <summary>
    /// The block prefab of each element, keyed by element name, which Map hands to the
    /// ElementManager.
    /// </summary>
    static System.Collections.Generic.Dictionary<Element.Name, GameObject> blocks;

    /// <summary>
    /// Each builder runs inside Engine.LoadScene, which then awakens every component of the scene;
    /// names match without regard to case.
    /// </summary>
    public static void Register() {
        Engine.Register("MainMenu", MainMenu);
        Engine.Register("SingleplayerMenu", () => Menu<SingleplayerMenu>("SingleplayerMenu").clickSound = Clip("click"));
        Engine.Register("MultiplayerMenu", () => {
            MultiplayerMenu menu = Menu<MultiplayerMenu>("MultiplayerMenu");
            menu.clickSound = Clip("click");
            menu.gameObject.AddComponent<uLinkNetworkView>();
        });
        // Both map scenes are built alike: the layout comes from the default single-player level,
        // not from the scene's name.
        Engine.Register("toon", Map);
        Engine.Register("lanvavan", Map);
        Engine.Register("FinalScreen", () => Box("Main Menu", new Vector3(0, 0, 5), new Vector3(3, 1, 0.2f), null, true).AddComponent<MainMenuButton>());
    }

    static AudioClip Clip(string name) { return new AudioClip() { name = name + " sound" }; }

    /// <summary>
    /// Every box gets a Renderer, so it shows in the host's objects listing. A null tag keeps the
    /// default tag, and the collider is optional.
    /// </summary>
    static GameObject Box(string name, Vector3 position, Vector3 scale, string tag, bool collider) {
        GameObject g = new GameObject(name);
        g.transform.position = position;
        g.transform.localScale = scale;
        if (tag != null) g.tag = tag;
        if (collider) g.AddComponent<BoxCollider>();
        g.AddComponent<Renderer>();
        return g;
    }

    static GameObject Child(GameObject parent, string name, Vector3 position, Quaternion rotation) {
        GameObject g = new GameObject(name);
        // The parent is set before the local position and rotation, so both are taken relative to
        // the parent.
        g.transform.parent = parent.transform;
        g.transform.localPosition = position;
        g.transform.localRotation = rotation;
        return g;
    }

    /// <summary>
    /// Returns the added script so the caller can set its fields; the AudioSource sits on the same
    /// object.
    /// </summary>
    static T Menu<T>(string name) where T : Component {
        GameObject g = new GameObject(name);
        g.AddComponent<AudioSource>();
        return g.AddComponent<T>();
    }

    static void MainMenu() {
        new GameObject("Main Menu").AddComponent<MainMenu>();
        string[] names = { "Single Player", "Multiplayer", "Editor", "Quit" };
        System.Type[] buttons = { typeof(PlaySingleGameButton), typeof(PlayMultiplayerButton), typeof(EditorButton), typeof(QuitButton) };
        for (int i = 0; i < names.Length; i++) {
            // Four buttons are stacked down from y 3 in steps of 1.5, that is 3, 1.5, 0 and -1.5,
            // ten units ahead. Names and button scripts are paired by index.
            GameObject item = Box(names[i], new Vector3(0, 3 - i * 1.5f, 10), new Vector3(4, 1, 0.2f), null, true);
            item.AddComponent<AudioSource>();
            MainMenuItem menu_item = item.AddComponent<MainMenuItem>();
            menu_item.hoverSound = Clip("hover");
            menu_item.clickSound = Clip("click");
            item.AddComponent(buttons[i]);
        }
    }

    // Platforms and build zones as SetupScene lays them for the default single-player level.
    static void Map() {
        MakePrefabs();
        Level level = Config.DefaultSingleplayerLevel();
        // The ground's top is at y -1. Each platform's top, centred at -0.5 with height 1, is at y
        // 0, where building starts.
        Box("Ground", new Vector3(0, -1.5f, 0), new Vector3(200, 1, 200), null, true);
        for (int i = 0; i < 2; i++) {
            // (i * 2 - 1) is -1 then 1, so the platforms sit on either side of z 0 with a gap of
            // platform_distance between their near edges: a distance of 20 and a depth of 10 give
            // z -15 and 15, with edges at -10 and 10.
            float z = (i * 2 - 1) * (level.platform_distance / 2 + level.platform_size.y / 2);
            Box("Platform" + (i + 1), new Vector3(0, -0.5f, z), new Vector3(level.platform_size.x, 1, level.platform_size.y), "platform" + (i + 1), true);
            // A build zone is a tagged empty object with no renderer or collider; its box runs
            // from y 0 up to buildzone_height over its platform.
            GameObject zone = new GameObject("Buildzone" + (i + 1)) { tag = "buildzone" + (i + 1) };
            zone.transform.position = new Vector3(0, level.buildzone_height / 2, z);
            zone.transform.localScale = new Vector3(level.platform_size.x, level.buildzone_height, level.platform_size.y);
        }
        ElementManager manager = new GameObject("ElementManager").AddComponent<ElementManager>();
        // Each configured element gets the block prefab made for its name, plus its own
        // placeholder texture and sounds.
        manager.elements = Config.getElements().Select(e => new ElementPrefab() {
            name = e.name, prefab = blocks[e.name].transform, texture = new Texture() { name = e.name.ToString() },
            createSound = Clip("create"), destroySound = Clip("destroy"), collisionSound = Clip("collision")
        }).ToList();
        // Loose shots and cannon shots use the same ball prefab.
        manager.bullet = ball.transform;
        GameObject logic = new GameObject("GameLogic");
        logic.AddComponent<AudioSource>();
        logic.AddComponent<uLinkNetworkView>();
        GameLogic game_logic = logic.AddComponent<GameLogic>();
        game_logic.winSound = Clip("win");
        game_logic.loseSound = Clip("lose");
        game_logic.character_prefab = character.transform;
    }

    // Prefabs are made once, while the first map is built, and kept out of every scene.
    static void MakePrefabs() {
        // Later map loads reuse the prefabs made by the first.
        if (ball != null) return;
        particles = new GameObject("Particles");
        particles.AddComponent<ParticleEmitter>();
        particles.AddComponent<ParticleAnimator>();
        Engine.MakePrefab(particles);

        ball = Box("Ball", Vector3.zero, Vector3.one, "bullet", true);
        // The ball's collider is 0.3 units on each side within its unit box.
        ball.GetComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
        ball.AddComponent<AudioSource>();
        BallScript ball_script = ball.AddComponent<BallScript>();
        ball_script.collisionSound = Clip("ball collision");
        ball_script.collisionBallSound = Clip("ball on ball");
        // The ball's Rigidbody is the component its network view observes.
        ball.AddComponent<uLinkNetworkView>().observed = ball.AddComponent<Rigidbody>();
        Engine.MakePrefab(ball);

        // Blocks are made after the ball and the particles because cannons take the ball as their
        // projectile and treasures take the particles.
        blocks = Config.getElements().ToDictionary(e => e.name, e => Block(e));

        // The character's controllers and looks start off: the game turns on its own character's.
        character = new GameObject("Character");
        character.AddComponent<CharacterController>();
        character.AddComponent<CharacterMotor>();
        character.AddComponent<MouseLook>().enabled = false;
        character.AddComponent<FPSInputController>().enabled = false;
        character.AddComponent<AudioSource>();
        character.AddComponent<uLinkNetworkView>();
        EditorCharacterController editor = character.AddComponent<EditorCharacterController>();
        editor.enabled = false;
        // The centre highlight is a box with no collider, kept as a prefab.
        editor.center_hilight = Engine.MakePrefab(Box("Center Hilight", Vector3.zero, new Vector3(0.2f, 0.2f, 0.2f), null, false)).transform;
        GameObject crosshair = new GameObject("Crosshair");
        crosshair.AddComponent<GUITexture>();
        editor.crosshair = Engine.MakePrefab(crosshair).transform;
        editor.placeErrorSound = Clip("place error");
        editor.eraseSound = Clip("erase");
        character.AddComponent<ActionCharacterController>().enabled = false;
        // The character's camera sits 0.6 units above its centre and is the only view made
        // enabled.
        View(Child(character, "Camera", new Vector3(0, 0.6f, 0), Quaternion.identity), true);
        Engine.MakePrefab(character);
    }

    /// <summary>
    /// Camera and listener follow on, while the camera's MouseLook always starts off.
    /// </summary>
    static void View(GameObject camera, bool on) {
        camera.AddComponent<Camera>().enabled = on;
        camera.AddComponent<AudioListener>().enabled = on;
        camera.AddComponent<MouseLook>().enabled = false;
    }

    // A block whose collider covers the box that Bastion checks; ElementManager.FixPrefab adds the rest.
    static GameObject Block(Element e) {
        GameObject g = Box("Block " + e.name, Vector3.zero, Vector3.one, null, true);
        BoxCollider box = g.GetComponent<BoxCollider>();
        box.size = e.size;
        // The collider is shifted by minus the model centre, so a model centre of (0, 0.5, 0)
        // centres the box 0.5 below the object's origin.
        box.center = e.model_center * -1;
        // Blocks start kinematic, so physics does not move them.
        g.AddComponent<Rigidbody>().isKinematic = true;
        if (e.type == Element.Type.Cannon) {
            Cannon cannon = g.AddComponent<Cannon>();
            cannon.projectile = ball.transform;
            cannon.fireSound = Clip("fire");
            g.AddComponent("CannonHuman");
            g.AddComponent("CannonAI");
            // manned, the cannon turns about y with Mouse X and its barrel's camera tilts with Mouse Y
            g.AddComponent<MouseLook>().enabled = false;
            // the barrel's up axis is the firing direction; at rest it points 45 degrees up and forward
            GameObject barrel = Child(g, "Barrel", e.cannon_center, Quaternion.Euler(45, 0, 0));
            // The projectile spawn point lies one unit along the barrel's up axis, in the firing
            // direction.
            Child(barrel, "ProjectileRespawn", Vector3.up, Quaternion.identity);
            // The camera's -45 degrees about x undoes the barrel's 45, so at rest it looks level
            // and forward; it starts off.
            View(Child(barrel, "Camera", Vector3.zero, Quaternion.Euler(-45, 0, 0)), false);
            // Aim carries a renderer that starts hidden.
            Child(g, "Aim", Vector3.zero, Quaternion.identity).AddComponent<Renderer>().enabled = false;
        } else if (e.type == Element.Type.Treasure) {
            g.AddComponent<TreasureScript>().particles = particles.transform;
        }
        // MakePrefab returns the same root after taking the block and its children out of the
        // scene.
        return Engine.MakePrefab(g);
    }
}
