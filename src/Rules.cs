/*
 * Decides a match by the level's win condition: each player's score is its tower height, or its live
 * cannons or treasures. The match is decided after it, or during Action as soon as a counted side has
 * none left; the single best score wins and a shared best is a draw.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Rules {
    public enum WinCondition {
        HigestTower,
        DestroyAllCannons,
        TreasureSafety,
    }

    public enum WinState {
        None,
        Win,
        Lose,
        Draw,
    }

    public static void CheckWin(Level level, GameLogic game_logic, out Dictionary<string, WinState> states, out Dictionary<string, string> comments, out bool state_found) {
        states = new Dictionary<string, WinState>();
        comments = new Dictionary<string, string>();
        Dictionary<string, float> scores = new Dictionary<string, float>();

        foreach (Player player in game_logic.players.Values) {
            string comment;
            scores[player.name] = Score(level, game_logic.bastions[player.name], out comment);
            comments[player.name] = comment;
        }

        state_found = false;
        if (level != null) {
            bool counted = level.win_condition != WinCondition.HigestTower;
            state_found = game_logic.game_state == GameState.AfterMatch ||
                (game_logic.game_state == GameState.Action && counted && scores.Values.Any(score => score == 0));
        }

        float best = scores.Count > 0 ? scores.Values.Max() : 0;
        // heights come from turned positions, so a tie is taken within MathDi's margin
        bool draw = scores.Values.Count(score => Same(score, best)) > 1;
        foreach (var pair in scores) {
            if (!state_found) {
                states[pair.Key] = WinState.None;
            } else if (draw) {
                states[pair.Key] = WinState.Draw;
            } else {
                states[pair.Key] = Same(pair.Value, best) ? WinState.Win : WinState.Lose;
            }
        }
    }

    static bool Same(float a, float b) {
        return a == b || MathDi.Equals(a, b);
    }

    static float Score(Level level, Bastion bastion, out string comment) {
        comment = string.Empty;
        if (level == null) {
            return 0;
        }
        int block_count, joint_count, treasure_count, cannon_count;
        bastion.getStatistics(out block_count, out joint_count, out treasure_count, out cannon_count);
        switch (level.win_condition) {
            case WinCondition.DestroyAllCannons:
                comment = "cannons " + cannon_count;
                return cannon_count;
            case WinCondition.TreasureSafety:
                comment = "treasures " + treasure_count;
                return treasure_count;
            default:
                float height = bastion.GetHigestBlock();
                comment = string.Format("height {0:0.#}", height);
                return height;
        }
    }

    public static string GetWinState(WinState state) {
        switch (state) {
            case WinState.Win:
                return "wins";
            case WinState.Lose:
                return "loses";
            case WinState.Draw:
                return "draw";
            default:
                return string.Empty;
        }
    }
}
