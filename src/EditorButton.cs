/*
 * Clicking sets the level-change kind to editor and loads the "Toon" scene.
 */
using UnityEngine;

public class EditorButton : MonoBehaviour {
	
	void OnMouseDown() {
		Config.change_level_kind = Config.ChangeLevelKind.Editor;
		Application.LoadLevel("Toon");
	}
}
