/*
 * Drives the in-game computer end to end through a Scene fixture, which each test opens with a Lua
 * script and disposes at the end of its using block. Most tests boot the script with StartStop,
 * then give input through the Input stub or through Do commands such as wait, look, click, press
 * and drag. Results are read from what the script shows in Output, from the Raxel objects, sounds,
 * cameras and GUI.drawn, and in some tests from Lua files in the Computers folder.
 */
using System.IO;
using System.Linq;
using BraraVan;
using UnityEngine;
using Xunit;

public class ComputerTests
{
    /// <summary>
    /// Shows how many times update has run, so a rising Output proves the update loop is going and
    /// a frozen one proves it is not.
    /// </summary>
    const string Counter = "n = 0\nfunction update()\n\tn = n + 1\n\tsettext(n)\nend\n";

    [Fact]
    public void StartBakesEachPaletteColourIntoItsOwnMeshAndLocksTheEditor()
    {
        using (var s = new Scene(""))
        {
            // Colour 0 has no mesh, while colours 1 to 4 each have a distinct one.
            Assert.Null(Raxel.meshes[0]);
            Assert.Equal(4, Raxel.meshes.Skip(1).Distinct().Count());
            // Colour 2's mesh carries 24 vertex colours, all the same opaque red.
            Assert.All(Raxel.meshes[2].colors32, c => Assert.Equal("(255, 0, 0, 255)", c.ToString()));
            Assert.Equal(24, Raxel.meshes[2].colors32.Length);
            // The code editor stays locked until Start is called with debug set.
            Assert.False(s.host.main.canUseCodeWindow);
            s.Start(debug: true);
            Assert.True(s.host.main.canUseCodeWindow);
        }
    }

    [Fact]
    public void ClickingStartBootsTheSavedScriptAtTheSlowUpdateRate()
    {
        using (var s = new Scene(Counter))
        {
            s.StartStop();
            Assert.Equal("SYSTEM: MYCOMPUTER", s.host.title.text);
            Assert.Equal(Counter, s.host.codeWindow.text);
            Assert.False(s.host.player.enabled);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            // Counter has already run during StartStop, so the rate is measured as a difference:
            // about 30 updates over 60 waits, one per two.
            int before = int.Parse(s.Output);
            s.Do("wait 60");
            Assert.InRange(int.Parse(s.Output) - before, 29, 31);
        }
    }

    [Fact]
    public void DisplayWrapsCoordinatesAndColoursAndHidesColourZero()
    {
        // Coordinates and colours wrap: x 17 lands on 1 and x 0 on 16, and colour -1 lands on 4 of
        // the colours 0 to 4, giving the digits 1, 2 and 4; colour 0 written over (3, 3, 3) reads
        // back 0 and turns that raxel off.
        using (var s = new Scene("setcol(1, 17, 1, 1) setcol(2, 0, 1, 1) setcol(-1, 2, 2, 2) setcol(3, 3, 3, 3) setcol(0, 3, 3, 3)\n"
            + "settext(getcol(1, 1, 1) .. getcol(16, 1, 1) .. getcol(2, 2, 2) .. getcol(3, 3, 3) .. getcol())"))
        {
            s.StartStop();
            Assert.Equal("12401", s.Output);
            Assert.False(s.Raxel(3, 3, 3).activeSelf);
            Assert.True(s.Raxel(16, 1, 1).activeSelf);
            Assert.Same(Raxel.meshes[2], s.Raxel(16, 1, 1).GetComponent<MeshFilter>().sharedMesh);
            // clear() sets every cell back to 0 and deactivates its raxel.
            s.Compile("clear()");
            Assert.Equal(0, s.host.computer.GetColor(1, 1, 1) + s.host.computer.GetColor(2, 2, 2));
            Assert.False(s.Raxel(1, 1, 1).activeSelf);
        }
    }

    [Fact]
    public void PressedSeesShortTapsAndCountsAHeldKeyOnceAndNothingWhilePaused()
    {
        using (var s = new Scene("up, any = 0, 0\nfunction update()\n\tif pressed(1) then up = up + 1 end\n"
            + "\tif pressed() then any = any + 1 end\n\tsettext(up .. ' ' .. any)\nend"))
        {
            s.StartStop();
            // A press and release with no frame between them still registers, giving 1 1.
            Input.PressKey(KeyCode.UpArrow);
            Input.ReleaseKey(KeyCode.UpArrow);
            s.Do("wait 4");
            Assert.Equal("1 1", s.Output);
            // Pressing space twice without a release counts once: only the any count grows, to 2.
            Input.PressKey(KeyCode.Space);
            Input.PressKey(KeyCode.Space);
            Input.ReleaseKey(KeyCode.Space);
            s.Do("wait 4");
            Assert.Equal("1 2", s.Output);
            // An up tap made while paused is not seen after resuming, so the counts stay at 1 2.
            s.Do("look pause", "click", "press up", "release up", "wait 20", "look pause", "click", "wait 4");
            Assert.Equal("1 2", s.Output);
            // Space held across a pause and released after resuming, then a fresh up press, move
            // the counts to 3 4.
            s.Do("wait 20", "look pause", "click", "press space", "wait 20", "look pause", "click", "release space", "wait 4", "press up", "wait 4");
            Assert.Equal("3 4", s.Output);
        }
    }

    [Fact]
    public void PlaysndWrapsOntoTheSoundsAndSettextShows()
    {
        using (var s = new Scene(""))
        {
            s.StartStop();
            // Sound numbers wrap 1-based over the four sounds: 0 lands on the fourth and 6 on the
            // second, so only indices 1 and 3 play.
            s.Compile("playsnd(0) playsnd(6) settext('hi')");
            Assert.Equal("hi", s.Output);
            Assert.Equal(new[] { false, true, false, true }, s.host.sounds.Select(x => x.GetComponent<AudioSource>().isPlaying));
        }
    }

    [Fact]
    public void PauseStopsUpdateAndTheLabelFollows()
    {
        using (var s = new Scene(Counter))
        {
            s.StartStop();
            var label = s.host.pause.GetComponentInChildren<TMPro.TextMeshPro>();
            // While paused the label reads RESUME and Output stops changing; a second click brings
            // back PAUSE and the counter moves again.
            s.Do("look pause", "click");
            Assert.Equal("RESUME", label.text);
            string paused = s.Output;
            s.Do("wait 30");
            Assert.Equal(paused, s.Output);
            s.Do("look pause", "click", "wait 30");
            Assert.Equal("PAUSE", label.text);
            Assert.NotEqual(paused, s.Output);
        }
    }

    [Fact]
    public void StopClearsAndShutdownlaterKeepsThePictureFor12SecondsUnlessBootedAgain()
    {
        using (var s = new Scene("setcol(1, 1, 1, 1)"))
        {
            // The second StartStop stops the computer: the display clears, the player gets control
            // back and the cursor locks again.
            s.StartStop();
            s.StartStop();
            Assert.Equal(0, s.host.computer.GetColor(1, 1, 1));
            Assert.True(s.host.player.enabled);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

            s.Script = "setcol(1, 1, 1, 1) shutdownlater()";
            s.StartStop();
            s.StartStop();
            // With shutdownlater the picture and its colliders outlast the stop: still there after
            // 600 waits, gone 90 waits later.
            s.Do("wait 600");
            Assert.Equal(1, s.host.computer.GetColor(1, 1, 1));
            Assert.NotNull(s.Raxel(1, 1, 1).GetComponent<BoxCollider>());
            s.Do("wait 90");
            Assert.Equal(0, s.host.computer.GetColor(1, 1, 1));
            Assert.Null(s.Raxel(1, 1, 1).GetComponent<BoxCollider>());

            s.StartStop();
            s.StartStop();
            // The pair above runs shutdownlater again; booting the new script clears that kept
            // picture at once, as getcol's 0 and the missing collider show, and 780 waits later
            // the old timer has not cleared the new colour 2.
            s.Script = "settext(getcol()) setcol(2, 1, 1, 1)";
            s.StartStop();
            Assert.Equal("0", s.Output);
            Assert.Null(s.Raxel(1, 1, 1).GetComponent<BoxCollider>());
            s.Do("wait 780");
            Assert.Equal(2, s.host.computer.GetColor(1, 1, 1));
        }
    }

    [Fact]
    public void EditorCompilesShowsLuaErrorsAndSavesAndLoads()
    {
        using (var s = new Scene("", debug: true))
        {
            // Clicking compile before anything has booted must not throw.
            s.host.compile.onClick.Invoke();
            Program.Set(s.host.computer, "dataName", "MyComputer");
            // The Computers folder is removed first, so the save below has to work without it
            // existing beforehand.
            Directory.Delete(s.Computers, true);
            s.StartStop();
            s.Compile("settext('a')");
            Assert.Equal("a", s.Output);
            s.host.codeWindow.text = "settext('b')";
            // F5 compiles whatever the code window holds.
            s.Do("press f5", "release f5");
            Assert.Equal("b", s.Output);
            s.Compile("x = = 1");
            // A Lua syntax error is drawn through GUI, with its position and the offending token
            // in the message.
            Assert.Contains(GUI.drawn, d => d.text != null && d.text.Contains("(1,") && d.text.Contains("'='"));

            s.host.codeWindow.text = "settext('saved')";
            s.Do("button save");
            // The data name MyComputer is saved under the lower-case file name mycomputer.lua.
            Assert.Equal("settext('saved')", File.ReadAllText(Path.Combine(s.Computers, "mycomputer.lua")));
            s.host.codeWindow.text = "other";
            s.Do("button load");
            Assert.Equal("settext('saved')", s.host.codeWindow.text);
            // A name with a slash creates no subfolder.
            s.host.main.WriteScript("sub/name", "x");
            Assert.Empty(Directory.GetDirectories(s.Computers));
            // This StartStop stops the computer booted earlier in the test.
            s.StartStop();
            Assert.False(s.host.computer.running);
        }
    }

    [Fact]
    public void RequireRunsAScriptFromComputersAndAMissingOneIsAnError()
    {
        using (var s = new Scene("require 'lib'\nhelper()", debug: true))
        {
            // lib.lua is written before booting so require finds it in the Computers folder.
            File.WriteAllText(Path.Combine(s.Computers, "lib.lua"), "function helper() settext('from lib') end");
            s.StartStop();
            Assert.Equal("from lib", s.Output);
            s.Compile("require 'missing'");
            Assert.Contains(GUI.drawn, d => d.text != null && d.text.Contains("missing.lua"));
        }
    }

    [Fact]
    public void DraggedSplitComesBackAtTheNextBoot()
    {
        using (var s = new Scene("", debug: true))
        {
            s.StartStop();
            s.Do("drag 200");
            // The split starts at x 1 and the 200-pixel drag moves it to 201; stopping resets it,
            // and the next boot restores the dragged value.
            Assert.Equal(201, s.host.camPlayer.pixelRect.x);
            s.StartStop();
            Assert.Equal(1, s.host.camPlayer.pixelRect.x);
            s.StartStop();
            Assert.Equal(201, s.host.camPlayer.pixelRect.x);
        }
    }

    [Fact]
    public void DraggingInThePlayersViewPitchesTheComputerCameraUpTo45Degrees()
    {
        using (var s = new Scene(""))
        {
            s.StartStop();
            s.Do("pitch 1000", "wait 120");
            // The 1000 drag goes far past the limit; the clamp leaves -45 degrees of pitch, which
            // eulerAngles reports as 315 since it wraps into [0, 360).
            Assert.Equal(315f, s.host.camPlayer.transform.rotation.eulerAngles.x, 0);
        }
    }

    [Fact]
    public void Button3DLightsOnlyWhenAimedAtAndFiresOnceWhilePushedIn()
    {
        using (var s = new Scene(""))
        {
            var render = s.host.start.GetComponent<Renderer>();
            var normal = render.sharedMaterial;
            // Aiming elsewhere keeps the shared material, while aiming at start swaps in another.
            s.Do("look guide");
            Assert.Same(normal, render.sharedMaterial);
            s.Do("look start", "wait 1");
            Assert.NotSame(normal, render.sharedMaterial);
            Input.PressMouse(0);
            s.host.Frames(1);
            // While pushed the button is disabled and sunk 0.15 along z; 20 frames later it is
            // back at 0 and enabled, though the mouse is still held.
            Assert.False(s.host.start.enabled);
            Assert.Equal(0.15f, s.host.start.transform.localPosition.z, 3);
            s.host.Frames(20);
            Assert.True(s.host.start.enabled);
            Assert.Equal(0f, s.host.start.transform.localPosition.z, 3);
            Input.ReleaseMouse(0);
            s.Do("wait 30");
            Assert.True(s.host.computer.running);
        }
    }

    [Fact]
    public void UpdateGoesOnAfterALuaErrorAndARecompileWithoutUpdateStopsTheLoop()
    {
        using (var s = new Scene("n = 0\nfunction update()\n\tn = n + 1\n\tsettext(n)\n\tif n == 2 then error('boom') end\nend"))
        {
            s.StartStop();
            // error('boom') on the second update does not end the loop: the count keeps rising
            // past 2.
            Assert.True(int.Parse(s.Output) > 2);
            // The new script defines no update, so the old update stops running and Output stays
            // none.
            s.Compile("settext('none')");
            s.Do("wait 10");
            Assert.Equal("none", s.Output);
        }
    }

    [Fact]
    public void ScriptsReachOnlyMembersWithoutDoNotToLua()
    {
        using (var s = new Scene("__GAME.canUseCodeWindow = true\nsettext(tostring(pcall(function() return __COMPUTER.DataName end)))"))
        {
            s.StartStop();
            // pcall returns false, so reading __COMPUTER.DataName raises a Lua error, while the
            // write to __GAME.canUseCodeWindow goes through.
            Assert.Equal("false", s.Output);
            Assert.True(s.host.main.canUseCodeWindow);
        }
    }
}
