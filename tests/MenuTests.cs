/*
 * Exercises the main menu: the settings panel and its sensitivity label, Escape pausing play and
 * swapping cameras, quitting, and Start both with and without a session. Play.Start begins at the
 * menu, while Play.Host enters play.
 */
using UnityEngine;
using TMPro;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// The mainMenu instance is looked up again on each access.
    /// </summary>
    static mainMenu Menu => Object.FindObjectOfType<mainMenu>();

    [Fact]
    public void SettingsOpenAndCloseAndTheLabelFollowsTheSlider()
    {
        Play.Start("frames 1", "click SettingsButton", "slide SensitivitySlider 35", "frames 1");
        Assert.True(Menu.settingsUI.enabled);
        Assert.False(Menu.canvas.enabled);
        // The label shows the slider's value as whole-number text.
        Assert.Equal("35", Play.Get<TextMeshProUGUI>("SensitivityText").text);

        Play.Run("click BackButton");
        Assert.False(Menu.settingsUI.enabled);
        Assert.True(Menu.canvas.enabled);
    }

    [Fact]
    public void EscapeInPlayOpensTheMenuAndTheMenuCameraGlidesUp()
    {
        Play.Host();
        // The player camera's position is taken before pausing, as the reference for where the
        // menu camera ends up.
        Vector3 eye = Menu.playerCamera.transform.position;
        Play.Run("down Escape", "frames 1", "up Escape");
        Assert.True(Menu.isPaused);
        Assert.True(Menu.canvas.enabled);
        Assert.True(Menu.menuCamera.enabled);
        Assert.False(Menu.playerCamera.enabled);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);

        Play.Run("frames 120");
        // After 120 frames, the menu camera must rest 22 units above that reference, within 0.2.
        Assert.True(Vector3.Distance(eye + Vector3.up * 22, Menu.menuCamera.transform.position) < 0.2f);
    }

    [Fact]
    public void QuitEndsTheGame()
    {
        Play.Start("frames 1", "click QuitButton");
        Assert.True(Program.quit);
        int frame = Time.frameCount;
        Play.Run("frames 5");
        // The frame count stays the same across five frame steps, so no frames advance after
        // quitting.
        Assert.Equal(frame, Time.frameCount);
    }

    [Fact]
    public void StartWithoutASessionShowsTheCreateOrJoinChoice()
    {
        Play.Start("frames 1", "click StartButton");
        Assert.True(Menu.multiplayerUI.enabled);
        Assert.False(Menu.canvas.enabled);
        Assert.True(Menu.isPaused);

        Play.Run("click CreateButton");
        Assert.True(Program.Find("CreateField").activeInHierarchy);
        Assert.False(Program.Find("JoinField").activeInHierarchy);
        Play.Run("click JoinButton");
        Assert.False(Program.Find("CreateField").activeInHierarchy);
        // The create and join fields are exclusive, and each button shows its own field and hides
        // the other.
        Assert.True(Program.Find("JoinField").activeInHierarchy);
    }

    [Fact]
    public void StartWithASessionStartsPlay()
    {
        Play.Host();
        Assert.False(Menu.isPaused);
        Assert.False(Menu.canvas.enabled);
        Assert.True(Menu.playerUI.enabled);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
        Assert.True(Menu.playerCamera.enabled);
        Assert.False(Menu.menuCamera.enabled);
        // The player camera must be the one Camera.main returns, not only an enabled one.
        Assert.Same(Menu.playerCamera, Camera.main);
    }
}
