/*
 * Holds one player's fortress: the blocks on a build zone, keyed by block id, with per-element
 * usage counts and the player's money. Placement runs through canPlaceCube, which checks zone
 * containment and then overlap. CreateElementForced then spawns a networked object, and
 * CreateElementForcedBlock wires its scripts, charges the price and registers it. Deletion runs
 * the other way: it refunds non-instant blocks and, when given an UndoManager, records into it.
 * LoadScene places a saved XML layout relative to the zone floor, and Restart returns every block
 * to its placed pose.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Bastion {
    /// <summary>
    /// Per-name count of placed blocks; Add raises a name's count by one and Get reports 0 for a
    /// name never recorded.
    /// </summary>
    internal class UsedElements {
        private Dictionary<Element.Name, int> elements = new Dictionary<Element.Name, int>();

        internal void Add(Element.Name name) {
            if (elements.ContainsKey(name)) {
                elements[name]++;
            } else {
                elements.Add(name, 1);
            }
        }
        internal void Delete(Element.Name name) {
            if (elements.ContainsKey(name)) {
                elements[name]--;
            } else {
                elements.Add(name, 0);
            }
        }

        internal int Get(Element.Name name) {
            if (elements.ContainsKey(name)) {
                return elements[name];
            } else {
                return 0;
            }
        }

        internal ElementDict GetAll() {
            return new ElementDict(elements);
        }
    }
    /// <summary>
    /// Every query and deletion here walks or indexes this dictionary; adding a repeated id throws.
    /// </summary>
    internal Dictionary<int, Block> blocks = new Dictionary<int, Block>();
    internal Transform buildzone;
    internal Player player;
    internal UsedElements used_elements = new UsedElements();
    internal ElementDict element_limit;
    /// <summary>
    /// When null, placing and deleting leave player.money untouched; when set, a name missing from
    /// it makes the lookup throw KeyNotFoundException.
    /// </summary>
    internal ElementDict element_price;
    internal GameLogic game_logic;

    public Bastion(Transform buildzone, Player player, GameLogic game_logic) {
        this.buildzone = buildzone;
        this.player = player;
        this.game_logic = game_logic;
    }

    public enum PlaceErorCode {
        Ok,
        OutsideBuildzone,
        CrossingBlock,
        OutOfMoney,
        OutOfResource,
        NoElements
    };

    public bool canPlaceCube(OrientedElement oelement) {
        PlaceErorCode error;
        return canPlaceCube(oelement, out error);
    }

    /// <summary>
    /// The first failed test decides the error, so only Ok, OutsideBuildzone and CrossingBlock come
    /// out of here.
    /// </summary>
    public bool canPlaceCube(OrientedElement oelement, out PlaceErorCode error) {
        Vector3 bpos = oelement.getBlockPlace();
        Vector3 cpos = buildzone.position;
        Vector3 cscale = buildzone.localScale;
        // The zone transform is read as an axis-aligned box, with position as center and
        // localScale as full size.
        if (!MathDi.isBoxInside(cpos, cscale, Quaternion.identity, bpos, oelement.element.size, oelement.rotation)) {
            error = PlaceErorCode.OutsideBuildzone;
            return false;
        } else {
            // Existing blocks are tested at their original placement, not their current physics
            // pose, so a moved block still occupies its starting spot.
            foreach (Block block in blocks.Values) {
                OrientedElement belement = block.original_element;
                if (MathDi.isBoxesCrossing(bpos, oelement.element.size, oelement.rotation,
                    belement.getBlockPlace(), belement.element.size, belement.rotation)) {
                    error = PlaceErorCode.CrossingBlock;
                    return false;
                }
            }
        }
        error = PlaceErorCode.Ok;
        return true;
    }


    /// <summary>
    /// Each block adds at most 1; like canPlaceCube this compares against the blocks' original
    /// placement.
    /// </summary>
    public int getCommonSideCount(OrientedElement oelement) {
        Vector3 bpos = oelement.getBlockPlace();
        int side_count = 0;
        foreach (Block block in blocks.Values) {
            side_count += MathDi.hasCommonSide(bpos, oelement.element.size, oelement.rotation,
                block.original_element.getBlockPlace(), block.original_element.element.size, block.original_element.rotation) ? 1 : 0;
        }
        return side_count;
    }

    public void SetSimulation(bool enabled) {
        foreach (Block block in blocks.Values) {
            block.transform.GetComponent<BlockScript>().SetSimulation(enabled);
        }
    }

    /// <summary>
    /// In a network game the deletion is announced through BlockScript first; then the object is
    /// destroyed and DeleteBlockRaw does the bookkeeping.
    /// </summary>
    public void DeleteBlock(Block block, UndoManager undo) {
        if (game_logic.isNetwork()) {
            BlockScript script = block.transform.GetComponent<BlockScript>();
            script.DeleteBlockNetwork(block.id);
        }
        game_logic.DestroyNetwork(block.transform.gameObject);
        DeleteBlockRaw(block, undo);
    }
    /// <summary>
    /// Bookkeeping only: the scene object is left alone.
    /// </summary>
    public void DeleteBlockRaw(Block block, UndoManager undo) {
        blocks.Remove(block.id);
        // Instant blocks were never counted in used_elements.
        if (!block.instant) {
            used_elements.Delete(block.original_element.element.name);
        }
        if (undo != null) {
            undo.DeleteElement(block.original_element);
        }
        // Instant blocks were never charged, so they get no refund; with a price of 5, deleting a
        // normal block adds 5 back to player.money.
        if (!block.instant && element_price != null) {
            player.money += element_price.elements[block.original_element.element.name];
        }
    }

    /// <summary>
    /// An unknown id throws KeyNotFoundException, and nothing is recorded for undo.
    /// </summary>
    public void DeleteBlockById(int id) {
        DeleteBlockRaw(blocks[id], null);
    }


    /// <summary>
    /// Deletes only the first block whose box crosses the element's box. Passing null as undo keeps
    /// an undo or redo replay from recording itself.
    /// </summary>
    public void DeleteElement(OrientedElement oelement) {
        foreach (Block block in blocks.Values) {
            if (MathDi.isBoxesCrossing(oelement.getBlockPlace(), oelement.element.size, oelement.rotation,
                    block.original_element.getBlockPlace(), block.original_element.element.size, block.original_element.rotation)) {
                DeleteBlock(block, null);
                return;
            }
        }
    }


    /// <summary>
    /// Only blocks whose Alive() holds are counted, and only joints with a connected body add to
    /// joint_count.
    /// </summary>
    public void getStatistics(out int block_count, out int joint_count, out int treasure_count, out int cannon_count) {
        block_count = 0;
        joint_count = 0;
        treasure_count = 0;
        cannon_count = 0;
        foreach (Block block in blocks.Values) {
            if (block.Alive()) {
                block_count++;
                foreach (Joint joint in block.transform.GetComponents<Joint>()) {
                    if (joint.connectedBody != null) {
                        joint_count++;
                    }
                }
                switch (block.original_element.element.type) {
                    case Element.Type.Treasure:
                        treasure_count++;
                        break;
                    case Element.Type.Cannon:
                        // A block can be alive while its cannon is not, and then it adds no
                        // cannon.
                        if (block.transform.GetComponent<Cannon>().Alive()) cannon_count++;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Returns null with no side effects when placement fails; otherwise it returns a charged,
    /// non-instant block.
    /// </summary>
    public Block CreateElement(OrientedElement oelement) {
        if (canPlaceCube(oelement)) {
            return CreateElementForced(oelement, false);
        } else {
            return null;
        }
    }

    /// <summary>
    /// The network creation message is sent only after the block is registered and its script
    /// linked.
    /// </summary>
    internal Block CreateElementForced(OrientedElement oelement, bool instant) {
        Transform obj = game_logic.InstantiateNetwork(oelement.element.prefab, oelement.getBlockPlacePhysic(), oelement.GetRealRotation()) as Transform;
        BlockScript script = obj.GetComponent<BlockScript>();
        script.SetSimulation(false);
        // Passing 0 makes Block draw the next generated id.
        Block block = CreateElementForcedBlock(oelement, instant, obj, 0);
        block.script = script;
        if (game_logic.isNetwork()) {
            obj.GetComponent<BlockScript>().CreateBlockNetwork(instant);
        }
        return block;
    }

    /// <summary>
    /// A nonzero block_id is kept as the id. A Cannon element without a Cannon component throws
    /// after the block is already registered.
    /// </summary>
    internal Block CreateElementForcedBlock(OrientedElement oelement, bool instant, Transform obj, int block_id) {
        BlockScript script = obj.GetComponent<BlockScript>();
        script.oelement = oelement;
        script.bastion = this;


        Block block = new Block(block_id) { transform = obj, original_element = oelement };
        obj.tag = "cube";
        block.instant = instant;
        blocks.Add(block.id, block);
        script.block = block;

        // The third argument is true unless the element is marked dont_destroy.
        obj.GetComponent<Health>().setHealth(oelement.element.health, oelement.element.damage, !oelement.element.dont_destroy, oelement.element.min_magnitude);
        // Instant blocks are neither counted in used_elements nor charged.
        if (instant) {
            FractalTextureStaticAlpha fts = obj.GetComponent<FractalTextureStaticAlpha>();
            if (fts != null) {
                fts.mark = true;
            }
        } else {
            used_elements.Add(oelement.element.name);
            if (element_price != null) player.money -= element_price.elements[block.original_element.element.name];
        }
        switch (block.original_element.element.type) {
            case Element.Type.Cannon:
                Cannon cannon = block.transform.GetComponent<Cannon>();
                if (cannon != null) {
                    cannon.SetPlayer(player);
                    cannon.SetConfig(oelement.element.cannon_max_power, oelement.element.cannon_fire_delay);
                } else {
                    throw new System.Exception("Cannon find component Cannon");
                }
                break;
            case Element.Type.Treasure:
                TreasureScript treasure = block.transform.GetComponent<TreasureScript>();
                treasure.bastion = this;
                treasure.block = script;
                break;
        }

        return block;
    }

    /// <summary>
    /// With forced false, instant blocks stay. Ids are collected first because removing from blocks
    /// while enumerating its Values throws InvalidOperationException.
    /// </summary>
    public void Clear(UndoManager undo, bool forced) {
        List<int> to_delete = new List<int>();
        foreach (Block block in blocks.Values) {
            if (forced || !block.instant) {
                if (undo != null) {
                    undo.DeleteElement(block.original_element);
                }
                game_logic.DestroyNetwork(block.transform.gameObject);
                to_delete.Add(block.id);
            }
        }
        foreach (int id in to_delete) {
            DeleteBlockRaw(blocks[id], null);
        }
    }

    public void Restart() {
        foreach (Block block in blocks.Values) {
            block.transform.position = block.original_element.getBlockPlacePhysic();
            block.transform.rotation = block.original_element.GetRealRotation();
            if (!block.transform.rigidbody.isKinematic) {
                block.transform.rigidbody.velocity = Vector3.zero;
                block.transform.rigidbody.angularVelocity = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// This skips placement checks and always returns true; a parse error or an unknown element
    /// throws instead.
    /// </summary>
    public bool LoadScene(string text, Dictionary<Element.Name, Element> elements_by_name, Quaternion origin_rotation, bool instant) {
        Scene sc = Scene.ReadXML(text);
        List<Block> scene_blocks = sc.getCubes(elements_by_name);
        // Center of the zone's bottom face: a zone at y 10 with scale y 20 gives y 0.
        Vector3 buildzone_platform_center = new Vector3(
            buildzone.position.x,
            buildzone.position.y - buildzone.localScale.y / 2,
            buildzone.position.z
            );
        foreach (Block new_block in scene_blocks) {
            new_block.original_element = new_block.original_element.getWithParentOrientation(buildzone_platform_center, origin_rotation);
            CreateElementForced(new_block.original_element, instant);
        }
        return true;
    }

    internal ElementDict getUsedElements() {
        return used_elements.GetAll();
    }

    /// <summary>
    /// Measured from the zone floor: a floor at 0 and a block at y 3.5 give 3.5. With no alive
    /// block the result is negative infinity.
    /// </summary>
    internal float GetHigestBlock() {
        float buildzone_down = buildzone.position.y - buildzone.localScale.y / 2;
        float max_y = float.NegativeInfinity;
        foreach (Block block in blocks.Values) {
            if (block.Alive()) {
                max_y = Mathf.Max(max_y, block.transform.position.y - buildzone_down);
            }
        }
        return max_y;
    }
}
