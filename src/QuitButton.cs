/*
 * Quits the application and plays this object's audio when it is clicked.
 */
using UnityEngine;

public class QuitButton : MonoBehaviour {

	void OnMouseDown() {
		Application.Quit ();
		audio.Play ();
	}
	
}
