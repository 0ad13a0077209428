/*
 * Drives one player's turret: it aims the barrel by solving a projectile arc to a point, picks
 * reachable enemy fortress blocks, and fires networked projectiles once reload, game-state and
 * shot-limit checks pass. SetPlayer must run before any aiming, because it fixes the enemy
 * fortress and the element whose cannon_center offsets the aim origin. SetConfig sets the muzzle
 * speed and the reload time. SetEnemyTarget filters and orders the candidate blocks, and TryTarget
 * hands each one to SetTarget until AimAt returns a real angle. Health is polled every frame, and
 * the first death is applied locally and then sent to the other peers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using uLink;

public class Cannon : uLink.MonoBehaviour
{
	public Transform projectile;
	internal Player player;
	private Transform projectile_respawn;
	internal Transform barrel;

	public AudioClip fireSound;

	
	/// <summary>
	/// Full muzzle speed from SetConfig; projectile_speed is this times the power fraction set
	/// through setSpeed.
	/// </summary>
	private float max_projectile_speed;
	private float projectile_speed;
	
	private float fire_delay;
	private float last_fire;
	internal GameLogic game_logic;
	internal Bastion target;

	private Element element;
	internal bool alive = true;
	internal Health health;
	
	private void Awake()
	{
		if (game_logic == null) 
		{
			game_logic = (GameLogic)FindObjectOfType (typeof(GameLogic));
		}
	}


	private void Start() 
	{
		projectile_respawn = transform.Find ("Barrel/ProjectileRespawn");
		barrel = transform.Find ("Barrel");
		// Backdating the last shot by one fire_delay makes the turret count as already reloaded,
		// using whatever delay is set when Start runs.
		last_fire = - fire_delay + Time.realtimeSinceStartup;
		health = GetComponent<Health> ( ) ;
	}
	
	internal void SetPlayer(Player new_player)
	{
		if (game_logic == null) 
		{
			game_logic = (GameLogic)FindObjectOfType (typeof(GameLogic));
		}
		player = new_player;
		target = game_logic.getEnemyBastion (player);
		element = GetComponent<BlockScript> ().oelement.element;
	}

	/// <summary>
	/// Returns the launch elevation in radians from a to b at speed v under vertical gravity g, or
	/// NaN when the target is out of reach. It solves a quadratic for the squared horizontal speed,
	/// then takes the elevation as acos of that speed over v. Example: a level target with x = 10,
	/// v = 10 and g = -9.81 gives roots of about 59.7 and 40.3, so elevations of about 39.4 and
	/// 50.6 degrees.
	/// </summary>
	float AimAt(Vector3 a, Vector3 b, float g, float v, bool shelter) 
	{
		float x = ( new Vector3 ( a.x , 0 , a.z ) - new Vector3 ( b.x , 0 , b.z ) ) . magnitude;
		float h = b.y - a.y;
		float r = x * x + h * h;
		float i = - v * v * x * x - h * g * x * x;
		float s = g * g / 4 * x * x * x * x;
		float disc = i * i - 4 * r * s;
		
		if (disc < 0) {
			return float.NaN;
		}
		
		disc =  Mathf.Sqrt (disc);
		
		// r is positive, so the minus root is the smaller squared horizontal speed, which gives
		// the steeper lob; shelter selects it (50.6 rather than 39.4 degrees in the example
		// above).
		float sol = (-i + disc * (shelter ? -1 : 1) ) / (2 * r ) ;
		
		float t = Mathf.Sqrt ( sol );
		float Utheta = t / v;
		float theta = Mathf.Acos ( Utheta);
		float q = x / t;
		
		float Y1 = g * 0.5f * q * q + Mathf.Sin ( theta ) * v * q;
		float Y2 = g * 0.5f * q * q + Mathf.Sin ( - theta ) * v * q;
		float L1 = System.Math.Abs( h - Y1 );
		float L2 = System.Math.Abs( h - Y2 );
		
		// Keeps whichever sign of theta puts its computed height nearer to h.
		if (L2 < L1) 
		{
			theta = - theta;
		}
		
		return theta;
	}

	public bool SetTarget(Vector3 target, bool rotate, bool shelter, AI ai)
	{      
		// AI noise moves the aim point by up to accuracy_meters on each axis, drawn fresh on every
		// call.
		if (ai != null && ai.accuracy_meters > 0) 
		{
			target += new Vector3(( Random.value * 2 - 1) * ai.accuracy_meters,
                                           ( Random.value * 2 - 1) * ai.accuracy_meters,
				( Random.value * 2 - 1) * ai.accuracy_meters );
		}
		float theta = AimAt (transform.position + element.cannon_center, target, Physics.gravity.y,  projectile_speed, shelter); 
		
		if ( float.IsNaN (theta) ) 
		{
			return false;
		}

		if (rotate) 
        {
			float barrel_ai_additive = 0;
			float body_ai_additive = 0;
			if (ai != null && ai.accuracy_angle > 0)
			{
				barrel_ai_additive += ( Random.value * 2 - 1) * ai.accuracy_angle;
				body_ai_additive += ( Random.value * 2 - 1) * ai.accuracy_angle;
			}
			
			transform.LookAt(target);
			Vector3 bodyEulers = transform.rotation.eulerAngles;
			// Only the yaw from LookAt is kept; the pitch belongs to the barrel.
			transform.rotation = Quaternion.Euler(0, bodyEulers.y + body_ai_additive, 0);
			// Fire launches along the barrel's local up axis, so the barrel is tilted by 90
			// degrees minus the elevation converted to degrees.
			barrel.localRotation = Quaternion.Euler(90 - theta * Mathf.Rad2Deg + barrel_ai_additive, 0, 0);
		}

		return true;
	}
	
	public bool SetEnemyTarget(bool shelter, AI ai)
	{       
		if (target != null) 
		{
			Element.Type want = Element.Type.None;
			if ( game_logic.current_level != null )
			{
				switch (game_logic.current_level.win_condition)
				{
				case Rules.WinCondition.DestroyAllCannons:
					want = Element.Type.Cannon;
					break;
				case Rules.WinCondition.TreasureSafety:
					want = Element.Type.Treasure;
					break;
				}
			}
			List<Vector3> appropriateTargets = new List<Vector3>();
			
			Vector3 buildzoneCenter = target.buildzone.position;
			Vector3 buildzoneSize = target.buildzone.localScale;

			Vector3 a = buildzoneCenter - buildzoneSize / 2;
			Vector3 b = buildzoneCenter + buildzoneSize / 2;
			
			foreach(Block block in target.blocks.Values) 
			{
				if (!block.Alive())
				{
					continue;
				}

                if (want != Element.Type.None)
                {
                    if (block.original_element.element.type != want)
                    {
                        continue;
                    }
                }
				
				// Only live blocks strictly inside the enemy build zone are candidates.
				if (!MathDi.isPointInBox (block.transform.position, a, b)) 
				{
					continue;
				}
				
				appropriateTargets.Add (block.transform.position);
			}
			
			// Lower blocks come first; the random term, below one unit, shuffles blocks that are
			// within about a unit of each other in height.
			List<Vector3> orderTarget = appropriateTargets.OrderBy(x => x.y + Random.value).ToList() ;
			return TryTarget (orderTarget, shelter, ai);
		}
		return false;
	}

	private bool TryTarget(IEnumerable<Vector3> targets, bool shelter, AI ai)
	{
		foreach (Vector3 target in targets) 
		{
			if (SetTarget(target, true, shelter, ai)) {
				return true;
			}
		}
		return false;
	}
	
	public bool CanFire()
	{
		// A limit_shots of zero means unlimited shots; the count is kept on the player, so all of
		// that player's turrets share it.
		return alive
			&& game_logic.game_state == GameState.Action
				&& (last_fire + fire_delay < Time.realtimeSinceStartup) 
				&& (game_logic.current_level.limit_shots == 0 || player.shots_taken < game_logic.current_level.limit_shots);
	}
	
	public void Fire()
	{
		if ( CanFire() ) 
        {
			Transform projectile_instance = game_logic.InstantiateNetwork (projectile, projectile_respawn.position, Quaternion.identity) as Transform;
			projectile_instance.rigidbody.velocity = barrel.rotation * Vector3.up* projectile_speed;
			projectile_instance.GetComponent<BallScript>().game_logic = game_logic;
			last_fire = Time.realtimeSinceStartup;
			audio.PlayOneShot(fireSound, 1);

			player.shots_taken ++;
		}
	}

	[RPC]
	public void CannonDieRaw()
	{
		alive = false;
		rigidbody.constraints = RigidbodyConstraints.None;
	}

	public void CannonDie()
	{
		// Runs locally first and then on the other peers; the alive check in CheckDeath stops it
		// from being sent again.
		CannonDieRaw ();
        if (game_logic.isNetwork())
        {
            networkView.RPC("CannonDieRaw", uLink.RPCMode.Others);
        }
    }

	public bool CanBeControlled()
	{
		return this.alive && this.player != null && this.player.control == Player.Control.Human;
	}

	public bool Alive()
	{
		return this.alive;
	}

	public float getReloadStatus()
	{
		// Example: with a delay of 2 s and 0.5 s since the last shot, this gives 0.25; the result
		// is clamped to 0..1.
		float res = ( Time.realtimeSinceStartup - last_fire ) / fire_delay;
		res = Mathf.Min (res, 1);
        res = Mathf.Max(res, 0);
		return res;
	}

	private void CheckDeath()
	{
		if (alive) 
		{
			if (!health.Alive ()) 
            {
				CannonDie();
			}
		}
	}

	public float getHealth()
	{
		return health.getHealth ();
	}

	private void Update()
	{
		CheckDeath();
	}

	internal void SetConfig(float power, float delay)
	{
		max_projectile_speed = projectile_speed = power;
		fire_delay = delay;
	}
	internal void setSpeed(float speed)
	{
		// Example: a max of 40 and a fraction of 0.5 give 20; fractions above 1 stay at 40.
		projectile_speed = Mathf.Clamp (max_projectile_speed * speed, 0, max_projectile_speed);
	}

	internal float getSpeed ()
	{
		return projectile_speed / max_projectile_speed;
	}
}
