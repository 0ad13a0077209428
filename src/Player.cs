/*
 * One side of a match: who controls it, the tag of its build zone, how its bastion files are turned,
 * and its money, shots and readiness.
 */
using UnityEngine;

public class Player {
    public enum Control {
        Human,
        AI,
    }

    internal Control control;
    internal string name;
    internal string buildzone;
    internal Quaternion rotation;
    internal AI ai;
    internal string description = string.Empty;
    internal int money;
    internal int shots_taken;
    internal bool ready;

    public Player(Control control, string name, string buildzone, Quaternion rotation, AI ai) {
        this.control = control;
        this.name = name;
        this.buildzone = buildzone;
        this.rotation = rotation;
        this.ai = ai;
    }
}
