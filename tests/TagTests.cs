/*
 * Checks the infection tag game between Mirror-hosted players, the colour input fields, the name
 * tag over each player, the FPS text and a decoration object. The helpers read each player's state
 * through the NetworkPlayerN object names and its first child, the body. Round restarts the host
 * up to 30 times until the first pick matches, since the picked player can differ between runs.
 * Later checks rely on where the join lines place the others, such as the player at 0 0 3 lying
 * ahead of the host along z.
 */
using System;
using UnityEngine;
using TMPro;
using Xunit;

public class TagTests
{
    /// <summary>
    /// The body is the first child and carries the renderer, colour and name text.
    /// </summary>
    static Transform Body(int n) => Program.Find("NetworkPlayer" + n).transform.GetChild(0);
    static bool Tagged(int n) => Program.Find("NetworkPlayer" + n).GetComponent<ObjectStatus>().tagged;
    static Material Look(int n) => Body(n).GetComponent<MeshRenderer>().sharedMaterial;
    /// <summary>
    /// Fields hold percentages, so "50" gives 0.5.
    /// </summary>
    static float Field(string name) => int.Parse(Play.Get<TMP_InputField>(name).text) / 100f;
    static bool InfectedTextShown => Program.Find("InfectedText").activeSelf;

    /// <summary>Hosts with others joined until the first round picks the host (or else NetworkPlayer2), within a bound.</summary>
    static void Round(bool hostPicked, params string[] joins)
    {
        for (int i = 0; i < 30; i++)
        {
            Play.Host();
            Play.Run(joins);
            Play.Run("frames 50");
            // After 50 frames no round has begun yet; by 15 frames later a pick has happened.
            Assert.False(Tagged(0) || Tagged(1));
            Play.Run("frames 15");
            // With hostPicked false this only requires that neither NetworkPlayer0 nor
            // NetworkPlayer1 is tagged.
            if (Tagged(0) == hostPicked && !Tagged(1)) return;
        }
        Assert.Fail("the round never picked as wanted");
    }

    static void FramesUntil(Func<bool> done)
    {
        // Stops early once the condition holds, but after 120 frames the final assert fails.
        for (int i = 0; i < 120 && !done(); i++) Play.Run("frames 1");
        Assert.True(done());
    }

    [Fact]
    public void ARoundInfectsOneTouchInfectsAndWhenAllAreInfectedANewRoundFollows()
    {
        Round(true, "join 0 0 3", "join 6 0 0");
        Assert.Equal("infected", Look(0).name);
        Assert.Equal("Default", Look(1).name);
        Assert.True(InfectedTextShown);

        Play.Run("type ColorR 50", "frames 2"); // an infected player keeps the infected look
        Assert.Equal(Color.red, Look(0).color);

        // Walking forward carries the host into the player joined at 0 0 3.
        Play.Run("down W");
        FramesUntil(() => Tagged(1));
        Play.Run("up W", "frames 1");
        Assert.Equal("infected", Look(1).name);

        Play.Run("leave NetworkPlayer2", "frames 3"); // the rest are all infected: the round ends
        Assert.False(Tagged(0) || Tagged(1));
        Assert.Equal("Default", Look(1).name);
        // StartsWith allows the host's material name to carry a suffix.
        Assert.StartsWith("Default", Look(0).name);
        Assert.False(InfectedTextShown);

        Play.Run("frames 170");
        Assert.False(Tagged(0) || Tagged(1));
        Play.Run("frames 20");
        // Exactly one of the two is tagged once the next round starts, somewhere between 170 and
        // 190 frames after the last one ended.
        Assert.True(Tagged(0) ^ Tagged(1));
    }

    [Fact]
    public void NoRoundAloneAndOnlyAnInfectedOwnerSeesTheTextOrInfects()
    {
        Play.Host();
        // With no other player, no round starts even after 120 frames.
        Play.Run("frames 120");
        Assert.False(Tagged(0));

        Round(false, "join 0 0 3", "join 6 0 0");
        Assert.Equal("infected", Look(2).name);
        // The host walks into NetworkPlayer1, but neither is infected, so nobody is tagged, and
        // the text stays hidden because the local player is not infected.
        Play.Run("down W", "frames 30");
        Assert.False(Tagged(0) || Tagged(1));
        Assert.StartsWith("Default", Look(0).name);
        Assert.False(InfectedTextShown);
    }

    [Fact]
    public void TheLocalPlayerGetsARandomColourShownInTheFieldsAndTypedValuesRecolourIt()
    {
        Play.Host();
        // The fields stay empty until another player joins and frames run.
        Assert.Equal("", Play.Get<TMP_InputField>("ColorR").text);
        Play.Run("join 3 0 0", "frames 40");
        Color random = Body(0).GetComponent<PlayerColor>().randomColor;
        Color shown = new Color(Field("ColorR"), Field("ColorG"), Field("ColorB"));
        // The fields show rounded percentages, so each channel is within half a percent of the
        // random colour.
        Assert.All(new[] { shown.r - random.r, shown.g - random.g, shown.b - random.b }, d => Assert.InRange(d, -0.005f, 0.005f));
        Assert.Equal(shown, Look(0).color);

        Play.Run("type ColorR 10", "type ColorG 0", "type ColorB 100", "frames 1");
        Assert.Equal(new Color(0.1f, 0, 1), Look(0).color);
        Assert.Equal(Color.white, Look(1).color);
        // The shared Default material stays white, so the local body is recoloured through a
        // material of its own.
        Assert.Equal(Color.white, Scene.Default.color);

        // Values above 100, below 0 or not numbers are ignored and the colour is kept.
        Play.Run("type ColorR 101", "frames 1", "type ColorR -1", "frames 1", "type ColorR x", "frames 1");
        Assert.Equal(new Color(0.1f, 0, 1), Look(0).color);
    }

    [Fact]
    public void TheSteamNameShowsOverThePlayerAndARemoteTagTurnsTowardTheCameraByYawOnly()
    {
        Play.Host();
        Play.Run("join 4 0 10", "frames 2");
        Assert.Equal(Environment.UserName, Body(0).Find("NameText").GetComponent<TextMeshPro>().text);

        Transform tag = Body(1).Find("NameText");
        Vector3 away = Body(1).position - Camera.main.transform.position;
        // Dropping the height leaves only yaw, so the tag faces away from the camera and stays
        // upright.
        away.y = 0;
        Assert.True(Vector3.Distance(away.normalized, tag.forward) + Vector3.Distance(Vector3.up, tag.up) < 1e-3f);
        // The local player's own tag is not turned.
        Assert.Equal(Quaternion.identity, Body(0).Find("NameText").rotation);
    }

    [Fact]
    public void TheFpsTextShowsTheMeanRateAfterEachInterval()
    {
        Play.Start("frames 25");
        TMP_Text text = Play.Get<TMP_Text>("FPSText");
        // Nothing is shown before the first interval ends, which falls between frame 25 and frame
        // 31.
        Assert.Equal("", text.text);
        Play.Run("frames 6");
        Assert.Equal("60 FPS", text.text);
        // Cleared, then filled again 30 frames later, so the text is refreshed each interval.
        text.text = "";
        Play.Run("frames 30");
        Assert.Equal("60 FPS", text.text);
    }

    [Fact]
    public void WithNoTextTheFpsCounterLogsAndTurnsItselfOff()
    {
        Program.Start();
        FPSCounter fps = Play.Get<FPSCounter>("FPSText");
        // Cleared before any frame runs, so the counter finds no text from its first update.
        fps.fpsText = null;
        string log = Play.Output("frames 40");
        Assert.Contains("FPS Counter: No TextMeshPro component assigned!", log);
        // The missing text is logged rather than thrown, and the counter disables itself.
        Assert.DoesNotContain("Exception", log);
        Assert.False(fps.enabled);
    }

    [Fact]
    public void TheDecorationKeepsItsLookButNothingMeetsIt()
    {
        Play.Host();
        Play.Run("join 0 0 -15", "frames 40");
        GameObject decoration = Program.Find("Decoration");
        Assert.Null(decoration.GetComponent<Collider>());
        Assert.Equal("Default", decoration.GetComponent<MeshRenderer>().sharedMaterial.name);
        // The player joined at the decoration's spot stands one unit above it, not pushed aside.
        Assert.True(Vector3.Distance(new Vector3(0, 1, -15), Body(1).position) < 0.01f);
        // A ray cast down near the decoration passes through it and hits the ground.
        Assert.True(Physics.Raycast(new Vector3(0.8f, 5, -15.8f), Vector3.down, out RaycastHit hit));
        Assert.Equal("Ground", hit.collider.name);
    }
}
