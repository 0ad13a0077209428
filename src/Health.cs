/*
 * Tracks health from collisions: each hard enough impact during the Action state lowers health,
 * recolors the object by the fraction left and kills it at zero. Death runs locally and, in a
 * network game, is repeated on other peers through the DieRaw RPC.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(ColorScript))]
public class Health : uLink.MonoBehaviour {
    private int current_health;
    private bool alive;
    
    internal GameLogic game_logic;
	private BlockScript block;
	
    public float min_magnitude = 4.0f;
    public int max_health = 100;
    public float damage = 1f;
    public bool destroy_after_death = true;
    public bool explosive = true;

	void Start () {	
		current_health = max_health;
		alive = true;
		
		// A game_logic assigned before Start is kept; otherwise the scene's GameLogic is looked
		// up.
		if (game_logic == null) {
			game_logic = (GameLogic) FindObjectOfType(typeof(GameLogic));
		}
		block = GetComponent<BlockScript>();
	}
	
	[RPC]
	public void DieRaw() {
        if (block != null) {
			audio.PlayOneShot(block.oelement.element.config.destroySound);
		}
		// With destroy_after_death the object explodes if it has a Detonator and its block hides
		// itself; otherwise it stays in place, tinted with the dead color.
		if (destroy_after_death) {
			Detonator d = GetComponent<Detonator>();
			if (d != null) { d.Explode(); }
			if (block != null) { block.Die(); }
		} else {
			GetComponent<ColorScript>().SetColor(Style.COLOR_DEAD);
		}
		alive = false;
	}
	
	public void Die() {
		DieRaw();
		if (game_logic.isNetwork()) {
			networkView.RPC("DieRaw", uLink.RPCMode.Others);
		}
	}
	
	public bool Alive() {
		return alive;
	}
	
	public float getHealth() {
		// A hit can push health below zero, and the clamp makes a health of -20 out of 100 report
		// 0 and 0 percent.
		return Math.Max(0, current_health);
	}
	
	public float getHealthPercent() {
		return getHealth() / max_health;
	}
	
	void OnCollisionEnter(Collision collision) {
		int contacts = collision.contacts.Length;
		float impact = collision.impactForceSum.magnitude / contacts;
		
		if (alive && game_logic.game_state == GameState.Action && impact > min_magnitude) {
			// With damage 1, an averaged impact of 10.4 removes 10 points; impacts at or below
			// min_magnitude do nothing.
			current_health -= Mathf.RoundToInt(impact * damage);
			UpdateColors();
			CheckDeath();
		}
	}
	private void UpdateColors() {
		GetComponent<ColorScript>().SetColor(Style.getHealthColor(((float) current_health) / max_health));
	}
	private void CheckDeath() {
		if (alive && game_logic.game_state == GameState.Action && current_health <= 0) {
			Die();
		}
	}
	/**
	 * Sets the health properties of the block. Used at factory when the first block is created.
	 * This method should not change the color, since the block may be created during different
	 * game states.
	 */
	internal void setHealth(int health, float damage, bool destroy, float min_magnitude) {
        // Current and max health both take the new value, so the block starts at full health.
        current_health = max_health = health;
        this.damage = damage;
        destroy_after_death = destroy;
        this.min_magnitude = min_magnitude;
	}
	
	internal void Restore() {
		current_health = max_health;
	}
}
