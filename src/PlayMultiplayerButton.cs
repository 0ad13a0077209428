/*
 * Loads the multiplayer menu scene when this object is clicked.
 */
using UnityEngine;

public class PlayMultiplayerButton : MonoBehaviour {

	void OnMouseDown() {
		Application.LoadLevel ("MultiplayerMenu");
	}
	
}
