// The rules, branches and error paths the jobs rest on, through the game's own classes.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class RuleTests {
    /// <summary>
    /// First throws when no element has the name, so an unknown name fails the test at once.
    /// </summary>
    static Element Get(Element.Name name) { return Config.getElements().First(e => e.name == name); }

    static OrientedElement At(Element.Name name, float x, float y, float z) {
        return new OrientedElement(Get(name), new Vector3(x, y, z), Quaternion.identity);
    }

    // The editor on the toon map: the own build zone spans x -7..7, y 0..10, z -12..-4.
    static Bastion Editor() {
        Play.Load("MainMenu");
        Play.Run("mouse Editor", "frames 3");
        return Play.Own;
    }

    [Fact]
    public void MathDiTellsCrossingTouchingInsideAndCommonSides() {
        // Shared length counts as crossing. Meeting only at the endpoint 1 does not, though it
        // does count as touching.
        Assert.True(MathDi.isLineCrossing(0, 1, 0, 1));
        Assert.False(MathDi.isLineCrossing(0, 1, 1, 2));
        Assert.True(MathDi.isLineTouching(0, 1, 1, 2));
        Quaternion q = Quaternion.identity;
        // Unit boxes 0.5 apart overlap. At 1 apart they only meet at a face, which does not count
        // as crossing.
        Assert.True(MathDi.isBoxesCrossing(Vector3.zero, Vector3.one, q, new Vector3(0.5f, 0, 0), Vector3.one, q));
        Assert.False(MathDi.isBoxesCrossing(Vector3.zero, Vector3.one, q, new Vector3(1, 0, 0), Vector3.one, q));
        // a 2x1 turned a quarter about y spans z, not x
        Assert.False(MathDi.isBoxesCrossing(Vector3.zero, new Vector3(2, 1, 1), Quaternion.Euler(0, 90, 0), new Vector3(1, 0, 0), Vector3.one, q));
        // A shared face is a common side. Shifted diagonally by (1, 1, 0), the boxes share only an
        // edge.
        Assert.True(MathDi.hasCommonSide(Vector3.zero, Vector3.one, q, new Vector3(1, 0, 0), Vector3.one, q));
        Assert.False(MathDi.hasCommonSide(Vector3.zero, Vector3.one, q, new Vector3(1, 1, 0), Vector3.one, q));
        // A unit box centred at 1.5 ends at 2, the wall of a 4-wide box around 0, and still counts
        // as inside. At 1.6 it sticks out by 0.1.
        Assert.True(MathDi.isBoxInside(Vector3.zero, new Vector3(4, 4, 4), q, new Vector3(1.5f, 0, 0), Vector3.one, q));
        Assert.False(MathDi.isBoxInside(Vector3.zero, new Vector3(4, 4, 4), q, new Vector3(1.6f, 0, 0), Vector3.one, q));
        Assert.False(MathDi.isPointInBox(new Vector3(1, 0.5f, 0.5f), Vector3.zero, Vector3.one));
        // Each coordinate snaps down to the grid: 2.7 becomes 2 and -0.3 becomes -1.
        Assert.Equal(new Vector3(2, -1, 0), MathDi.NormVector(new Vector3(2.7f, -0.3f, 0), Vector3.one));
    }

    [Fact]
    public void BastionRefusesBadPlacesCountsBlocksAndRefunds() {
        Bastion bastion = Editor();
        Bastion.PlaceErorCode error;
        // The origin is outside the own build zone, whose z runs from -12 to -4.
        Assert.False(bastion.canPlaceCube(At(Element.Name._1x1, 0, 0, 0), out error));
        Assert.Equal(Bastion.PlaceErorCode.OutsideBuildzone, error);
        // With a 1x1 priced at 5 and 20 money, the first placement leaves 15.
        bastion.element_price = new ElementDict(new Dictionary<Element.Name, int> { { Element.Name._1x1, 5 } });
        bastion.player.money = 20;
        Block block = bastion.CreateElement(At(Element.Name._1x1, 0, 0, -8));
        Assert.Equal(15, bastion.player.money);
        // A second block on the same spot is refused with null, and nothing is charged, since
        // money is still 15 later.
        Assert.Null(bastion.CreateElement(At(Element.Name._1x1, 0, 0, -8)));
        // Half a unit over overlaps the first block, while a whole unit over only touches it and
        // may be placed.
        Assert.False(bastion.canPlaceCube(At(Element.Name._1x1, 0.5f, 0, -8), out error));
        Assert.Equal(Bastion.PlaceErorCode.CrossingBlock, error);
        Assert.True(bastion.canPlaceCube(At(Element.Name._1x1, 1, 0, -8), out error));
        // Each neighbour shares one face with the block, one along x and one along z.
        Assert.Equal(1, bastion.getCommonSideCount(At(Element.Name._1x1, 1, 0, -8)));
        Assert.Equal(1, bastion.getCommonSideCount(At(Element.Name._1x1, 0, 0, -9)));
        // A forced block with true is neither charged nor counted: money stays 15 and the count
        // stays at 1, from the first block.
        Block instant = bastion.CreateElementForced(At(Element.Name._1x1, 3, 0, -8), true);
        Assert.Equal(1, bastion.used_elements.Get(Element.Name._1x1));
        Assert.Equal(15, bastion.player.money);
        // Deleting the paid block gives back its 5 and takes it off the count.
        bastion.DeleteBlockRaw(block, null);
        Assert.Equal(20, bastion.player.money);
        Assert.Equal(0, bastion.used_elements.Get(Element.Name._1x1));
        // Clear refunds and uncounts as erasing does
        bastion.CreateElement(At(Element.Name._1x1, 0, 0, -8));
        bastion.Clear(null, false);
        Assert.Equal(20, bastion.player.money);
        Assert.Equal(0, bastion.used_elements.Get(Element.Name._1x1));
        // Deleting the instant block gives nothing back.
        bastion.DeleteBlockRaw(instant, null);
        Assert.Equal(20, bastion.player.money);
        // an instant block was never counted, so deleting it leaves the count alone
        Assert.Equal(0, bastion.used_elements.Get(Element.Name._1x1));
        Assert.Empty(bastion.blocks);
    }

    [Fact]
    public void UndoManagerUndoesAndRedoesPlacementsAndDeletions() {
        Bastion bastion = Editor();
        // Each NewCommand opens a step. A placement made directly on the bastion is recorded with
        // AddElement, while DeleteBlock records itself through the manager passed in.
        var undo = new UndoManager(bastion);
        undo.NewCommand();
        OrientedElement oe = At(Element.Name._1x1, 0, 0, -8);
        Block block = bastion.CreateElement(oe);
        undo.AddElement(oe);
        undo.NewCommand();
        bastion.DeleteBlock(block, undo);
        Assert.Empty(bastion.blocks);
        // The first Undo restores the deleted block, and the second takes back its placement.
        undo.Undo();
        Assert.Single(bastion.blocks);
        undo.Undo();
        Assert.Empty(bastion.blocks);
        undo.Redo();
        Assert.Single(bastion.blocks);
        // Opening a new command drops the deletion still waiting to be redone, so this Redo
        // changes nothing.
        undo.NewCommand();
        undo.Redo();
        Assert.Single(bastion.blocks);
        // undoing a 2x1 placed beside the 1x1 takes back the 2x1
        OrientedElement wide = At(Element.Name._2x1, 1, 0, -8);
        undo.NewCommand();
        bastion.CreateElement(wide);
        undo.AddElement(wide);
        undo.Undo();
        // Only the last step, the 2x1, is taken back, leaving the earlier 1x1.
        Assert.Equal(Element.Name._1x1, bastion.blocks.Values.Single().original_element.element.name);
    }

    [Fact]
    public void EditorRecordsOnlyWhatItPlacesAndBuysNoUnpricedElement() {
        Bastion bastion = Editor();
        // One block is placed by hand, then written to raw.bst with coordinates kept as they are.
        Play.Run("press Fire1");
        var scene = new Scene();
        scene.SetCubes(bastion.blocks, false);
        scene.CreateXML(Path.Combine("levels", "raw.bst"));
        // loaded onto the places it already holds, nothing is added, so Undo deletes nothing
        Play.Run("press LoadScene", "click raw.bst", "click Add with offset", "click Load", "press Undo");
        Assert.Single(bastion.blocks);
        // Only the 1x1 has a price, so Tool2's element buys nothing and the OutOfMoney message
        // appears.
        bastion.element_price = new ElementDict(new Dictionary<Element.Name, int> { { Element.Name._1x1, 5 } });
        bastion.player.money = 100;
        Play.Run("press Tool2", "press Fire1", "frames 1");
        Assert.Single(bastion.blocks);
        Assert.True(Play.Shows("OutOfMoney"));
    }

    [Fact]
    public void SceneNormalisesCoordinatesAndRoundTripsThroughXml() {
        var blocks = new Dictionary<int, Block>();
        var first = new Block() { original_element = At(Element.Name._1x1, 0, 1.5f, 0) };
        var second = new Block() { original_element = new OrientedElement(Get(Element.Name.Cannon_1x1), new Vector3(4, 2, 6), Quaternion.Euler(0, 90, 0)) };
        blocks.Add(first.id, first);
        blocks.Add(second.id, second);
        var scene = new Scene();
        // With normalising on, (0, 1.5, 0) and (4, 2, 6) become (-2, 0.5, -3) and (2, 1, 3). Both
        // blocks move by the same amount, x and z are centred on 0, and y is lowered by 1.
        scene.SetCubes(blocks, true);
        Assert.Equal(new Vector3(-2, 0.5f, -3), scene.cubes[0].pos);
        Assert.Equal(new Vector3(2, 1, 3), scene.cubes[1].pos);
        string file = Path.Combine(Play.Folder(), "round.bst");
        scene.CreateXML(file);
        // getCubes turns each stored element name back into an Element through the dictionary
        // given.
        List<Block> back = Scene.ReadXML(File.ReadAllText(file)).getCubes(Config.getElements().ToDictionary(e => e.name));
        Assert.Equal(Element.Name.Cannon_1x1, back[1].original_element.element.name);
        Assert.Equal(new Vector3(2, 1, 3), back[1].original_element.position);
        // Rotations are compared by where they send forward, so equal turns stored in different
        // forms still match.
        Assert.True(MathDi.Equals(Quaternion.Euler(0, 90, 0) * Vector3.forward, back[1].original_element.rotation * Vector3.forward));
        // With an empty dictionary, the name cannot be resolved and getCubes throws.
        Assert.Throws<System.ArgumentException>(() => new Scene() { cubes = new[] { new Scene.Cube() { el = "Nothing" } } }.getCubes(new Dictionary<Element.Name, Element>()));
    }

    [Fact]
    public void LevelFixClampsRoundsToEvenAndRejectsAnUnknownMap() {
        var level = new Level() { map_name = MapName.Toon, configurable = true, platform_size = new Vector2(13.4f, 500), platform_distance = 1 };
        // Width 13.4 becomes the even 14, depth 500 is held to 100, distance 1 becomes 2, and the
        // element limit gets a dictionary.
        level.Fix();
        Assert.Equal(14f, level.platform_size.x);
        Assert.Equal(100f, level.platform_size.y);
        Assert.Equal(2f, level.platform_distance);
        Assert.NotNull(level.element_limit.elements);
        var fixed_map = new Level() { map_name = MapName.Lanvavan, configurable = true, platform_size = new Vector2(13.4f, 500) };
        // On lanvavan, Fix turns configurable off and leaves the sizes alone, the 500 included.
        fixed_map.Fix();
        Assert.False(fixed_map.configurable);
        Assert.Equal(500f, fixed_map.platform_size.y);
        // Map number 7 has no entry, so Fix throws KeyNotFoundException.
        Assert.Throws<KeyNotFoundException>(() => new Level() { map_name = (MapName)7 }.Fix());
    }

    static Dictionary<string, Rules.WinState> Check(Level level, GameState state, out Dictionary<string, string> comments, out bool found) {
        GameLogic logic = Play.Logic;
        // The shared GameLogic's state is set before Rules is asked, because the outcome depends
        // on it.
        logic.game_state = state;
        Dictionary<string, Rules.WinState> states;
        Rules.CheckWin(level, logic, out states, out comments, out found);
        return states;
    }

    [Fact]
    public void RulesDecideEachWinConditionAndTheDraw() {
        // the default single-player level: the computer's bastion holds two cannons and a treasure
        Play.Load("toon");
        Play.Run("frames 3");
        Dictionary<string, string> comments;
        bool found;
        var states = Check(new Level() { win_condition = Rules.WinCondition.HigestTower }, GameState.Action, out comments, out found);
        // In Action, the highest tower decides nothing yet.
        Assert.False(found);
        Assert.Equal(Rules.WinState.None, states["Computer"]);
        states = Check(new Level() { win_condition = Rules.WinCondition.HigestTower }, GameState.AfterMatch, out comments, out found);
        Assert.True(found);
        Assert.Equal(Rules.WinState.Win, states["Computer"]);
        Assert.Equal(Rules.WinState.Lose, states["Human player"]);
        // The computer's tower, 0.5 high, beats the human's empty bastion.
        Assert.Equal("height 0.5", comments["Computer"]);
        // DestroyAllCannons decides during Action already: the computer keeps its 2 cannons and
        // the human has none.
        states = Check(new Level() { win_condition = Rules.WinCondition.DestroyAllCannons }, GameState.Action, out comments, out found);
        Assert.True(found);
        Assert.Equal(Rules.WinState.Win, states["Computer"]);
        Assert.Equal("cannons 2", comments["Computer"]);
        states = Check(new Level() { win_condition = Rules.WinCondition.TreasureSafety }, GameState.Action, out comments, out found);
        Assert.True(found);
        Assert.Equal("treasures 1", comments["Computer"]);
        // A null level decides nothing.
        Check(null, GameState.AfterMatch, out comments, out found);
        Assert.False(found);
        // One 1x1 on the human side matches the computer's height, so every player draws.
        Play.Own.CreateElement(At(Element.Name._1x1, 0, 0, -8));
        Play.Run("frames 1");
        states = Check(new Level() { win_condition = Rules.WinCondition.HigestTower }, GameState.AfterMatch, out comments, out found);
        Assert.All(states.Values, s => Assert.Equal(Rules.WinState.Draw, s));
        Assert.Equal("draw", Rules.GetWinState(Rules.WinState.Draw));
        Assert.Equal("", Rules.GetWinState(Rules.WinState.None));
    }

    [Fact]
    public void TimeInfoLimitsNegativeIsNoneAndZeroIsAtOnce() {
        Play.Load("MainMenu");
        var time = new TimeInfo();
        time.Start(GameState.Editor);
        // A limit of 0 is reached at once and a limit of 1 not yet. After 1.1 seconds the limit of
        // 1 is reached, and a negative limit never is.
        Assert.True(time.checkLimit(GameState.Editor, 0));
        Assert.False(time.checkLimit(GameState.Editor, 1));
        Play.Run("wait 1.1");
        Assert.True(time.checkLimit(GameState.Editor, 1));
        Assert.False(time.checkLimit(GameState.Editor, -1));
    }

    [Fact]
    public void CannonAimsAtAReachableTargetOnly() {
        Bastion bastion = Editor();
        // The cannon stands at z -8, and a frame lets it set up before it aims.
        Cannon cannon = bastion.CreateElement(At(Element.Name.Cannon_1x1, 0, 0, -8)).transform.GetComponent<Cannon>();
        Play.Run("frames 1");
        // The target is 18 units ahead, at z 10.
        Assert.True(cannon.SetTarget(new Vector3(0, 0.5f, 10), true, false, null));
        // the barrel fires along its up axis: up and forward
        Vector3 direct = cannon.barrel.rotation * Vector3.up;
        Assert.True(direct.y > 0 && direct.z > 0);
        // the sheltered shot is the steeper lob
        Assert.True(cannon.SetTarget(new Vector3(0, 0.5f, 10), true, true, null));
        Assert.True((cannon.barrel.rotation * Vector3.up).y > direct.y);
        // At z 1000 the target is out of reach, so SetTarget returns false.
        Assert.False(cannon.SetTarget(new Vector3(0, 0.5f, 1000), true, false, null));
    }

    [Fact]
    public void ToolPlacesOnlyWhereEveryElementFits() {
        Bastion bastion = Editor();
        Bastion.PlaceErorCode error;
        // A block tool with no element reports NoElements.
        Assert.False(new Tool(ToolKind.Block).canPlaceElements(bastion, new Vector3(0, 0, -8), out error));
        Assert.Equal(Bastion.PlaceErorCode.NoElements, error);
        var tool = new Tool(ToolKind.Block, Get(Element.Name._3x1), Quaternion.Euler(0, 90, 0));
        // A quarter turn about y is stored as rotation_y 1.
        Assert.Equal(1f, tool.rotation_y);
        // At z -4, on the zone's edge, the turned 3x1 does not fit, while at -8 every part of it
        // does.
        Assert.False(tool.canPlaceElements(bastion, new Vector3(0, 0, -4), out error));
        Assert.Equal(Bastion.PlaceErorCode.OutsideBuildzone, error);
        Assert.True(tool.canPlaceElements(bastion, new Vector3(0, 0, -8), out error));
        Assert.Equal(Bastion.PlaceErorCode.Ok, error);
    }

    [Fact]
    public void CampaignFilesReadBack() {
        // These read the repository's own campaigns folder, not a copy in the game folder.
        CampaignList list = CampaignList.ReadXML(File.ReadAllText(Path.Combine(Play.Root, "campaigns", "campaigns.xml")));
        Assert.Equal("default.xml", list.campaigns.Single().file);
        Campaign campaign = Campaign.ReadXML(File.ReadAllText(Path.Combine(Play.Root, "campaigns", "default.xml")));
        Assert.Equal(new[] { "toon", "lanvavan", "toon" }, campaign.levels.Select(l => l.map.scene));
        Assert.Equal(new[] { Rules.WinCondition.HigestTower, Rules.WinCondition.DestroyAllCannons, Rules.WinCondition.TreasureSafety }, campaign.levels.Select(l => l.win_condition));
        // The second level allows 2 cannons and prices a 1x1 at 5.
        Assert.Equal(2, campaign.levels[1].element_limit.elements[Element.Name.Cannon_1x1]);
        Assert.Equal(5, campaign.levels[1].element_price.elements[Element.Name._1x1]);
        Assert.Equal("rejected/7_player.bst", campaign.levels[2].instant_bastion);
    }
}
