/*
 * Drives the host scene with look, click, wait and button commands against the default guide
 * dialog that Scene writes to the data folder. The tests check the dialog text, the buttons, the
 * guide's highlight and the editor lock, and they check which objects are turned on once a dialog
 * ends.
 */
using UnityEngine;
using Xunit;

public class DialogTests
{
    [Fact]
    public void DialogWalksChoicesBacktracksSaysByeAndUnlocksTheEditor()
    {
        using (var s = new Scene(""))
        {
            var render = s.host.guide.GetComponent<Renderer>();
            s.Do("look guide", "wait 1");
            // Looking at the guide raises its shared material's emission to 0.4, and looking away
            // at the end resets it to 0.
            Assert.Equal(0.4f, render.sharedMaterial.GetFloat("_Emission"));
            // Points the guide's activateObjectAfterDialog at doorA, so the end of the dialog
            // shows up as doorA turning on.
            Program.Set(s.host.guide, "activateObjectAfterDialog", new[] { s.host.doorA });
            s.Do("click", "wait 40");
            Assert.Equal("Hello", s.host.dialogText.text);
            Assert.False(s.host.next.gameObject.activeSelf);
            // Hello has two tab-indented options, Yes and No, so two choice buttons appear and the
            // next button stays hidden.
            Assert.Equal(2, s.host.ChoiceButtons().Length);
            // Choice 1 is Yes, and its doubly indented line Good is shown next.
            s.Do("button choice 1", "wait 40");
            Assert.Equal("Good", s.host.dialogText.text);
            Assert.Empty(s.host.ChoiceButtons());
            s.Do("button next", "wait 40");
            // After the Good branch the dialog goes back to the top-level line Again and skips the
            // No branch.
            Assert.Equal("Again", s.host.dialogText.text);
            s.Do("button next", "wait 40");
            Assert.Equal("Bye now", s.host.dialogText.text);
            // On the last line the next button reads Bye, and the code window stays locked until
            // the dialog closes.
            Assert.Equal("Bye", s.host.next.GetComponentInChildren<UnityEngine.UI.Text>().text);
            Assert.False(s.host.main.canUseCodeWindow);
            s.Do("button next");
            Assert.False(s.host.dialog.activeSelf);
            Assert.True(s.host.doorA.activeSelf);
            Assert.True(s.host.main.canUseCodeWindow);
            Assert.True(s.host.player.enabled);
            s.Do("look start", "wait 1");
            Assert.Equal(0f, render.sharedMaterial.GetFloat("_Emission"));
        }
    }

    [Fact]
    public void AChoiceWithoutFollowUpEndsTheDialogAndStartIsRefusedDuringIt()
    {
        using (var s = new Scene(""))
        {
            // The dialog is opened first, and START is clicked while it is still showing, so the
            // computer must not run.
            s.Do("look guide", "click", "wait 40", "look start", "click", "wait 30");
            Assert.False(s.host.computer.running);
            // Choice 2 is No, which has no indented line under it.
            s.Do("button choice 2");
            Assert.False(s.host.dialog.activeSelf);
        }
    }

    [Fact]
    public void WinnersDialogUnlocksTheEditorAndTrophyAtTheNextStart()
    {
        using (var s = new Scene(""))
        {
            Assert.False(s.host.winner.gameObject.activeSelf);
            Assert.False(s.host.trophy.activeSelf);
            // The winner is turned on by hand here instead of through the corners puzzle.
            s.host.winner.gameObject.SetActive(true);
            s.Do("look winner", "click", "wait 40", "button next");
            // Well done is a single line, so one next ends the dialog, but the trophy stays off
            // until a restart.
            Assert.False(s.host.trophy.activeSelf);
            // Rebuilds the host from the same data folder, as a game restart does.
            s.Start();
            Assert.True(s.host.main.canUseCodeWindow);
            Assert.True(s.host.trophy.activeSelf);
        }
    }
}
