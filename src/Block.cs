/*
 * Runtime record of one placed block: its id, source placement, scene object, and instant and
 * alive flags.
 */
using System.Collections.Generic;
using UnityEngine;

public class Block {
    /// <summary>
    /// Shared by all blocks, so generated ids start at 1 and never repeat within a run.
    /// </summary>
    private static int id_generator = 0;

    public Block() {
        id = ++id_generator;
    }

    public Block(int new_id) {
        if (new_id == 0) {
            id = ++id_generator;
        } else {
            id = new_id;
        }
    }
    internal int id;
    internal OrientedElement original_element;
    internal Transform transform;
    internal List<Block> joints = new List<Block>();
    internal bool instant;
    internal bool alive = true;

    public BlockScript script;

    /// <summary>
    /// False when flagged dead, when the transform is destroyed, or when Health says so; a block
    /// with no Health counts as alive.
    /// </summary>
    internal bool Alive() {
        if (!alive) return false;
        if (transform == null) return false;
        Health health = transform.GetComponent<Health>();
        if (health != null) return health.Alive();
        return true;
    }
}
