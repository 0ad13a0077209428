/*
 * Central static settings for the game: path and tuning constants, static fields that carry the
 * chosen level-change mode, level, scene and campaign, a lazily built catalog of building
 * elements, and factories for maps, levels and the campaign list. The path helpers join a
 * platform-dependent root with a subfolder. Maps, levels and campaign lists are built fresh on
 * every call, while the element catalog is built once and shared. The menu helpers pick scene
 * names and behaviour by whether the game runs as a web player or in the editor.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class Config : MonoBehaviour {

    public static readonly float DEFAULT_HILIGHT_DISTANCE = 2.5f;
    public static readonly float TOWER_HEIGHT_DAMPING = 0.25f; // 1.0f is no damping at all, 0.0 ??? DONT USE IT! WILL CAUSE INF TOWER HEIGHT
    public static readonly string LEVLES_DIRECTORY = "levels";
    public static readonly string CAMPAIGNS_DIRECTORY = "campaigns";
    /// <summary>
    /// Mutable, unlike the readonly constants above, so it can be changed while the game runs.
    /// </summary>
    public static float MouseSensetivity = 15f;

    /// <summary>
    /// Cache for getElements; null until the first call fills it.
    /// </summary>
    private static List<Element> elements;

    /* Loaded level from a level8l file, it OVERRIDES level from the scene, and its MAP */
    public static Level multiplayer_level;
    public enum ChangeLevelKind {None, SinglePlayer, MultiPlayer, Editor};
    /// <summary>
    /// Static fields keep their values across scene loads, so settings stored here survive the
    /// switch to another scene.
    /// </summary>
    public static ChangeLevelKind change_level_kind = ChangeLevelKind.None;
    public static int current_singleplayer_level = 0;
    public static string current_scene;
    public static Campaign campaign;

    /// <summary>
    /// One shared instance, so changing its fields affects every user of DefaultAi.
    /// </summary>
    public static readonly AI DefaultAi = new AI() { fire_delay = .05f };

    public static string getScenePath(string scene_name) {
        return Path.Combine(getRootPath(), Path.Combine(LEVLES_DIRECTORY, scene_name));
    }

    public static string getCampaignPath(string campaign_name) {
        return Path.Combine(getRootPath(), Path.Combine(CAMPAIGNS_DIRECTORY, campaign_name));
    }

    public static string getRootPath() {
        if (Application.isWebPlayer && !Application.isEditor) {
            return Application.dataPath;            
        } else {
            return "file:///" + Path.Combine(Application.dataPath, "..");
        }
    }
    public static List<Element> getElements()
    {
        // The catalog is built once, and callers receive the same list instance, so any change a
        // caller makes to it is seen by all later callers.
        if (elements != null)
            return elements;
        else
        {
            elements = new List<Element>();
            // Entries get keys 1 to 6 in the order they are added.
            AddElement(ref elements, new Element()
            {
                key = 1,
                name = Element.Name._1x1,
                size = new Vector3(1, 1, 1),
                bias = Vector3.one / 2,
                rotate_over = Vector3.zero,
                model_center = new Vector3(0, 0, -0.5f),
                damage = 10
            });
            AddElement(ref elements, new Element()
            {
                key = 2,
                name = Element.Name._2x1,
                size = new Vector3(2, 1, 1),
                bias = Vector3.one / 2,
                rotate_over = new Vector3(0.5f, 0, 0),
                model_center = new Vector3(0, 0, -0.5f),
                damage = 2
            });
            AddElement(ref elements, new Element()
            {
                key = 3,
                name = Element.Name._3x1,
                size = new Vector3(3, 1, 1),
                bias = Vector3.one / 2,
                rotate_over = Vector3.zero,
                model_center = new Vector3(0, 0, -0.5f),
                damage = 0.5f
            });
            AddElement(ref elements, new Element()
            {
                key = 4,
                type = Element.Type.Treasure,
                name = Element.Name.Treasure_1x1,
                size = new Vector3(1, 1, 1),
                bias = Vector3.one / 2,
                rotate_over = Vector3.zero,
                model_center = new Vector3(0, 0, -0.5f),
                damage = 100
            });
            // No model_center is set here, so the cannon keeps Element's default for that field,
            // unlike the other five entries.
            AddElement(ref elements, new Element()
            {
                key = 5,
                name = Element.Name.Cannon_1x1, 
                size = new Vector3(1, 1, 1), 
                bias = Vector3.one / 2,
                rotate_over = Vector3.zero,
                type = Element.Type.Cannon,
                damage = 2,
                dont_destroy = true,
                cannon_max_power = 20f,
                cannon_fire_delay = 4f,
                cannon_center = new Vector3(0, 0.3f, 0)
            });
            // The y bias of 0.25 is half the 0.5 height, while x and z use 0.5 as in the
            // unit-sized pieces.
            AddElement(ref elements, new Element()
            {
                key = 6, 
                name = Element.Name._6x6, 
                size = new Vector3(6, 0.5f, 6),
                bias = new Vector3(0.5f, 0.25f, 0.5f),
                rotate_over = new Vector3(0.5f, 0, 0.5f), 
                type = Element.Type.Rigid, 
                model_center = new Vector3(0, 0, -3f),
                damage = 0.01f
            });
        }
        return elements;
    }

    /// <summary>
    /// Single place where entries join the catalog; it appends in call order.
    /// </summary>
    private static void AddElement(ref List<Element> elements, Element element)
    {
        elements.Add(element);
    }

    private static Map LanvaVan_Map() {
        // Each call returns a new Map, so callers can change it without affecting other callers.
        return new Map() {
            scene = "lanvavan", 
            description = "LanvaVan's map",
            single_player = true,
            multi_player = true
        };
    }

    /// <summary>
    /// Unlike the other map, this one is configurable, with distances from 2 to 100 and platform
    /// sizes from 2x2 to 100x100.
    /// </summary>
    private static Map ToonMap() {
        return new Map() {
            scene = "toon",
            description = "Universal map by LanvaVan",
            single_player = true,
            multi_player = true,
            configurable = true,
            min_distance = 2f,
            max_distance = 100f,
            min_platform_size = new Vector2(2, 2),
            max_platform_size = new Vector2(100, 100)
        };
    }

    /// <summary>
    /// No map is set here. The limits give an entry of 0 for _3x1, and limit_element_count turns
    /// counting on.
    /// </summary>
    public static Level DefaultMultiplayerLevel() {
        var level = new Level() {
            name = "Multiplayer Level",
            win_condition = Rules.WinCondition.HigestTower,
            editor_time_limit = 120,
            action_time_limit = 60,
            gravity = new Vector3(0, -3.5f, 0),
            configurable = true,
            platform_size = new Vector2(14, 6),
            platform_distance = 10,
            buildzone_height = 10,
            initial_money = 200,
            element_limit = new ElementDict(new Dictionary<Element.Name, int> {
                {Element.Name._1x1, 20},
                {Element.Name._2x1, 10},
                {Element.Name._3x1, 0},
                {Element.Name.Treasure_1x1, 10},
                {Element.Name.Cannon_1x1, 3},
            }),
            limit_element_count = true
        };
        return level;
    }

    public static Dictionary<MapName, Map> getMaps() {
        var dict = new Dictionary<MapName, Map>();
        // Dictionary.Add throws on a duplicate key, so each MapName may be added only once.
        dict.Add(MapName.Toon, ToonMap());
        dict.Add(MapName.Lanvavan, LanvaVan_Map());
        return dict;
    }

    public static Level DefaultSingleplayerLevel() {
        var map = ToonMap();

        // Reuses ToonMap, so the level gets its own fresh copy of that map.
        var level = new Level() {
            name = "Toon Level",
            map = map,
            ai_bastion = "rejected/7_player.bst",
            win_condition = Rules.WinCondition.HigestTower,
            editor_time_limit = -1,
            action_time_limit = 200,
            configurable = true,
            platform_size = new Vector2(14, 8),
            platform_distance = 8,
            buildzone_height = 10,
            gravity = new Vector3(0, -3.5f, 0)
        };
        return level;
    }


    public static Level EditorLevel() {
        var map = ToonMap();

        // Same platform and gravity as the singleplayer default, but -1 for both time limits and
        // no AI or win condition.
        var level = new Level() {
            name = "Editor Level",
            map = map,
            editor_time_limit = -1,
            action_time_limit = -1,
            configurable = true,
            platform_size = new Vector2(14, 8),
            platform_distance = 8,
            buildzone_height = 10,
            gravity = new Vector3(0, -3.5f, 0)
        };
        return level;
    }

    public static List<Map> getMuliplayerMaps() {
        // Rebuilds the maps through getMaps on every call. Both current maps set multi_player, so
        // both pass the filter.
        return getMaps().Values.Where(map => map.multi_player).ToList();
    }

    public static CampaignList getDefaultCampaignList() {
        return new CampaignList() {
            campaigns = new List<CampaignElement>() {
                new CampaignElement() {
                    file = "default.xml",
                    name = "Default"
                }            
            }
        };
    }

    public static bool MainMenu() {
        // False only for a web player whose loaded scene is "SingleplayerMenu"; a desktop build
        // always gets true.
        return !Application.isWebPlayer || Application.loadedLevelName != "SingleplayerMenu";
    }

    public static string GetMainMenuLevel() {
        // The web player's menu scene is the same name that MainMenu tests against.
        if (Application.isWebPlayer) {
            return "SingleplayerMenu";
        } else {
            return "MainMenu";
        }
    }

    public static bool Quit() {
        // True only in a standalone build, neither web player nor editor.
        return !Application.isWebPlayer && !Application.isEditor;
    }
}
