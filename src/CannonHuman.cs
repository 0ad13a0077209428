/*
 * Lets a human player work a turret from its barrel camera. Enter and Leave switch the camera, the
 * audio listener and mouse look on or off, and while the turret is in use the keyboard and scroll
 * wheel fire, cycle fire modes, zoom or set power. Aiming casts a ray from the camera and passes
 * the hit point to Cannon.SetTarget. Each frame the fire mode also acts on its own: Straight shows
 * an aim marker, Semiautomatic fires whenever the turret is reloaded, and Automatic picks its own
 * enemy targets when nobody is using the turret.
 */
using UnityEngine;

class CannonHuman : MonoBehaviour
{
	internal Cannon cannon;
	bool currently_used = false;
	Transform camera_child;
	Transform aim;
	MouseLook[] mouseLook;
	
	const float DEFAULT_FOV = 45;
	
	float fov_k = 1f;
	float power_k = 1f;
	
	internal FireMode fire_mode; 
	public enum FireMode 
	{
		Manual,
		Semiautomatic,
		Automatic,
		Straight,
	}
	private void Start ()
	{
		cannon = GetComponent<Cannon>();
		mouseLook = GetComponentsInChildren<MouseLook>();
		camera_child = transform.Find ("Barrel/Camera");
		aim = transform.Find ("Aim");
		fire_mode = FireMode.Straight;
	}

	private void SetEnabled (bool set_enabled)
	{
		currently_used = set_enabled;
		camera_child.camera.enabled = set_enabled;
		camera_child.GetComponent<AudioListener>().enabled = set_enabled;
		foreach (MouseLook mouseLookInstance in mouseLook) 
		{
			mouseLookInstance.enabled = set_enabled ;
		}
		aim.renderer.enabled = false;
	}

	public void Enter ()
	{
		SetEnabled(true);
	}
	
	public void Leave ()
	{
		SetEnabled(false);
	}

	private void ProcessKeyboard ()
	{
		if (Input.GetButtonDown("Fire1"))
		{
			if (fire_mode == FireMode.Straight || fire_mode == FireMode.Automatic) 
			{
				// Holding left shift chooses the high arc.
				FireStraight(Input.GetKey("left shift"));
			}
			else
			{
				cannon.Fire();
			}
		}

		if ( Input.GetButtonDown( "ChangeFireMode" ) )
		{
			switch (fire_mode)
			{
			case FireMode.Manual:
				SetFireMode(FireMode.Semiautomatic);
				break;
			case FireMode.Semiautomatic:
				SetFireMode(FireMode.Automatic);
				break;
			case FireMode.Automatic:
				SetFireMode(FireMode.Straight);
				break;
			case FireMode.Straight:
				SetFireMode(FireMode.Manual);
				break;
					
			}
		}
		
		if (Input.GetKey("left shift"))
		{
			// With shift held, the scroll wheel sets the power fraction, from 0 to 1, that is
			// passed to setSpeed.
			power_k = Mathf.Clamp( power_k + Input.GetAxis("Mouse ScrollWheel")  , 0f, 1f); 
			cannon.setSpeed(power_k);
		}
		else
		{
			fov_k = Mathf.Clamp(fov_k + Input.GetAxis("Mouse ScrollWheel") * 2, 1f, 3f);
			// Zoom divides the field of view by fov_k squared, from 45 degrees down to 5 degrees
			// at fov_k = 3, and mouse sensitivity is scaled the same way so turning keeps pace
			// with the view.
			camera_child.camera.fov =  DEFAULT_FOV / fov_k / fov_k;
			float sensetivity = Config.MouseSensetivity * Mathf.Pow( fov_k , - 2 );
			foreach (MouseLook mouseLookInstance in mouseLook) 
			{
				mouseLookInstance.sensitivityX = mouseLookInstance.sensitivityY = sensetivity;
			}
		}
	}

	bool AimStraight(out Vector3 point, bool rotate, bool shelter)
	{
		point = Vector3.zero;
		RaycastHit hit;
		if (Physics.Raycast (camera_child.position, camera_child.rotation * Vector3.forward, out hit)) 
		{
			// A hit on an object tagged bullet gives no aim point.
			if (hit.collider.gameObject.tag == "bullet") 
			{
				return false;
			}
			if (cannon.SetTarget (hit.point , rotate, shelter, null)) 
			{
				point = hit.point;
				return true;
			}
		}
		return false;
	}

	private void FireStraight(bool shelter)
	{
		Vector3 point;
		AimStraight (out point, true, shelter);
		cannon.Fire();
	}

	private void OnGUI()
	{
		if (currently_used) {
			float reload = cannon.getReloadStatus();
			GUILayout.BeginArea(new Rect(0, Screen.height - 150 + 20, 100, 150 - 20));
			GUILayout.BeginVertical( Style.WINDOW_BACKGROUND );
			GUILayout.HorizontalSlider(reload, 0f, 1f);
			GUILayout.HorizontalSlider(cannon.getSpeed(), 0f, 1f);
			GUILayout.HorizontalSlider(fov_k, 1f, 3f);
			GUILayout.Label("Fire mode: " + fire_mode);
			GUILayout.Label("Health: " + cannon.getHealth());
	        GUILayout.EndVertical();
	        GUILayout.EndArea();
		}
	}

	private void DrawAim()
	{
		Vector3 point;
		// rotate is false, so the marker follows the camera ray without moving the turret, and it
		// appears only where a ballistic solution exists.
		if ( currently_used && AimStraight(out point , false, false) )
		{
			aim.renderer.enabled = true;
			aim.position = point;			
		}
		else
		{
			aim.renderer.enabled = false;
		}
	}

	private void Update()
	{
		if (cannon == null) {
			return;
		}
		if (cannon.alive && currently_used && cannon.player.control == Player.Control.Human)
		{
			ProcessKeyboard();
		}
		switch (fire_mode)
		{
		case FireMode.Straight:
			DrawAim();
			break;
		case FireMode.Semiautomatic:
			// Fires on every frame the turret is ready, whether or not anyone is using it.
			cannon.Fire();
			break;
		case FireMode.Automatic:
			if (currently_used)
			{
				DrawAim();
			}
			else
			{
				if (cannon.CanFire())
				{
					if (cannon.SetEnemyTarget(false, Config.DefaultAi))
					{
						cannon.Fire();
					}
				}
			}
			break;
		}
		if (currently_used && !cannon.alive)
		{
			// Hands the view back once the turret dies.
			Leave();
		}
	}

	internal void SetFireMode(FireMode fireMode)
	{
		aim.renderer.enabled = false;
		fire_mode = fireMode;
	}
}
