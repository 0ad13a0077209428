/*
 * Inspector-tunable fire strength and next color for a player.
 */
using UnityEngine;

public class PlayerFire : MonoBehaviour {

	public float fireStrength = 5F;
	public Color nextColor = Color.red;
}
