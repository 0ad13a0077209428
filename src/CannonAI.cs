/*
 * Runs an endless coroutine for a computer-controlled turret, started once when the game reaches
 * Action. Whenever the turret can fire, it waits a random time up to the AI's fire_delay, picks a
 * high or flat arc by the AI's fire_shelter chance, and fires only if a reachable enemy block is
 * found.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class CannonAI : MonoBehaviour
{
	private Cannon cannon;
	bool processing;

	private void Start () 
	{
		cannon = GetComponent<Cannon>();
	}
	private IEnumerator ProcessAI()
	{
		processing = true;
		while (true) 
		{
			if (cannon.CanFire())
			{
				float delay = Random.Range(0, cannon.player.ai.fire_delay);
                yield return new WaitForSeconds(delay);
				bool shelter = Random.value < cannon.player.ai.fire_shelter;
				if (cannon.SetEnemyTarget(shelter, cannon.player.ai))
				{
					cannon.Fire();
				}
			}
			yield return new WaitForEndOfFrame();
		}
	}
	private void Update()
	{
		if (cannon == null) 
		{
			return;
		}
		if (cannon.player == null)
		{
			return;
		}
		if (cannon.game_logic != null && cannon.game_logic.game_state == GameState.Action && cannon.player.control == Player.Control.AI) 
		{
			if (!processing)
			{
				StartCoroutine("ProcessAI");
			}
		}

	}
}
