/*
 * A value type pairing an element with a position and rotation; its methods return new placements
 * or derived points and leave the original unchanged.
 */
using UnityEngine;

public struct OrientedElement {
    public Element element;
    public Vector3 position;
    public Quaternion rotation;

    public OrientedElement(Element element, Vector3 position, Quaternion rotation) {
        this.element = element;
        this.position = position;
        this.rotation = rotation;
    }

    public OrientedElement(Element element) {
        this.element = element;
        this.position = Vector3.zero;
        this.rotation = Quaternion.identity;
    }

    public OrientedElement(OrientedElement oriented_element) {
        this.element = oriented_element.element;
        this.position = oriented_element.position;
        this.rotation = oriented_element.rotation;
    }

    public OrientedElement addOffset(Vector3 offset) {
        return new OrientedElement(element, position + offset, rotation);
    }

    /// <summary>
    /// Maps a local placement into a parent frame: with the parent at (10,0,0) turned 90° about y,
    /// a local (1,0,0) becomes (0,0,-1) plus the parent, giving (10,0,-1).
    /// </summary>
    public OrientedElement getWithParentOrientation(Vector3 position, Quaternion rotation) {
        return new OrientedElement(this) {
            position = rotation * this.position + position,
            rotation = rotation * this.rotation
        };
    }

    internal Quaternion GetRealRotation() {
        return rotation * element.original_rotation;
    }

    /// <summary>
    /// Logical box center used for placement checks; getBlockPlacePhysic also adds the rotated
    /// model_center and is where the prefab is spawned.
    /// </summary>
    public Vector3 getBlockPlace() {
        return position + element.bias + rotation * element.rotate_over;
    }

    public Vector3 getBlockPlacePhysic() {
        return position + element.bias + rotation * (element.model_center + element.rotate_over);
    }
}
