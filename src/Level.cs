/*
 * Level and map settings loaded with XmlSerializer, plus uLink stream helpers for element count
 * dictionaries. Since the serializer cannot handle dictionaries, ElementDict keeps a name and
 * value list for XML alongside the dictionary the game reads. After a Level is deserialized, Fix
 * must run: it resolves the Map from map_name, fills missing fields and bounds values in Check,
 * and rebuilds both element dictionaries from their lists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using uLink;

public class AI {
    public float accuracy_meters;
    public float accuracy_angle;
    public float fire_shelter;
    public float fire_delay;
}

public enum MapName {
    Toon,
    Lanvavan,
}

public class Map {
    public string scene;
    public string description;

    public int min_player_count;
    public int max_player_count;

    public bool single_player;
    public bool multi_player;

    public bool configurable;
    public Vector2 min_platform_size;
    public Vector2 max_platform_size;
    public float min_distance;
    public float max_distance;
}
public class ElementLimit {
    public Element.Name name;
    public int value;
}

public class ElementDict { //can't serialize dictionaries AAAAAAAA
    [XmlIgnore]
    private Dictionary<Element.Name, int> _elements;
    public List<ElementLimit> element_list;

    [XmlIgnore]
    public Dictionary<Element.Name, int> elements
    {
        // With no dictionary set, this returns a fresh empty one each time, so writes into it are
        // lost.
        get
        {
            if (_elements == null) return new Dictionary<Element.Name, int>();
            return _elements;
        }
        // Assigning rebuilds element_list from the dictionary, keeping the XML side in step.
        set
        {
            _elements = value;
            element_list = new List<ElementLimit>();
            foreach (var pair in _elements)
            {
                element_list.Add(new ElementLimit() { name = pair.Key, value = pair.Value });
            }
        }
    }

    /// <summary>
    /// Rebuilds the dictionary from the list loaded from XML; a repeated name makes ToDictionary
    /// throw ArgumentException.
    /// </summary>
    internal void Fix() {
        elements = element_list.ToDictionary(x => x.name, x => x.value);
    }

    public ElementDict(Dictionary<Element.Name, int> el) {
        elements = el;
    }
    public ElementDict() {
        elements = new Dictionary<Element.Name, int>();
    }
}

public class Level {
    //general
    public string name;
    public string description;

    //map
    [XmlIgnore]
    public Map map;
    public MapName map_name;
    public Vector3 gravity = new Vector3(0, -3.5f, 0);
    public Vector2 platform_size = new Vector2(14, 8);
    public float platform_distance = 8;
    public float buildzone_height = 20;

    public AI ai;
    public string instant_bastion;
    public string ai_bastion;

    //limititions
    public float editor_time_limit;
    public float action_time_limit;
    public float preaction_time_limit;
    public bool elemets_limit_same_as_ai_scene;
    public Rules.WinCondition win_condition;
    public float height_limit;
    public bool limit_element_count;
    public ElementDict element_limit;
    public int initial_money;
    public bool limit_element_price;
    public ElementDict element_price;

    //configurable
    public bool configurable;

    public int limit_shots;



    /// <summary>
    /// map must already be set, as Fix does, or reading map.configurable throws.
    /// </summary>
    public void Check() {
        if (element_limit == null) element_limit = new ElementDict();
        if (element_price == null) element_price = new ElementDict();
        if (name == null) name = String.Empty;
        if (description == null) description = String.Empty;
        if (instant_bastion == null) instant_bastion = String.Empty;
        if (ai_bastion == null) ai_bastion = String.Empty;
        if (ai == null) ai = new AI();
        if (!map.configurable) configurable = false; // don't care
        if (configurable) {
            platform_size.x = Mathf.Clamp(platform_size.x, map.min_platform_size.x, map.max_platform_size.x);
            platform_size.y = Mathf.Clamp(platform_size.y, map.min_platform_size.y, map.max_platform_size.y);

            // Sizes and distance are clamped to the map's range, then rounded to even numbers:
            // 13.4 becomes 6.7, which rounds to 7, giving 14.
            platform_size.x = Mathf.Round(platform_size.x / 2) * 2;
            platform_size.y = Mathf.Round(platform_size.y / 2) * 2;

            platform_distance = Mathf.Clamp(platform_distance, map.min_distance, map.max_distance);
            platform_distance = Mathf.Round(platform_distance / 2) * 2;
        }
    }

    //special serializer for dictionary<Element.Name,int> (unity crashes)
    public static void SerializeElementNameDictionary(uLink.BitStream stream, object value, params object[] args) {
        // Writes the count, then each key as an int followed by its value; the deserializer below
        // reads in this same order, so the two must change together.
        var dict = (Dictionary<Element.Name, int>)value;
        stream.Write(dict.Count);
        foreach (var pair in dict) {
            stream.Write((int)pair.Key);
            stream.Write(pair.Value);
        }
    }

    /// <summary>
    /// A repeated key in the stream makes dict.Add throw.
    /// </summary>
    public static object DeserializeElementNameDictionary(uLink.BitStream stream, Type type, params object[] args) {
        var dict = new Dictionary<Element.Name, int>();
        var count = stream.Read<int>();
        for (int i = 0; i < count; i++) {
            var key = (Element.Name)stream.Read<int>();
            var value = stream.Read<int>();
            dict.Add(key, value);
        }
        return dict;
    }

    /// <summary>
    /// maps[map_name] throws KeyNotFoundException for a map not in Config. Check runs before the
    /// element Fix calls because it may first create empty ElementDicts.
    /// </summary>
    internal void Fix() {
        Dictionary<MapName, Map> maps = Config.getMaps();
        map = maps[map_name];
        Check();
        element_limit.Fix();
        element_price.Fix();
    }
}
