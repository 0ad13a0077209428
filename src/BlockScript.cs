/*
 * Links a scene object to its block and element data: it sends block creation and deletion to
 * other peers by RPC, plays element-specific collision sounds and switches the body between
 * simulated, hidden and restored states.
 */
using UnityEngine;

public class BlockScript : uLink.MonoBehaviour {
	internal OrientedElement oelement;
	internal Bastion bastion;
	internal Block block;
	
	private GameLogic game_logic;
	
	void Awake() {
		game_logic = (GameLogic) FindObjectOfType(typeof(GameLogic));
		
	}
	
	/// <summary>
	/// The children's rigidbodies become kinematic and their colliders are destroyed, so the object
	/// stays visible but no longer takes part in physics.
	/// </summary>
	internal void DisablePhysics() {
		// semi-destroy
		foreach (Rigidbody r in GetComponentsInChildren<Rigidbody>()) {
			r.isKinematic = true;
		}
		foreach (Collider r in GetComponentsInChildren<Collider>()) {
			Destroy(r);
		}
	}
	
	public void SetSimulation(bool enabled) {
		if (enabled) {
			rigidbody.isKinematic = false;
			rigidbody.WakeUp();
		} else {
			rigidbody.isKinematic = true;
		}
	}
	
	public void DeleteBlock() {
		// The block's transform reference is cleared before the object is destroyed, so the block
		// record no longer points at it.
		block.transform = null;
		game_logic.DestroyNetwork(gameObject);
	}
	
	internal void CreateBlockNetwork(bool instant) {
		// Peers receive names and an id rather than object references, and rebuild the block from
		// their own element table and bastion dictionary.
		networkView.RPC("CreateBlockRPC", uLink.RPCMode.Others,
			bastion.player.name, oelement.element.name, oelement.position, oelement.rotation, instant, block.id);
	}
	
	[RPC]
	private void CreateBlockRPC(string player, Element.Name element,
					  Vector3 position, Quaternion rotation, bool instant, int block_id) {
		Element e = game_logic.elements_by_name[element];
		OrientedElement oe = new OrientedElement(e, position, rotation);
		game_logic.bastions[player].CreateElementForcedBlock(oe, instant, transform, block_id);
	}
	
	internal void DeleteBlockNetwork(int block_id) {
		networkView.RPC("DeleteBlockRPC", uLink.RPCMode.Others, bastion.player.name, block_id);
	}
	
	[RPC]
	private void DeleteBlockRPC(string player, int block_id) {
		game_logic.bastions[player].DeleteBlockById(block_id);
	}
	
	void OnCollisionEnter(Collision collision) {
		int contacts = collision.contacts.Length;
		float impact = collision.impactForceSum.magnitude / contacts;

		if (impact > 0.1) {
			audio.PlayOneShot(oelement.element.config.collisionSound, impact/10.0f);
		}
	}
	
	public void Restore() {
		rigidbody.isKinematic = false;
		if (renderer != null) {
			renderer.enabled = true;
		}
		if (collider != null) {
			collider.enabled = true;
		}
		Health b = GetComponent<Health>();
		if (b != null) {
			b.Restore();
		}
		ColorScript c = GetComponent<ColorScript>();
		if (c != null) {
			c.RestoreColor();
		}
		block.alive = true;
	}
	
	/// <summary>
	/// Die hides and freezes the block without destroying it; Restore undoes each step and also
	/// resets health and color.
	/// </summary>
	internal void Die() {
		renderer.enabled = false;
		collider.enabled = false;
		rigidbody.isKinematic = true;
		block.alive = false;
	}
}
