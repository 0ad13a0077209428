/*
 * A treasure explodes and dies when the total impact of a collision during the Action state is
 * above 1, and it dies the same way on peers.
 */
using UnityEngine;
using System;

public class TreasureScript : uLink.MonoBehaviour {
	public Transform particles;
	internal Bastion bastion;
    internal GameLogic game_logic;    
    internal BlockScript block;
	
	private bool alive = true;

	void Awake() {
    	game_logic = (GameLogic) FindObjectOfType(typeof(GameLogic));
	}
	
	[RPC]
	private void DieRaw() {
		// The alive flag makes the explosion run only once, even if both a collision and an RPC
		// arrive.
		if (!alive) {
			return;
		}
		alive = false;
		// explode
		Transform explosion = (Transform) Instantiate(particles, transform.position, Quaternion.identity);
		explosion.particleEmitter.worldVelocity = rigidbody.velocity;
		explosion.GetComponent<ParticleAnimator>().force = Physics.gravity;
		// The particles are advanced one second at once and emission then stops, so a single burst
		// keeps the treasure's velocity and falls under gravity.
		explosion.particleEmitter.Simulate(1.0f);
		explosion.particleEmitter.emit = false;
		block.Die();
	}

	private void Die() {
		DieRaw();
		if (game_logic.isNetwork()) {
			networkView.RPC("DieRaw", uLink.RPCMode.Others);
		}
	}
	
	void OnCollisionEnter(Collision collision) {
		if (game_logic.game_state == GameState.Action) {
			if (collision.impactForceSum.magnitude > 1.0) {
				Die();
			}
		}
	}
	
	void Update() {
	}
}
