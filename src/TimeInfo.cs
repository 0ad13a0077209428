/*
 * Notes when each game state began. Real time is used, since the time scale is 0 in Loading and
 * AfterMatch, where the after-match delay must still run out.
 */
using System.Collections.Generic;
using UnityEngine;

public class TimeInfo {
    private Dictionary<GameState, float> start_times = new Dictionary<GameState, float>();

    public void Start(GameState state) {
        start_times[state] = Time.realtimeSinceStartup;
    }

    public float getTime(GameState state) {
        float start;
        return start_times.TryGetValue(state, out start) ? Time.realtimeSinceStartup - start : 0;
    }

    /// <summary>
    /// A negative limit is no limit; a limit of 0 is reached at once.
    /// </summary>
    public bool checkLimit(GameState state, float limit) {
        return limit >= 0 && getTime(state) >= limit;
    }
}
