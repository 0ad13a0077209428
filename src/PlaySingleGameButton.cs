/*
 * Loads the single-player menu scene when this object is clicked.
 */
using UnityEngine;

public class PlaySingleGameButton : MonoBehaviour {

	void OnMouseDown() {
		Application.LoadLevel ("SingleplayerMenu");
	}
	
}
