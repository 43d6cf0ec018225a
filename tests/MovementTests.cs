/*
 * Drives the first player's body, child 0 of NetworkPlayer0, through walking, looking, sprinting,
 * jumping, crouching, wall running, gun sway, slides, a ramp and a bouncy square. It also checks
 * that only an unpaused owner responds to input. The short properties re-read the body, rigidbody
 * and camera on every access, and Near compares doubles within a tolerance, 0.01 by default.
 */
using UnityEngine;
using Xunit;

public class MovementTests
{
    static Transform Body => Program.Find("NetworkPlayer0").transform.GetChild(0);
    static Rigidbody Rb => Body.GetComponent<Rigidbody>();
    static movement Move => Body.GetComponent<movement>();
    static Transform View => Move.playerCamera.transform;
    static Vector3 P => Body.position;
    static Vector3 V => Rb.linearVelocity;
    static void Near(double want, double got, double within = 0.01) => Assert.Equal(want, got, within);
    /// <summary>
    /// This is the angle in degrees between the gun's rotation and the camera's, which is how far
    /// the sway lags the view.
    /// </summary>
    static float Off(Transform gun) => Quaternion.Angle(gun.rotation, View.rotation);

    // Hosts, then sets the landed body there to save a long walk.
    static void HostAt(float x, float y, float z)
    {
        Play.Host();
        // Thirty frames pass before the body is moved.
        Play.Run("frames 30");
        Body.position = new Vector3(x, y, z);
    }

    [Fact]
    public void PlayerWalksLooksSprintsJumpsAndCrouches()
    {
        Play.Host();
        Play.Run("slide SensitivitySlider 30", "frames 30", "down W", "frames 30", "up W");
        // Thirty frames of walking cover 5 units, the baseline that the later walk and sprint
        // distances are compared against.
        Near(5, P.z);
        // The player's own eye renderers stay hidden, while a remote copy's are shown.
        Assert.False(Move.EyeLeft.enabled || Move.EyeRight.enabled);

        // A horizontal 60 turns the body to face -z. Vertical 100 and -100 push the view to
        // straight up and straight down, the pitch limits.
        Play.Run("mouse 60 0", "frames 1", "mouse 0 100", "frames 2");
        Near(-1, Body.forward.z);
        Near(1, View.forward.y);
        Play.Run("mouse 0 -100", "frames 2");
        Near(-1, View.forward.y);
        Play.Run("mouse 0 0", "down W", "down LeftControl", "frames 1");

        float z = P.z;
        Play.Run("frames 30");
        // Sprinting covers 12.5 units in 30 frames, 2.5 times the walking 5. It heads toward -z
        // because the body now faces that way.
        Near(z - 12.5, P.z);
        Play.Run("down Space", "frames 1", "up Space");
        z = P.z;
        Play.Run("frames 12");
        Near(z - 2, P.z);
        Play.Run("up W", "up LeftControl", "frames 30");
        // An ordinary jump's landing leaves the landing sound silent.
        Assert.False(Move.landingSound.isPlaying);

        Play.Run("down Space", "frames 25");
        Assert.True(V.y < 0);
        Play.Run("frames 15", "up Space");
        // Space is held the whole time, and the player is falling at frame 25 but rising again by
        // frame 40.
        Assert.True(V.y > 0);
        Play.Run("frames 40", "down LeftShift", "frames 1");
        Assert.Equal(0.5, Body.localScale.y);
        // Crouching halves the body's height scale and brings its centre down to 0.5.
        Near(0.5, P.y);
        Play.Run("up LeftShift", "frames 2");
        Assert.Equal(1, Body.localScale.y);
    }

    [Fact]
    public void WallRunTiltsTheCameraAndAWallJumpLeavesIt()
    {
        Play.Host();
        Play.Run("frames 30", "down W", "frames 30", "up W", "down D", "frames 40", "up D");
        // The earlier strafe places the player beside a wall. Running forward and jumping then
        // starts the wall run.
        Play.Run("down W", "down Space", "frames 1", "up Space", "frames 60");
        Assert.True(Move.wallRunning);
        Near(Move.tiltAngle, View.eulerAngles.z, 0.5);
        // During the run the camera rolls by tiltAngle and widens to 65, against the normal 60
        // checked later.
        Near(65, Move.playerCamera.fieldOfView, 0.5);

        wallRunning wall = Body.GetComponent<wallRunning>();
        Play.Run("down Space", "frames 1", "up Space", "up W");
        Assert.True(wall.exitingWall && !Move.wallRunning);
        // The wall jump sets exitingWall and throws the player left faster than 10 and upward
        // faster than 5.
        Assert.True(V.x < -10 && V.y > 5);
        Play.Run("frames 70");
        Assert.False(wall.exitingWall);
        Near(0, View.right.y);
        Near(60, Move.playerCamera.fieldOfView, 0.1);
        float z = P.z;
        Play.Run("down W", "frames 30");
        // Walking again covers the same 5 units in 30 frames as at the start.
        Near(z + 5, P.z);
    }

    [Fact]
    public void GunSwaysWithTheMouseThenCatchesUpAndBreathes()
    {
        Play.Host();
        Transform gun = Program.Find("GrappleGun").transform;
        Play.Run("frames 30");
        // This rest height is the reference for the final check.
        float breath = gun.localPosition.y;
        Play.Run("mouse 6 0", "frames 1");
        float first = Off(gun);
        Play.Run("frames 20");
        // On the first frame the gun lags the view by about 1 degree.
        Near(1, first, 0.05);
        // Over 20 more frames of turning, the lag grows by more than a degree but stays under 6.
        Assert.True(Off(gun) > first + 1 && Off(gun) < 6);
        Play.Run("mouse 0 0", "frames 60");
        Assert.True(Off(gun) < 0.1f);
        // Once the mouse stops, the gun catches up to within 0.1 degree. Its height rises above
        // the rest value but stays below 0.001.
        Assert.True(gun.localPosition.y > breath && gun.localPosition.y < 0.001f);
    }

    [Fact]
    public void SlidesAddSpeedUpToTheCapAndAFastLandingCrunchesBones()
    {
        HostAt(-95, 1, -50);
        Play.Run("mouse 45 0", "frames 1", "mouse 0 0", "down W", "down LeftShift", "frames 1");
        // After a 45-degree turn, the first slide sets x speed to 40 and starts a 0.5 cooldown.
        Near(40, V.x);
        Near(0.5, Move.GetSlideCooldown());
        Play.Run("up LeftShift", "frames 5", "down LeftShift", "frames 1");
        // Sliding again after only 5 frames gives no boost, because the cooldown has not run out.
        Assert.True(V.x < 40);
        for (int i = 0; i < 4; i++)
        {
            float speed = V.magnitude;
            Play.Run("up LeftShift", "frames 24", "down LeftShift", "frames 1");
            // Each slide taken 24 frames after the last adds speed.
            Assert.True(V.magnitude > speed);
        }
        Play.Run("frames 1");
        // After four more boosts the speed holds at the cap of 100.
        Near(100, V.magnitude);

        Play.Run("up LeftShift", "up W", "frames 2", "down Space", "frames 20", "up Space");
        Assert.False(Move.bonesCrunchingSound.isPlaying);
        Play.Run("frames 25");
        // No crunch sounds while airborne. After landing at this speed, the crunch, landing sound
        // and particles all play.
        Assert.True(Move.bonesCrunchingSound.isPlaying && Move.landingSound.isPlaying && Move.landingParticles.isPlaying);
    }

    [Fact]
    public void ShiftOnTheRampSlidesDownIt()
    {
        HostAt(-20, 4, 10);
        Play.Run("down LeftShift", "frames 30");
        // Sliding on the ramp removes all damping, so the body moves down the slope freely.
        Assert.Equal(0, Rb.linearDamping);
        Play.Run("frames 30");
        Assert.True(P.z < 7 && V.z < -15);
    }

    [Fact]
    public void BouncySquareThrowsUpByOneAndAHalfTimesTheLandingSpeed()
    {
        HostAt(-8, 10, -8);
        float speed = 0;
        // Frames are stepped until vertical velocity turns upward, with a limit of 100. speed
        // holds the magnitude from the last frame before the bounce.
        for (int i = 0; i < 100 && V.y <= 0; i++, Play.Run("frames 1")) speed = V.magnitude;
        // The bounce sends the player up at 1.5 times that speed, so a landing at 20 throws upward
        // at 30.
        Near(1.5 * speed, V.y);
        Assert.True(speed > 15 && Move.landingSound.isPlaying && Move.landingParticles.isPlaying);
        Assert.True(Move.bouncyParticles.isPlaying && !Move.bonesCrunchingSound.isPlaying);
        // The bounce particles appear 1 unit below the body's centre.
        Near(P.y - 1, Move.bouncyParticles.transform.position.y);
    }

    [Fact]
    public void LeftWallRollsTheOtherWayAndLettingGoOfWEndsIt()
    {
        HostAt(7, 1, 5);
        Play.Run("down W", "down Space", "frames 1", "up Space", "frames 60");
        Assert.True(Move.wallRunning && !Rb.useGravity);
        // Here the roll is negative, and eulerAngles wraps it into 0 to 360, so a tilt of 15 reads
        // as 345.
        Near(360 - Move.tiltAngle, View.eulerAngles.z, 0.5);
        Play.Run("up W", "frames 2");
        // Letting go of W ends the wall run within two frames and turns gravity back on.
        Assert.True(!Move.wallRunning && Rb.useGravity);
    }

    [Fact]
    public void OnlyTheUnpausedOwnerIsDriven()
    {
        Play.Host();
        Play.Run("join 3 0 3", "frames 30");
        Transform remote = Program.Find("NetworkPlayer1").transform.GetChild(0);
        Vector3 there = remote.position;
        Play.Run("down W", "frames 10", "up W");
        // Input on the host leaves the joined player's body in place, because only the owner is
        // driven.
        Assert.Equal(there, remote.position);
        Assert.True(remote.GetComponent<movement>().EyeLeft.enabled);

        Play.Run("down Escape", "frames 1", "up Escape");
        Vector3 at = P;
        Quaternion look = View.rotation;
        Play.Run("down W", "down Space", "down LeftShift", "mouse 5 5", "frames 30");
        // While paused, movement, jump, crouch and look input change neither position, view nor
        // height scale.
        Assert.True(at == P && look.Equals(View.rotation) && Body.localScale.y == 1);
    }
}
