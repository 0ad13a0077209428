// One short test a job, driven through the host's scenes and commands.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Every test here begins with Play.Load. It gives the test a fresh folder and resets the static
/// Config and Engine state, so no scene, file or setting carries over from an earlier test.
/// </summary>
public class JobTests {
    [Fact]
    public void MainMenuOpensEachSceneAndQuits() {
        // MainMenu is loaded again before each click, because each click leaves the menu for
        // another scene.
        Play.Load("MainMenu");
        Play.Run("mouse Single Player");
        Assert.Equal("SingleplayerMenu", Engine.scene_name);
        Play.Load("MainMenu");
        Play.Run("mouse Multiplayer");
        Assert.Equal("MultiplayerMenu", Engine.scene_name);
        Play.Load("MainMenu");
        Play.Run("mouse Editor");
        // The Editor button loads the toon map, and the change kind recorded in Config is what
        // marks this load as an editor one.
        Assert.Equal("toon", Engine.scene_name);
        Assert.Equal(Config.ChangeLevelKind.Editor, Config.change_level_kind);
        Play.Load("MainMenu");
        Play.Run("mouse Quit");
        Assert.True(Engine.quit_requested);
        // Quit only raises a flag. The Quit object is still found afterwards, so its red color can
        // be checked.
        Assert.Equal(Color.red, GameObject.Find("Quit").renderer.material.color);
    }

    [Fact]
    public void SingleplayerMenuListsTheCampaignAndStartsALevel() {
        Play.Load("SingleplayerMenu");
        // A few frames let the menu list the campaign's levels, which come from the campaigns
        // folder copied into the game folder.
        Play.Run("frames 3");
        Assert.True(Play.Shows("Higher Than Them") && Play.Shows("Silence Their Guns") && Play.Shows("Keep the Treasure"));
        Play.Run("click Silence Their Guns", "frames 1");
        Assert.Equal("lanvavan", Engine.scene_name);
        // Silence Their Guns is the second level and is stored as 1, so the level number counts
        // from zero.
        Assert.Equal(1, Config.current_singleplayer_level);
        Assert.Equal("Silence Their Guns", Play.Logic.current_level.name);
    }

    [Fact]
    public void CampaignLevelIsWonThenTheNextIsLostAndRestarted() {
        Play.Load("SingleplayerMenu");
        Play.Run("frames 3", "click Higher Than Them", "frames 2");
        // The first campaign level opens with its description on screen and an Ok button that
        // closes it.
        Assert.True(Play.Shows("Build a tower higher than the computer's bastion. Press F1 when you are ready: the tallest live block after a minute of fire wins."));
        // fly up over the own build zone, look down and stack a column of blocks
        Play.Run("click Ok", "frames 3", "axis Mouse Y 3", "frames 1", "axis Mouse Y 0", "axis Vertical 1", "frames 50",
            "axis Vertical 0", "axis Mouse Y -9", "frames 1", "axis Mouse Y 0");
        // Five presses with no frames between them must each add a block. The count of five shows
        // that no press was refused.
        Play.Run("press Fire1", "press Fire1", "press Fire1", "press Fire1", "press Fire1");
        Assert.Equal(5, Play.Own.blocks.Count);
        // ToggleEditorMode starts the battle, and ten seconds later the computer's cannons have
        // bullets in the air.
        Play.Run("press ToggleEditorMode", "wait 10");
        Assert.Equal(GameState.Action, Play.Logic.game_state);
        Assert.NotEmpty(GameObject.FindGameObjectsWithTag("bullet"));
        // Another 51 seconds makes 61 in all (10 + 51), which passes the minute of fire, so the
        // match is over and the local player's column wins.
        Play.Run("wait 51");
        Assert.Equal(GameState.AfterMatch, Play.Logic.game_state);
        Assert.Same(Play.Logic.local_player, Play.Logic.winner);
        // Four seconds after the win, the next campaign level, lanvavan, is loaded.
        Play.Run("wait 4");
        Assert.Equal("lanvavan", Engine.scene_name);
        // no cannon of the player's own: lost as soon as the action starts, then the level restarts
        Play.Run("click Ok", "frames 3", "press ToggleEditorMode", "wait 4");
        // Battle starts right after the description closes, with nothing built, so the local
        // player loses within four seconds.
        Assert.Equal(GameState.AfterMatch, Play.Logic.game_state);
        Assert.Same(Play.Logic.remote_player, Play.Logic.winner);
        // The old GameLogic is kept to check that the restart builds a new one instead of reusing
        // it.
        GameLogic lost = Play.Logic;
        Play.Run("wait 4");
        Assert.Equal("lanvavan", Engine.scene_name);
        Assert.NotSame(lost, Play.Logic);
        // The level counter stays at 1, so the lost level is replayed, not skipped.
        Assert.Equal(1, Config.current_singleplayer_level);
    }

    [Fact]
    public void EditorPlacesErasesUndoesRedoesClearsSavesAndLoads() {
        Play.Load("MainMenu");
        // In the freshly opened editor, Fire1 places one block.
        Play.Run("mouse Editor", "frames 3", "press Fire1");
        Assert.Single(Play.Own.blocks);
        // the erase tool keeps the block it points at highlighted, frame after frame
        Play.Run("press Tool0", "frames 2");
        // Tool0 erases. After two frames, the block it points at must still have the highlight
        // color, so the highlight lasts from frame to frame.
        Assert.Equal(Style.COLOR_HIGHLIGHT, Play.Own.blocks.Values.Single().transform.renderer.material.color);
        Play.Run("press Fire1");
        Assert.Empty(Play.Own.blocks);
        Play.Run("press Undo");
        Assert.Single(Play.Own.blocks);
        Play.Run("press Redo");
        Assert.Empty(Play.Own.blocks);
        // Undo brings the erased block back, giving Clear something to remove.
        Play.Run("press Undo", "press Clear");
        Assert.Empty(Play.Own.blocks);
        // Undo after Clear restores the block before saving, so the saved level holds exactly one
        // block.
        Play.Run("press Undo", "press SaveScene");
        // The set command needs a control number, which Play.Control finds for the first text
        // field. The name typed there becomes mine.bst in the levels folder.
        Play.Run("set " + Play.Control("field") + " mine", "click Normalize coordinates", "click Save");
        Assert.True(File.Exists(Path.Combine("levels", "mine.bst")));
        // After Clear, loading mine.bst with Overwrite brings back the one saved block, and the
        // dialog closes, leaving GUI_State.None.
        Play.Run("press Clear", "press LoadScene", "click mine.bst", "click Overwrite", "click Load");
        Assert.Single(Play.Own.blocks);
        Assert.Equal(GUI_State.None, Play.Logic.gui_state);
    }

    [Fact]
    public void HumanCannonTurnsFiresAndIsTakenAgainAfterARestart() {
        Play.Load("MainMenu");
        // Tool5 places the block that is later manned and checked for a Barrel/Camera child.
        // ToggleEditorMode then starts the battle.
        Play.Run("mouse Editor", "frames 3", "press Tool5", "press Fire1", "press ToggleEditorMode", "frames 3");
        Assert.Equal(GameState.Action, Play.Logic.game_state);
        Transform first = Play.Own.blocks.Values.Single().transform;
        // Mouse X turns the manned cannon, not the character
        Play.Run("press NextCannon", "axis Mouse X 1", "frames 1", "axis Mouse X 0");
        // One frame of Mouse X at 1 turns the manned cannon by 15 degrees, the sensitivity
        // Play.Load sets. The character's heading stays at 0.
        Assert.Equal(15f, first.rotation.eulerAngles.y, 3);
        Assert.Equal(0f, ((Component)Object.FindObjectOfType(typeof(EditorCharacterController))).transform.rotation.eulerAngles.y, 3);
        Play.Run("press Fire1");
        // One Fire1 while manning fires exactly one bullet.
        Assert.Single(GameObject.FindGameObjectsWithTag("bullet"));
        // Restart in the in-game menu: the editor keeps its tool and its blocks stand still
        Play.Run("press escape", "press escape", "click Restart", "press Fire1", "frames 10");
        // Ten frames after the restart, the first block is still at height 2.5. The Fire1 after
        // Restart adds a second block because the tool is kept.
        Assert.Equal(2.5f, first.position.y, 3);
        Transform second = Play.Own.blocks.Values.Last().transform;
        Assert.NotSame(first, second);
        // the cannon placed since is taken in the next battle
        Play.Run("press ToggleEditorMode", "frames 3", "press NextCannon", "press NextCannon");
        // After two NextCannon presses, the barrel camera of the cannon placed after the restart
        // is the one enabled.
        Assert.True(second.Find("Barrel/Camera").camera.enabled);
    }

    [Fact]
    public void InGameMenuChangesSensitivityAndRestarts() {
        Play.Load("toon");
        Play.Run("frames 3", "press escape");
        Assert.Equal(GUI_State.Menu, Play.Logic.gui_state);
        Play.Run("click Settings", "frames 1");
        // The slider's number comes from Play.Control. Setting it to 30 must reach Config and
        // every MouseLook under the character at once, not only at the next load.
        Play.Run("set " + Play.Control("slider") + " 30", "frames 1");
        Assert.Equal(30f, Config.MouseSensetivity);
        Assert.All(((Component)Object.FindObjectOfType(typeof(EditorCharacterController))).GetComponentsInChildren<MouseLook>(),
            look => Assert.Equal(30f, look.sensitivityX));
        GameLogic before = Play.Logic;
        // Close leaves the settings, escape reopens the menu, and Restart reloads toon with a new
        // GameLogic.
        Play.Run("click Close", "press escape", "click Restart", "frames 1");
        Assert.NotSame(before, Play.Logic);
        Assert.Equal("toon", Engine.scene_name);
    }

    [Fact]
    public void MapPlayedStraightEndsOnTheFinalScreenAfterAWin() {
        Play.Load("toon");
        Play.Run("frames 3");
        // Two 1x1 blocks stacked at z -8 sit in the own build zone, and a one-second action limit
        // ends the match quickly.
        Play.Own.CreateElement(new OrientedElement(Play.Logic.elements[0], new Vector3(0, 0, -8), Quaternion.identity));
        Play.Own.CreateElement(new OrientedElement(Play.Logic.elements[0], new Vector3(0, 1, -8), Quaternion.identity));
        Play.Logic.current_level.action_time_limit = 1;
        // with no cannon of one's own, NextCannon keeps the character
        Assert.DoesNotContain("Exception", Play.Run("press ToggleEditorMode", "press NextCannon"));
        // Three seconds is past the one-second limit, and the two-block stack beats the computer's
        // tower.
        Play.Run("wait 3");
        Assert.Same(Play.Logic.local_player, Play.Logic.winner);
        Play.Run("wait 4");
        // The map was loaded directly, with no campaign set, so a win ends on FinalScreen instead
        // of a next level.
        Assert.Equal("FinalScreen", Engine.scene_name);
    }

    [Fact]
    public void MultiplayerSetupChangesTheLevelTheServerSends() {
        Play.Load("MultiplayerMenu");
        // The rules dialog sets DestroyAllCannons on the level the server will send.
        Play.Run("click Create Server", "click lanvavan", "click Setup Rules", "click DestroyAllCannons", "click Close");
        // Platform field 1 is set to 13, and the level stores it as the even 14.
        Play.Run("click Setup Platform", "set 1 13", "click Close");
        // a field cleared to type a new number keeps the old one meanwhile
        int port = Play.Control("field");
        // A set with no value empties the port field, and nothing the run prints may contain an
        // exception while it is empty.
        Assert.DoesNotContain("Exception", Play.Run("set " + port));
        Play.Run("set " + port + " 7321", "click Start Server");
        // The finally disconnects even when an assertion fails, so the server does not stay up
        // into the next test.
        try {
            Level level = Config.multiplayer_level;
            Assert.Equal(Rules.WinCondition.DestroyAllCannons, level.win_condition);
            Assert.Equal("lanvavan", level.map.scene);
            Assert.Equal(14f, level.platform_size.x);
            Assert.Equal(uLink.NetworkPeerType.Server, uLink.Network.peerType);
        } finally {
            uLink.Network.Disconnect();
        }
    }
}
