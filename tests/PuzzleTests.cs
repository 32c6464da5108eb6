/*
 * Compiles scripts into the computer and checks when the puzzles count as solved: printed text
 * with a score above ten opens doorA, and all eight corners set shows the winner. It also checks
 * Position3's distance methods.
 */
using BraraVan.Base;
using Xunit;

public class PuzzleTests
{
    [Fact]
    public void HighscoreSolvesOnAScoreAboveTen()
    {
        // A score of 9 is not above ten, so the door stays shut until the script is recompiled
        // with 12.
        using (var s = new Scene("settext('score: 9')"))
        {
            s.StartStop();
            Assert.False(s.host.doorA.activeSelf);
            s.Compile("settext('score: 12')");
            s.Do("wait 1");
            Assert.True(s.host.doorA.activeSelf);
        }
    }

    [Fact]
    public void CornersSolveOnlyWhenAllEightAreLit()
    {
        // For i from 0 to 6, the bits of i pick 1 or 16 for each of the last three arguments, so i
        // = 5 gives (16, 1, 16). This covers seven of the eight corners and leaves only (16, 16,
        // 16).
        using (var s = new Scene("for i = 0, 6 do setcol(1, 1 + i % 2 * 15, 1 + math.floor(i / 2) % 2 * 15, 1 + math.floor(i / 4) * 15) end"))
        {
            s.StartStop();
            Assert.False(s.host.winner.gameObject.activeSelf);
            s.Compile("setcol(1, 16, 16, 16)");
            s.Do("wait 1");
            Assert.True(s.host.winner.gameObject.activeSelf);
        }
    }

    [Fact]
    public void Position3Distances()
    {
        // The offsets to b are 1, 2 and 2, which give a squared sum of 9, a length of 3, a
        // Manhattan distance of 5 and its square, 25.
        var a = new Position3(1, 2, 3);
        var b = new Position3(2, 4, 5);
        Assert.Equal(9, a.GetSqrDistanceTo(b));
        Assert.Equal(3, a.GetDistanceTo(b));
        Assert.Equal(5, a.GetManhattanDistanceTo(b));
        Assert.Equal(25, a.GetSqrManhattanDistanceTo(b));
        Assert.Equal(1, a.GetDistanceTo(new Position3(2, 3, 3)));
        Assert.Equal("(1, 2, 3)", a.ToString());
    }
}
