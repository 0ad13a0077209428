using UnityEngine;
using System.Collections.Generic;

public class ColorScript : uLink.MonoBehaviour {
	private Dictionary<Renderer, Material> original_materials;
    private Color current_color;
	
	public string default_shader = "Diffuse";
 
	void Awake() {
	}
	
	/**
	 * Sets the color of the gameobject and its children.
	 */
	public void SetColor(Color color) {
		if (current_color == color) {
			return;
		}
		
		bool first = (original_materials == null);
		if (first) {
			original_materials = new Dictionary<Renderer, Material>();
		}
		
		foreach (Renderer r in GetComponentsInChildren<Renderer>()) {
			// ignore trail renderer
			if (r is TrailRenderer) { continue; }
			
			Material m = r.material;
			if (m.shader.name.StartsWith("Particles")) { continue; }
			
			Material new_m;
			if (first) {
				original_materials.Add(r, m);
				new_m = (Material) Instantiate(m);
			} else {
				new_m = m;
			}
			string prefix = (color.a < 1.0) ? "Transparent/" : "";
			new_m.shader = Shader.Find(prefix + default_shader);
			new_m.color = color;
			r.material = new_m;
		}
        
        current_color = color;
	}
	
	/**
	 * Restores the original color of the gameobject and its children.
	 */
	public void RestoreColor() {
		if (original_materials == null) {
			return;
		}
		foreach (KeyValuePair<Renderer, Material> m in original_materials) {
			Destroy(m.Key.material);
			m.Key.material = m.Value;
		}
		original_materials = null;
		// no color is set now, so the next SetColor applies even the same color again
		current_color = default(Color);
	}
}
