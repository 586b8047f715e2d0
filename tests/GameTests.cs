// One test a job, through the example's scene and the stand-in's frame loop. The engine's state is
// static, so the tests share one class and run one at a time.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class GameTests
{
    /// <summary>
    /// Single throws unless exactly one GameManager is active, so each helper below fails loudly if
    /// a scene was built twice or not at all.
    /// </summary>
    static GameManager Manager => Object.FindObjectsOfType<GameManager>().Single();

    /// <summary>
    /// Reads a private field of the live GameManager by reflection, the same way the example writes
    /// the [SerializeField] ones.
    /// </summary>
    static T Field<T>(string name) =>
        (T)typeof(GameManager).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Manager);

    static Tor Ring(int id) => Object.FindObjectsOfType<Tor>().Single(t => t.TorID == id);

    static float RodX(int rod) => -3.75f + 1.5f * rod;

    /// <summary>
    /// Slot(2, 4) is (-0.75, 2.25, 0): rods sit 1.5 apart from -3.75, and levels 0.5 apart from
    /// 0.25.
    /// </summary>
    static Vector3 Slot(int rod, int level) => new Vector3(RodX(rod), 0.25f + 0.5f * level, 0);

    static string Score => Field<TMPro.TextMeshProUGUI>("score").text;

    static string Sound => Field<AudioSource>("sound_eff_Source").played?.name;

    /// <summary>
    /// Invariant formatting writes a point as the decimal mark, which matches the invariant parse
    /// in Program.Step.
    /// </summary>
    static void Click(int rod, float y) => Program.Step(FormattableString.Invariant($"{RodX(rod)} {y}"));

    static void AssertNewBoard()
    {
        // The board is indexed [level, rod], and -1 marks an empty slot.
        int[,] board = Field<int[,]>("posTors");
        Tor[] rings = Object.FindObjectsOfType<Tor>();
        Assert.Equal(Enumerable.Range(0, 30), rings.Select(t => t.TorID).OrderBy(id => id));
        for (int rod = 0; rod < 6; rod++)
        {
            Assert.Equal(-1, board[5, rod]);
            for (int level = 0; level < 5; level++)
                Assert.Equal(Slot(rod, level), Ring(board[level, rod]).transform.position);
        }
        // Rings come in runs of six per colour, so ID 13 must be "green".
        Assert.All(rings, t => Assert.Equal(Program.colours[t.TorID / 6], t.gameObject.GetComponent<MeshRenderer>().materials.Single().name));
        Assert.Equal("Ходы : 0", Score);
        Assert.False(Field<GameObject>("panel").active);
    }

    // Five rods of one colour each, largest at the bottom, but for colour 4's smallest ring (ID 24),
    // which stands alone on rod 5; swapped puts two rings of rod 0 out of order.
    static void ArrangeLastMove(bool swapped)
    {
        int[,] board = Field<int[,]>("posTors");
        for (int rod = 0; rod < 6; rod++)
            for (int level = 0; level < 6; level++)
                board[level, rod] = rod < 5 ? rod * 6 + 5 - level : -1;
        // Rod 4 loses its level-5 ring, ID 24, which goes to the bottom of rod 5.
        board[5, 4] = -1;
        board[0, 5] = 24;
        // With the swap, rod 0 holds IDs 5, 3, 4, 2, 1, 0 from the bottom.
        if (swapped) (board[1, 0], board[2, 0]) = (board[2, 0], board[1, 0]);
        for (int rod = 0; rod < 6; rod++)
            for (int level = 0; level < 6; level++)
                if (board[level, rod] != -1) Ring(board[level, rod]).transform.position = Slot(rod, level);
    }

    static void Win(bool swapped = false)
    {
        Program.Start();
        ArrangeLastMove(swapped);
        // Lifts ring 24, then drops it on rod 4's one free level.
        Click(5, 0.25f);
        Click(4, 0.25f);
    }

    [Fact]
    public void NewGameDealsThirtyRingsOnFiveLevels()
    {
        Program.Start();
        AssertNewBoard();
        Assert.Same(Manager.cursorTexture, Cursor.texture);
    }

    [Fact]
    public void ClickingAnyRingLiftsTheTopRingOfItsRod()
    {
        Program.Start();
        int[,] board = Field<int[,]>("posTors");
        // Clicking at level-0 height hits the bottom ring rather than the rod, because a ring's
        // box starts at z -0.25, nearer the camera than the rod's -0.1.
        int bottom = board[0, 2], top = board[4, 2];
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        // Output is captured to see which ring got OnMouseUp; the finally restores the console for
        // later tests.
        Console.SetOut(output);
        try { Click(2, 0.25f); }
        finally { Console.SetOut(console); }
        // A held ring hangs at 3.35, above the rod's top at 3.2.
        Assert.Equal(new Vector3(RodX(2), 3.35f, 0), Ring(top).transform.position);
        Assert.Equal(-1, board[4, 2]);
        Assert.Equal("tor_UP", Sound);
        Assert.Contains($"MouseUp to Tor id={bottom}", output.ToString());

        // Empty rod 0, then click its last ring while it still flies over rod 0 to rod 5.
        Program.Start();
        board = Field<int[,]>("posTors");
        int last = board[0, 0];
        // Each rod already has five rings, so every move fills its level 5 and the click at 2.9
        // hits the rod, not a ring.
        for (int rod = 1; rod < 5; rod++) { Click(0, 0.25f); Click(rod, 2.9f); }
        Click(0, 0.25f);
        // Raw frames skip Program's settling, so the ring is still in flight on the next click.
        Engine.Frame(1 / 60f, new Vector3(RodX(5), 2.9f, 0));
        Engine.Frame(1 / 60f, Ring(last).transform.position);
        for (int i = 0; i < 200; i++) Engine.Frame(1 / 60f);
        Assert.Equal(Slot(5, 5), Ring(last).transform.position);
        // The click on the flying ring leaves nothing held once the drop ends.
        Assert.Null(Field<GameObject>("curRing"));
    }

    [Fact]
    public void DropLandsOnFirstFreeLevelAndAFullRodKeepsTheRing()
    {
        Program.Start();
        int[,] board = Field<int[,]>("posTors");
        int moved = board[4, 0];
        Click(0, 0.25f);
        Engine.Frame(1 / 60f, new Vector3(RodX(1), 2.9f, 0));
        // Records the ring's place after each frame to check its route, not just where it ends.
        Vector3[] path = Enumerable.Range(0, 100).Select(_ => { Engine.Frame(1 / 60f); return Ring(moved).transform.position; }).ToArray();
        Assert.Contains(new Vector3(RodX(1), 3.35f, 0), path);
        Assert.Equal(Slot(1, 5), path.Last());
        Assert.Equal(moved, board[5, 1]);
        Assert.Equal("tor_DOWN", Sound);
        Assert.Equal("Ходы : 1", Score);

        int held = board[4, 2];
        Click(2, 0.25f);
        // Rod 1 now has all six levels filled, so this drop is refused and the move count stays
        // the same.
        Click(1, 0.25f);
        Assert.Equal(new Vector3(RodX(2), 3.35f, 0), Ring(held).transform.position);
        Assert.Equal("Ходы : 1", Score);
    }

    [Fact]
    public void LastDropOfASolvedBoardWinsAndIgnoresLaterClicks()
    {
        // A drop that leaves rod 0 out of order does not show the win panel.
        Win(swapped: true);
        Assert.False(Field<GameObject>("panel").active);

        Win();
        Assert.Equal(Slot(4, 5), Ring(24).transform.position);
        Assert.True(Field<GameObject>("panel").active);
        Assert.Equal("game_WIN", Sound);
        // Once the game is won, clicks neither lift ring 24 nor play a sound.
        Click(4, 0.25f);
        Assert.Equal(Slot(4, 5), Ring(24).transform.position);
        Assert.Equal("game_WIN", Sound);
    }

    [Fact]
    public void StartButtonDealsANewGame()
    {
        Win();
        Program.Step("start");
        AssertNewBoard();
    }

    [Fact]
    public void ExitButtonQuitsOnlyFromTheWinPanel()
    {
        Program.Start();
        // The panel is hidden here, so Step ignores "exit".
        Program.Step("exit");
        Assert.False(Application.hasQuit);
        Win();
        Program.Step("exit");
        Assert.True(Application.hasQuit);
    }
}
