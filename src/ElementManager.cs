/*
 * At Awake, loads element definitions from Config and gives each the prefab and texture of the
 * inspector entry with the same name. It then makes sure every prefab carries the components the
 * game fetches with GetComponent.
 */
using System.Collections.Generic;
using UnityEngine;

class ElementManager : MonoBehaviour {
    private List<Element> element_list;

    public List<ElementPrefab> elements;

    public Transform bullet;

    public ElementPrefab getPrefab(Element.Name name) {
        foreach (ElementPrefab p in elements) {
            if (p.name == name) return p;
        }
        return null;
    }

    private void Awake() {
        element_list = Config.getElements();
        foreach (Element e in element_list) {
            // Every Config element needs a matching entry; otherwise cfg is null and reading
            // cfg.prefab throws.
            ElementPrefab cfg = getPrefab(e.name);
            e.prefab = cfg.prefab;
            e.texture = cfg.texture;
            e.config = cfg;
            FixPrefab(e.prefab);
        }
    }

    /// <summary>
    /// Adds a component by type name only when it is missing, and returns true only when it added
    /// one.
    /// </summary>
    private static bool AddComponent(Transform prefab, string component) {
        if (prefab.gameObject.GetComponent(component) == null) {
            prefab.gameObject.AddComponent(component);
            return true;
        }
        return false;
    }

    private static void FixPrefab(Transform prefab) {
        //BlockScript
        AddComponent(prefab, "BlockScript");

        //ColorScript
        AddComponent(prefab, "ColorScript");

        //rigidbody
        if (AddComponent(prefab, "Rigidbody")) {
            Debug.LogWarning(prefab + " has no Rigidbody! Adding default Rigidbody.");
        }

        AddComponent(prefab, "AudioSource");

        // uLink
        if (AddComponent(prefab, "uLinkNetworkView")) {
            prefab.gameObject.GetComponent<uLinkNetworkView>().observed = prefab.gameObject.rigidbody;
        }

        // Health
        AddComponent(prefab, "Health");
    }
}
