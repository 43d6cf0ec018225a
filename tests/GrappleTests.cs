/*
 * Exercises the grapple gun, the swing grapple and the rope drawing on a hosted player. Covered
 * cases: a direct grapple's launch and timed release, a swing that holds the player at the rope's
 * length, aim assist that finds a near miss, an aim with no target, a left click that takes over
 * from a swing, and a remote copy's rope. Of fetches components under a player object, and Near
 * compares positions within 0.01. Wave measures how far the rope bends from a straight line, which
 * separates the curved rope from the straight one.
 */
using UnityEngine;
using Xunit;

public class GrappleTests
{
    /// <summary>
    /// Program.Find locates the player object, and the first component of type T on it or its
    /// children is returned. The default is the first networked player.
    /// </summary>
    static T Of<T>(string player = "NetworkPlayer0") => Program.Find(player).GetComponentInChildren<T>();

    static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"expected {expected}, got {actual}");

    // How far the rope's points stray from the straight line between its ends.
    static float Wave(LineRenderer line)
    {
        // along is the unit direction from the first point to the last. Crossing it with each
        // point's offset from the start gives that point's perpendicular distance from the line.
        // For example, along (0,0,1) and an offset (0,0.3,1) give 0.3. If both ends coincide,
        // along is zero and Wave returns 0.
        Vector3 a = line.GetPosition(0), along = (line.GetPosition(line.positionCount - 1) - a).normalized;
        float most = 0;
        for (int i = 0; i < line.positionCount; i++) most = Mathf.Max(most, Vector3.Cross(along, line.GetPosition(i) - a).magnitude);
        return most;
    }

    [Fact]
    public void DirectGrappleFlingsTowardTheAimedPointAndLetsGoWhenItsTimeIsUp()
    {
        Play.Host();
        Play.Run("frames 20");
        GrappleGun gun = Of<GrappleGun>();
        swingGrapple swing = Of<swingGrapple>();
        LineRenderer rope = Of<GrapplingRope>().lineRenderer;
        // The aim point and start position are captured before the click, since the fling moves
        // the player at once.
        Vector3 point = gun.predictionPoint.position, from = gun.player.position;
        Assert.True(gun.predictionPoint.gameObject.activeSelf);
        Near(new Vector3(0, 1.7f, 29.5f), point);

        Play.Run("down Mouse0", "frames 1");
        Vector3 velocity = gun.player.GetComponent<Rigidbody>().linearVelocity;
        // The launch must exceed 90 in speed, and its direction must lie within about 8 degrees of
        // the line from start to aim point, because acos 0.99 is about 8.1 degrees.
        Assert.True(velocity.magnitude > 90 && Vector3.Dot(velocity.normalized, (point - from).normalized) > 0.99f);
        Assert.True(gun.lineRenderer.enabled && gun.grappleSound.isPlaying && swing.isGrappling);
        Assert.Equal(2, gun.lineRenderer.positionCount);
        Near(gun.grappleTip.position, gun.lineRenderer.GetPosition(0));
        Near(point, gun.lineRenderer.GetPosition(1));
        Near(point, swing.grapplePoint);
        // The sound is stopped here so that the later check shows the following frames do not
        // restart it.
        gun.grappleSound.Stop();

        Play.Run("frames 2");
        Assert.False(gun.grappleSound.isPlaying);
        // Two frames later the 21-point rope has taken over from the gun's 2-point line. A Wave
        // above 0.2 means the rope is drawn curved at first.
        Assert.Equal(21, rope.positionCount);
        Near(gun.grappleTip.position, rope.GetPosition(0));
        Assert.True(Wave(rope) > 0.2f);
        Play.Run("frames 20");
        float late = 0;
        // The largest bend over six frames must fall below 0.03, meaning the rope has settled
        // straight while the grapple still holds.
        for (int i = 0; i < 6; i++) { Play.Run("frames 1"); late = Mathf.Max(late, Wave(rope)); }
        Assert.True(late < 0.03f && gun.isGrappling && rope.enabled && swing.isGrappling);

        // Counting from the click, frames run 1+2+20+6+1, so the release is expected on exactly
        // the 30th frame and not before.
        Play.Run("frames 1");
        Assert.False(gun.isGrappling || gun.lineRenderer.enabled || rope.enabled || swing.isGrappling);
        Assert.Equal(0, rope.positionCount);
    }

    [Fact]
    public void SwingHoldsTheFallingPlayerAtTheRopesLengthAndLettingGoClearsIt()
    {
        Play.Host();
        // The player walks forward for 48 frames, tilts the view for one frame and jumps. Right
        // mouse is pressed two frames into the jump, so the swing starts in mid-air.
        Play.Run("down W", "frames 48", "up W", "mouse 0 38", "frames 1", "mouse 0 0",
            "down Space", "frames 1", "up Space", "frames 2", "down Mouse1", "frames 1");
        swingGrapple swing = Of<swingGrapple>();
        LineRenderer rope = Of<GrapplingRope>().lineRenderer;
        Transform body = swing.transform;
        Assert.True(swing.IsGrappling() && swing.isGrappling && rope.enabled);
        Assert.Equal(21, rope.positionCount);
        Vector3 point = swing.grapplePoint;
        // The distance at the moment of attaching is the rope length that every later frame is
        // measured against.
        float length = Vector3.Distance(body.position, point);

        bool taut = false;
        for (int frame = 0; frame < 120; frame++)
        {
            Play.Run("frames 1");
            float beyond = Vector3.Distance(body.position, point) - length;
            taut |= beyond > 0;
            // The player may never exceed the length by 0.02. Once any frame has been past it, the
            // rope counts as taut, and from then on the distance must also stay within 0.02 of the
            // length.
            Assert.True(beyond < 0.02f && (!taut || beyond > -0.02f), $"frame {frame}: {beyond} past the rope's length");
        }
        // Passing more than 1 unit beyond the point in z shows the player swung through, not
        // merely hung.
        Assert.True(taut && body.position.z > point.z + 1);

        Play.Run("up Mouse1", "frames 1");
        Assert.False(swing.IsGrappling() || swing.isGrappling || rope.enabled);
        Assert.Equal(0, rope.positionCount);
        Play.Run("frames 10");
        // Ten frames after letting go, the player is more than 0.2 past the old length, so nothing
        // holds them any more.
        Assert.True(Vector3.Distance(body.position, point) > length + 0.2f);
    }

    [Fact]
    public void TheSphereFindsATargetJustMissedAndNothingHidesThePointAndCannotBeGrappled()
    {
        Play.Host();
        GrappleGun gun = Of<GrappleGun>();
        // A horizontal nudge of 2.5 moves the aim off the target. The prediction point still lands
        // on it, 2 units to the side, which shows the sphere search catching a near miss.
        Play.Run("frames 20", "mouse 2.5 0", "frames 1", "mouse 0 0");
        Assert.True(gun.predictionPoint.gameObject.activeSelf);
        Near(new Vector3(2, 1.7f, 29.5f), gun.predictionPoint.position);

        // A 90-degree turn aims where nothing can be grappled. The marker is hidden, and a left
        // click then changes no state.
        Play.Run("mouse 90 0", "frames 1", "mouse 0 0", "down Mouse0", "frames 1");
        Assert.False(gun.predictionPoint.gameObject.activeSelf);
        Assert.False(gun.isGrappling || gun.lineRenderer.enabled || Of<swingGrapple>().isGrappling);
        // The precision of 3 requires the velocity to be zero to three decimal places, so no fling
        // happened.
        Assert.Equal(0f, gun.player.GetComponent<Rigidbody>().linearVelocity.magnitude, 3);
    }

    [Fact]
    public void ALeftClickEndsASwingAndTheSyncedRopeFollowsTheDirectGrappleUntilLetGo()
    {
        Play.Host();
        // Pitching the view by 25 before pressing right mouse gives the swing something to attach
        // to.
        Play.Run("mouse 0 25", "frames 1", "mouse 0 0", "down Mouse1", "frames 1");
        GrappleGun gun = Of<GrappleGun>();
        swingGrapple swing = Of<swingGrapple>();
        Assert.True(swing.IsGrappling());

        Play.Run("down Mouse0", "frames 1");
        // The swing's own IsGrappling turns false, while its isGrappling field stays true and its
        // point copies the gun's. The field therefore reflects the direct grapple, which is what
        // the synced rope follows.
        Assert.True(!swing.IsGrappling() && gun.isGrappling && swing.isGrappling);
        Near(gun.grapplePoint, swing.grapplePoint);

        Play.Run("up Mouse0", "frames 1");
        Assert.False(gun.isGrappling || swing.isGrappling || gun.lineRenderer.enabled || Of<GrapplingRope>().lineRenderer.enabled);
    }

    [Fact]
    public void ARemoteCopyThatIsGrapplingIsDrawnAsAStraightRopeFromItsTip()
    {
        Play.Host();
        Play.Run("join 5 0 5", "frames 1");
        swingGrapple swing = Of<swingGrapple>("NetworkPlayer1");
        LineRenderer rope = Of<GrapplingRope>("NetworkPlayer1").lineRenderer;
        // These fields are set directly on the remote copy, as synced state would arrive, with no
        // input involved.
        swing.isGrappling = true;
        swing.grapplePoint = new Vector3(0, 19.5f, 15);
        Play.Run("frames 1");
        // A remote copy's rope is just 2 points, from gunTip to grapplePoint, not the 21-point
        // curve.
        Assert.True(rope.enabled && rope.positionCount == 2);
        Near(swing.gunTip.position, rope.GetPosition(0));
        Near(swing.grapplePoint, rope.GetPosition(1));

        swing.isGrappling = false;
        Play.Run("frames 1");
        Assert.False(rope.enabled);
    }
}
