/*
 * The editor's current tool: a block tool holds the elements it places, relative to its origin, with
 * a see-through ghost of each that the editor moves and colours every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public enum ToolKind {
    None,
    Block,
    Bullet,
    Erase,
}

/// <summary>
/// Pairs one element with its ghost; highlight stays null until SetHilight, and again after
/// RemoveHilight.
/// </summary>
public class ElementTool {
    internal OrientedElement oelement;
    internal Transform highlight;

    public ElementTool(OrientedElement oelement) {
        this.oelement = oelement;
    }
}

public class Tool {
    internal ToolKind kind;
    internal Element.Name element_name;
    internal List<ElementTool> elements;
    internal Quaternion rotation = Quaternion.identity;
    // the rotation in quarter turns about each axis
    internal float rotation_x, rotation_y, rotation_z;

    public Tool(ToolKind kind) {
        this.kind = kind;
    }

    public Tool(ToolKind kind, Element element, Quaternion rotation) : this(kind) {
        element_name = element.name;
        elements = new List<ElementTool>() { new ElementTool(new OrientedElement(element)) };
        this.rotation = rotation;
        // eulerAngles lie in 0 to 360, so each quarter count is 0 to 4: Euler(0, 270, 0) gives
        // rotation_y 3, and an angle just under 360 rounds to 4.
        Vector3 quarters = rotation.eulerAngles / 90;
        rotation_x = Mathf.Round(quarters.x);
        rotation_y = Mathf.Round(quarters.y);
        rotation_z = Mathf.Round(quarters.z);
    }

    /// <summary>
    /// Counts elements per name: a tool holding two of one element and one of another gives 2 and
    /// 1.
    /// </summary>
    public Dictionary<Element.Name, int> getTotalElements() {
        Dictionary<Element.Name, int> total = new Dictionary<Element.Name, int>();
        foreach (Element element in GetElements()) {
            total[element.name] = total.ContainsKey(element.name) ? total[element.name] + 1 : 1;
        }
        return total;
    }

    /// <summary>
    /// A new list, empty when the tool holds no elements, so callers may change it.
    /// </summary>
    public List<Element> GetElements() {
        List<Element> result = new List<Element>();
        if (elements != null) {
            foreach (ElementTool e in elements) {
                result.Add(e.oelement.element);
            }
        }
        return result;
    }

    /// <summary>
    /// Every element, turned and moved as the editor places it, must fit; the first error is handed on.
    /// </summary>
    public bool canPlaceElements(Bastion bastion, Vector3 position, out Bastion.PlaceErorCode error) {
        // A tool with no elements reports NoElements rather than success.
        if (elements == null || elements.Count == 0) {
            error = Bastion.PlaceErorCode.NoElements;
            return false;
        }
        foreach (ElementTool e in elements) {
            // Each element is turned by the tool's rotation and moved to position. The loop stops
            // at the first element that does not fit, and error is the one canPlaceCube gave for
            // it.
            if (!bastion.canPlaceCube(e.oelement.getWithParentOrientation(position, rotation), out error)) {
                return false;
            }
        }
        error = Bastion.PlaceErorCode.Ok;
        return true;
    }

    public void SetHilight() {
        if (elements == null) {
            return;
        }
        foreach (ElementTool e in elements) {
            // Each ghost is a clone of the element's prefab at the origin. The prefab must carry a
            // BlockScript, whose DisablePhysics is called on the clone.
            e.highlight = (Transform) Object.Instantiate(e.oelement.element.prefab, Vector3.zero, Quaternion.identity);
            e.highlight.GetComponent<BlockScript>().DisablePhysics();
        }
    }

    public void RemoveHilight() {
        if (elements == null) {
            return;
        }
        foreach (ElementTool e in elements) {
            if (e.highlight != null) {
                Object.Destroy(e.highlight.gameObject);
            }
            // Cleared even when already null, so a second call does nothing.
            e.highlight = null;
        }
    }

    public bool IsSameAs(Element element) {
        // True only for a block tool holding exactly this one element, compared with ==.
        return kind == ToolKind.Block && elements != null && elements.Count == 1 && elements[0].oelement.element == element;
    }
}
