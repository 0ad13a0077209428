/*
 * Entering the main menu clears DownloadManager. The button loads the configured main menu level,
 * and menu items turn red on hover and get their saved color back on exit.
 */
using UnityEngine;

public class MainMenu : MonoBehaviour {
	
	void Start() {
		DownloadManager.Clear();
	}
}

public class MainMenuButton : MonoBehaviour {
	void OnMouseDown() {
		Application.LoadLevel(Config.GetMainMenuLevel());
	}
}


public class MainMenuItem : MonoBehaviour {
	
	private Color original_color;
	public AudioClip hoverSound;
	public AudioClip clickSound;
	
	void OnMouseEnter() {
		original_color = renderer.material.color;
		renderer.material.color = Color.red;
		audio.PlayOneShot(hoverSound);
	}
	
	void OnMouseExit() {
		renderer.material.color = original_color;
	}

	void OnMouseDown() {
		audio.PlayOneShot(clickSound);
	}
}
