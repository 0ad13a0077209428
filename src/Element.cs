/*
 * Describes one placeable block type: its shape, placement offsets, health and cannon settings.
 * ElementManager fills in the prefab, texture and config at startup from ElementPrefab entries set
 * in the Unity inspector.
 */
using System.Collections.Generic;
using UnityEngine;

public class Element {
    public class StickPoint {
        public Vector3 place;
        public Vector3 direction;
        public float score;

        public StickPoint(Vector3 place, Vector3 direction, float score) {
            this.place = place;
            this.direction = direction;
            this.score = score;
        }
    }

    public enum Name {
        None,
        _1x1,
        _2x1,
        _3x1,
        Treasure_1x1,
        Cannon_1x1,
        _6x6,
        Corner_1x05,
    }
    public enum Type {
        None,
        Rigid,
        Cannon,
        Treasure
    };

    // general
    public Name name;
    public Type type = Type.Rigid;
    public Transform prefab;
    /// <summary>
    /// Full box extents, used by Bastion for containment and overlap tests.
    /// </summary>
    public Vector3 size;
    public int key;
    public Quaternion original_rotation = Quaternion.identity;
    /// <summary>
    /// bias and rotate_over shift the box center away from position; only rotate_over turns with
    /// the placement rotation.
    /// </summary>
    public Vector3 rotate_over;
    public Vector3 bias;
    public List<StickPoint> stick_points;

    // health
    public int health = 100;
    public float damage = 1f;
    public float min_magnitude = 4f;
    public bool dont_destroy;

    // cannon
    public float cannon_max_power;
    public float cannon_fire_delay;

    public Vector3 model_center;
    public Texture texture;
    public Vector3 cannon_center;
    public ElementPrefab config;
}

[System.Serializable]
public class ElementPrefab {
    public Element.Name name;
    public Transform prefab;
    public Texture texture;

    public AudioClip createSound;
    public AudioClip destroySound;
    public AudioClip collisionSound;
}
