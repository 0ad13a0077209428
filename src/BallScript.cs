/*
 * Gives each ball a lifetime and impact sounds: Start records its real-time birth moment, and
 * Update removes it over the network once it has lived long enough during the Action state.
 */
using UnityEngine;

public class BallScript : MonoBehaviour {
    private const float NORMAL_TIME = 30.0f;
    private const float FADE_TIME = 0.0f;

    public AudioClip collisionSound;
    public AudioClip collisionBallSound;
    private float born_time;
    private Vector3 original_scale;
    private float original_mass;
    
    internal GameLogic game_logic;

    void Start() {
        born_time = Time.realtimeSinceStartup;
        original_scale = transform.localScale;
        original_mass = rigidbody.mass;
    }

    void Update() {
        if (game_logic == null) { return; }
        if (game_logic.game_state == GameState.Action) {
            // The 30-second limit uses real time, so it keeps running whatever the time scale is;
            // a ball born at 12.0 s is removed on the first Action frame after 42.0 s.
            if (born_time + NORMAL_TIME < Time.realtimeSinceStartup) {
                game_logic.DestroyNetwork(gameObject);
            } else if (born_time + NORMAL_TIME < Time.realtimeSinceStartup) {
                float k = (Time.realtimeSinceStartup - born_time - NORMAL_TIME) / FADE_TIME;
                transform.localScale = original_scale * (1-k);
                rigidbody.mass = original_mass * (1-k);
            }
        }
    }

    void OnCollisionEnter(Collision collision) {
        int contacts = collision.contacts.Length;
        // The summed impact force is averaged over the contact points, and the volume is
        // impact/10, so an impact of 5 plays at half volume.
        float impact = collision.impactForceSum.magnitude / contacts;

        if (impact > 0.1) {
            AudioClip clip = (collision.contacts[0].otherCollider.tag == "bullet") ? collisionBallSound : collisionSound;
            audio.PlayOneShot(clip, impact/10.0f);
        }
    }
}
