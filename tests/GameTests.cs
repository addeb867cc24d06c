/*
 * Plays the game through Player and Engine against the lab server fixture and checks what the
 * menu, the lab rooms, rows and bottles, and the girl's dialog show. GameTest records the clip
 * name of each sound played and reads from lab.json what belongs in every bottle. It also builds
 * the object paths that Player.Find resolves. Most tests call enterLab to boot the menu and click
 * Start, act through Player commands such as click, drag and swipe, and call Engine.Settle before
 * checking after direct engine or handler calls.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Plays through the player's scenes against the lab server stand-in.</summary>
public abstract class GameTest : LabTest
{
    /// <summary>
    /// Clip names in play order; each test instance adds to and reads only its own list through the
    /// handler its constructor subscribes.
    /// </summary>
    protected readonly List<string> sounds = new List<string>();

    // What lab.json says belongs in each bottle: [machine][row][bottle].
    protected static readonly int[][][] answers = JsonSerializer.Deserialize<LabServer.Lab>(
        File.ReadAllText("lab.json"), new JsonSerializerOptions { IncludeFields = true }).machines.Select(m => m.rows).ToArray();

    protected GameTest(LabServerFixture server) : base(server)
    {
        AudioSource.played += s => sounds.Add(s.clip.name);
    }

    /// <summary>
    /// A room is picked by its index after '#', so room(1) is "Lab/Rooms/Pages/Room(Clone)#1".
    /// </summary>
    protected static string room(int m) => "Lab/Rooms/Pages/Room(Clone)#" + m;
    protected static string row(int m, int r) => room(m) + "/Group/Rows/Row(Clone)#" + r;
    protected static string bottle(int m, int r, int b) => room(m) + "/Group/Bottles(Clone)#" + r + "/Bottle#" + b;
    /// <summary>
    /// Material slots are named from 1, so material index 0 is found under ".../Materials/1".
    /// </summary>
    protected static string slot(int m, int material) => room(m) + "/Materials/" + (material + 1);

    protected static GameObject find(string path) => Player.Find(path);
    protected static string text(string path) => find(path).GetComponent<Text>().text;
    protected static bool shown(string path) => find(path).activeInHierarchy;
    protected static string sprite(string path) => find(path).GetComponent<Image>().sprite?.name;
    /// <summary>
    /// Stock is the slot's Number text parsed as an int; text that is not a number makes int.Parse
    /// throw.
    /// </summary>
    protected static int stock(int m, int material) => int.Parse(text(slot(m, material) + "/Number"));

    protected static void enterLab()
    {
        Player.Boot();
        Player.Run("click Menu/Start");
    }

    /// <summary>
    /// One drag command from a material slot onto a bottle: drop(0, 0, 2, 1) drags
    /// Room(Clone)#0/Materials/2 onto Room(Clone)#0/Group/Bottles(Clone)#0/Bottle#2.
    /// </summary>
    protected static void drop(int m, int r, int b, int material) => Player.Run($"drag {slot(m, material)} {bottle(m, r, b)}");

    /// <summary>Swipes to room m and fills each of its bottles with the material that belongs there.</summary>
    protected static void fill(int m)
    {
        // Rooms are pages at 0, 0.5 and 1, so m / 2f lands exactly on room m; the float division
        // keeps room 1 at 0.5 rather than 0.
        Player.Run("swipe " + m / 2f);
        for (int r = 0; r < 3; r++)
        {
            // Each row is clicked open first so that its five bottles are shown for the drops.
            Player.Run("click " + row(m, r));
            for (int b = 0; b < 5; b++)
                drop(m, r, b, answers[m][r][b]);
        }
    }
}

public class MenuTests : GameTest
{
    public MenuTests(LabServerFixture server) : base(server) { }

    [Fact]
    public void StartWaitsWithTheTipWhileLoadingThenEntersTheLab()
    {
        // Scene 0 is loaded and stepped twice but not settled, so Start is clicked while the data
        // is still loading. The tip can be checked before Settle finishes the loading and the lab
        // replaces the menu.
        Scenes.Register();
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        Engine.Step();
        Engine.Step();
        Player.Click("Menu/Start");
        Assert.Equal("请等待加载数据", text("Menu/Layout/TipDialog/Text"));
        Assert.True(shown("Menu/Layout/TipDialog"));
        Engine.Settle();
        Assert.DoesNotContain(Engine.roots, o => o.name == "Menu");
        Assert.True(shown("Lab"));
    }

    [Fact]
    public void HelpShowsItsTipAndExitQuits()
    {
        bool quit = false;
        // Exit passes only if it raises Application.quitting, which sets this local flag.
        Application.quitting += () => quit = true;
        Player.Boot();
        Assert.False(shown("Menu/Layout/TipDialog"));
        Player.Run("click Menu/Help");
        Assert.True(shown("Menu/Layout/TipDialog"));
        Player.Run("click Menu/Exit");
        Assert.True(quit);
    }
}

public class LabTests : GameTest
{
    public LabTests(LabServerFixture server) : base(server) { }

    [Fact]
    public void EachMachineGetsARoomWithItsThemeRowsAndStock()
    {
        enterLab();
        // One page per machine: lab.json's three machines give three rooms.
        Assert.Equal(3, find("Lab/Rooms/Pages").transform.childCount);
        Assert.Equal("background1", sprite(room(1) + "/Background"));
        Assert.Equal("row2-1", sprite(row(2, 1)));
        Assert.Equal(3, find(room(0) + "/Group/Rows").transform.childCount);
        Assert.Equal(new[] { 5, 4, 3, 0, 3, 2 }, Enumerable.Range(0, 6).Select(i => stock(0, i)));
        Assert.Equal(5, stock(1, 3));
        Assert.Equal("bottle2", sprite(bottle(2, 0, 0)));
    }

    [Fact]
    public void AThemeWithNoRowSpritesFallsBackToTheRowImages()
    {
        Scenes.Register();
        // Scene 1 is registered again: it is built as usual and then altered.
        Engine.RegisterScene(1, () =>
        {
            Scenes.Lab();
            var scene = Object.FindObjectOfType<MainScene>();
            // Room 1's theme gets no row sprites, and the slot prefab's own images get one sprite
            // named "row". Row 2 of room 1 must then show "row", while room 2 keeps its theme's
            // "row2-1".
            scene.themes[1].rowSlotSprites = new Sprite[0];
            scene.switchControll.roomPrefab.GetComponent<Room>().slotContainerGroup.slotPrefab.GetComponent<ContainerSlot>().images = new[] { new Sprite { name = "row" } };
        });
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        Engine.Settle();
        Player.Run("click Menu/Start");
        Assert.Equal("row", sprite(row(1, 2)));
        Assert.Equal("row2-1", sprite(row(2, 1)));
    }

    [Fact]
    public void WithoutDataTheLabGoesBackToTheMenu()
    {
        Scenes.Register();
        UnityEngine.SceneManagement.SceneManager.LoadScene(1);
        Engine.Settle();
        // With no shared data (LabTest clears it), loading the lab directly ends with the menu as
        // the only root object.
        Assert.Equal(new[] { "Menu" }, Engine.roots.Select(o => o.name));
    }

    [Fact]
    public void ASwipeSnapsToTheNearestPageWithASoundOnAChange()
    {
        enterLab();
        var rooms = find("Lab/Rooms");
        // 0.9 is nearest page 1.0, which is room 2; leaving room 0 plays "C".
        Player.Run("swipe 0.9");
        Assert.Equal(2, rooms.GetComponent<SwitchControll>().curIndex);
        Assert.Equal(1, rooms.GetComponent<ScrollRect>().horizontalNormalizedPosition, 3);
        Assert.Equal(new[] { "C" }, sounds);
        // 0.8 still snaps to room 2, so the page does not change and no sound is added.
        Player.Run("swipe 0.8");
        Assert.Equal(new[] { "C" }, sounds);
        // Halfway between two pages, the lower one wins.
        Player.Run("swipe 0.75");
        Assert.Equal(1, rooms.GetComponent<SwitchControll>().curIndex);
        Assert.Equal(0.5, rooms.GetComponent<ScrollRect>().horizontalNormalizedPosition, 3);
    }

    [Fact]
    public void ARowOpensByClickOrByAHoveringDragAndClosesTheOthers()
    {
        enterLab();
        Player.Run("click " + row(0, 1));
        Assert.True(shown(bottle(0, 1, 0)));
        Assert.Equal("A", sounds.Last());
        // While a drag from a material slot is under way, entering a row opens it, as the test
        // name puts it.
        Player.BeginDrag(slot(0, 0));
        // Hovering the row that is already open keeps it open.
        Player.Enter(row(0, 1));
        Assert.True(shown(bottle(0, 1, 0)));
        Player.Enter(row(0, 2));
        Assert.True(shown(bottle(0, 2, 0)));
        Assert.False(shown(bottle(0, 1, 0)));
        // Clicking the open row closes it again.
        Player.Run("click " + row(0, 2));
        Assert.False(shown(bottle(0, 2, 0)));
    }

    [Fact]
    public void TheCollapseToggleShowsAndHidesItsPanel()
    {
        enterLab();
        // The panel starts shown, and each click of Collapse flips it.
        Player.Run("click Lab/Collapse");
        Assert.False(shown("Lab/Panel"));
        Player.Run("click Lab/Collapse");
        Assert.True(shown("Lab/Panel"));
    }

    [Fact]
    public void EveryLogLineGoesToTheOnScreenLogThatItsButtonShowsAndHides()
    {
        enterLab();
        // The line is added, ending in a newline, to the Printer text even while Lab/Log is
        // hidden.
        Debug.Log("a line of the log");
        Assert.Contains("a line of the log\n", text("Lab/Log/Printer"));
        Assert.False(shown("Lab/Log"));
        Player.Run("click Lab/LogButton");
        Assert.True(shown("Lab/Log"));
        Player.Run("click Lab/LogButton");
        Assert.False(shown("Lab/Log"));
    }
}

public class BottleTests : GameTest
{
    public BottleTests(LabServerFixture server) : base(server) { }

    [Fact]
    public void HoveringABottleWithAMaterialPreviewsItsScore()
    {
        enterLab();
        Player.Run("click " + row(0, 0));
        // Material 2 over row 0, bottle 2, is expected to rate high (+10); over bottle 1 it rates
        // medium.
        Player.BeginDrag(slot(0, 2));
        Player.Enter(bottle(0, 0, 2));
        Engine.Settle();
        Assert.True(shown(bottle(0, 0, 2) + "/High"));
        Assert.Equal("+10", text(bottle(0, 0, 2) + "/Score"));
        Assert.True(find(bottle(0, 0, 2) + "/Score").GetComponent<Animator>().parameters["tip"]);
        // The dialog names the material, the bottle and the row, and gives the rating.
        Assert.Equal("iron in bottle 2 of row 0: high", text("Lab/Dialog/Text"));
        Player.Enter(bottle(0, 0, 1));
        Engine.Settle();
        Assert.False(shown(bottle(0, 0, 2) + "/High"));
        Assert.True(shown(bottle(0, 0, 1) + "/Medium"));
    }

    [Fact]
    public void ADropMovesTheStockIntoTheBottleAndTheServerGivesTheTotal()
    {
        enterLab();
        Player.Run("click " + row(0, 0));
        // Material 0 into row 0, bottle 0: stock goes from 5 to 4, the bottle shows sprite "1",
        // and the server's total becomes 10.
        drop(0, 0, 0, 0);
        Assert.Equal(4, stock(0, 0));
        Assert.Equal("1", sprite(bottle(0, 0, 0) + "/Material"));
        Assert.True(shown(bottle(0, 0, 0) + "/Material"));
        Assert.Equal("10", text("Lab/Score"));
        // Material 5 in bottle 1 adds 2, so the total reaches 12.
        drop(0, 0, 1, 5);
        Assert.Equal("12", text("Lab/Score"));
        // Another material in a filled bottle gives the first one back.
        drop(0, 0, 0, 1);
        // Material 0 goes back from 4 to 5, and the bottle now shows material 1 as sprite "2".
        Assert.Equal(5, stock(0, 0));
        Assert.Equal("2", sprite(bottle(0, 0, 0) + "/Material"));
    }

    [Fact]
    public void OnlyAnEnteredDropOfAMaterialInStockCounts()
    {
        enterLab();
        Player.Run("click " + row(0, 0));
        // Material 3 has no stock, so this drop fills nothing.
        drop(0, 0, 0, 3);
        Assert.False(shown(bottle(0, 0, 0) + "/Material"));
        Assert.Equal(0, stock(0, 3));

        // The handlers are called directly with no Enter on the bottle. OnDrop runs, yet nothing
        // is counted: stock stays 5 and the score 0.
        var data = new PointerEventData { pointerDrag = find(slot(0, 0)) };
        var material = data.pointerDrag.GetComponent<MaterialSlot>();
        material.OnBeginDrag(data);
        find(bottle(0, 0, 1)).GetComponent<ExpandSlot>().OnDrop(data);
        material.OnEndDrag(data);
        Engine.Settle();
        Assert.False(shown(bottle(0, 0, 1) + "/Material"));
        Assert.Equal(5, stock(0, 0));
        Assert.Equal("0", text("Lab/Score"));
    }

    [Fact]
    public void ClickingAFilledBottleGivesItsMaterialBack()
    {
        enterLab();
        Player.Run("click " + row(0, 0));
        drop(0, 0, 0, 0);
        // Clicking the filled bottle returns material 0: stock goes back to 5 and the score to 0.
        Player.Run("click " + bottle(0, 0, 0));
        Assert.Equal(5, stock(0, 0));
        Assert.False(shown(bottle(0, 0, 0) + "/Material"));
        Assert.Equal("0", text("Lab/Score"));
    }

    [Fact]
    public void ClickingAnEmptyBottleShowsTheMaterialThatBelongsThere()
    {
        enterLab();
        // Room 1 sits at page 0.5.
        Player.Run("swipe 0.5");
        Player.Run("click " + row(1, 2));
        Player.Run("click " + bottle(1, 2, 0));
        Assert.True(shown(bottle(1, 2, 0) + "/Tip"));
        // The tip sprite is the expected material index plus one.
        Assert.Equal((answers[1][2][0] + 1).ToString(), sprite(bottle(1, 2, 0) + "/Tip"));
    }

    [Fact]
    public void CancellingARoomEmptiesEveryBottleBackToStock()
    {
        enterLab();
        Player.Run("click " + row(0, 0));
        drop(0, 0, 0, 0);
        drop(0, 0, 3, 1);
        // Cancel returns both materials: material 0 goes 5 → 4 → 5 and material 1 goes 4 → 3 → 4.
        Player.Run("click " + room(0) + "/Cancel");
        Assert.Equal(5, stock(0, 0));
        Assert.Equal(4, stock(0, 1));
        Assert.False(shown(bottle(0, 0, 0) + "/Material"));
        Assert.False(shown(bottle(0, 0, 3) + "/Material"));
    }
}

public class GirlTests : GameTest
{
    public GirlTests(LabServerFixture server) : base(server) { }

    const string girl = "Lab/Select/Girl";

    [Fact]
    public void TheGirlPromptsThenAsksAndNoCancelsOnItsSecondClick()
    {
        enterLab();
        // The first click shows startupString with no buttons; the second shows Yes and No.
        Player.Run("click " + girl);
        Assert.Equal(Girl.startupString, text("Lab/Select/Text"));
        Assert.False(shown("Lab/Select/Buttons"));
        Player.Run("click " + girl);
        Assert.True(shown("Lab/Select/Buttons"));
        // The first No only shows cancelString and keeps the buttons; a second No hides them.
        Player.Run("click Lab/Select/Buttons/No");
        Assert.Equal(Girl.cancelString, text("Lab/Select/Text"));
        Assert.True(shown("Lab/Select/Buttons"));
        Player.Run("click Lab/Select/Buttons/No");
        Assert.False(shown("Lab/Select/Buttons"));
    }

    /// <summary>
    /// Two clicks on the girl bring up the buttons, then Yes.
    /// </summary>
    static void yes()
    {
        Player.Run("click " + girl);
        Player.Run("click " + girl);
        Player.Run("click Lab/Select/Buttons/Yes");
    }

    [Fact]
    public void YesShowsTheFirstUnfilledBottleOfTheRoomOnScreen()
    {
        enterLab();
        Player.Run("click " + row(0, 0));
        drop(0, 0, 0, 0);
        yes();
        // Bottle 0 is filled, so bottle 1 is the first unfilled one. Only its highlight gets
        // showTip; showTip was never set on bottle 0's animator.
        Assert.True(find(bottle(0, 0, 1) + "/Highlight").GetComponent<Animator>().parameters["showTip"]);
        Assert.False(find(bottle(0, 0, 0) + "/Highlight").GetComponent<Animator>().parameters.ContainsKey("showTip"));
        Assert.True(shown(bottle(0, 0, 1)));
        Assert.Equal("粗心了喂，这里还没放好原料呢", text("Lab/Dialog/Text"));
        Assert.False(shown("Lab/Select/Buttons"));
    }

    [Fact]
    public void YesAsksToSwipeWhenTheUnfilledRoomIsNotShown()
    {
        enterLab();
        // Room 2 is on screen while the first unfilled bottle is in room 0, so Yes asks for a
        // swipe and shows no result.
        Player.Run("swipe 1");
        yes();
        Assert.Equal(Girl.tipString, text("Lab/Select/Text"));
        Assert.False(shown("Lab/Layout/ResultDialog"));
    }

    [Fact]
    public void WithEveryBottleFilledYesShowsTheFinalResult()
    {
        enterLab();
        // Three rooms of 15 bottles, each filled as lab.json says, give 45 × 10 = 450.
        for (int m = 0; m < 3; m++)
            fill(m);
        Assert.Equal("450", text("Lab/Score"));
        yes();
        Assert.True(shown("Lab/Layout/ResultDialog"));
        Assert.Equal("分数: 450; \n450 of 450 points: high", text("Lab/Layout/ResultDialog/Text"));
        // "D" is the last sound played when the result is shown.
        Assert.Equal("D", sounds.Last());
    }
}
