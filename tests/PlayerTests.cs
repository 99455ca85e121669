/*
 * Checks the player's running, jumping, control and animation in the Level scene by holding keys
 * over counted frames, then reading the Rigidbody2D velocity, the transform and the animator's
 * state list. Several cases reload Level inside a loop, so each timing gets a fresh scene.
 */
using System;
using UnityEngine;
using Xunit;

public class PlayerTests : LevelTest
{
    [Fact]
    public void RunMovesAtMoveSpeedFacingTheWayItWalksWithThePivotOnThatSide()
    {
        // Ten frames reach the full speed of 8, and the pivot sits 0.8 out on the side the player
        // faces.
        Hold(10, KeyCode.RightArrow);
        Assert.Equal(8f, Velocity.x);
        Assert.False(Get<SpriteRenderer>("Player").flipX);
        Assert.Equal(0.8f, Get<Transform>("PivotPoint").localPosition.x);

        // Three frames of LeftArrow reverse the speed to -8 and flip both the sprite and the
        // pivot.
        Hold(3, KeyCode.LeftArrow);
        Assert.Equal(-8f, Velocity.x);
        Assert.True(Get<SpriteRenderer>("Player").flipX);
        Assert.Equal(-0.8f, Get<Transform>("PivotPoint").localPosition.x);
    }

    [Fact]
    public void SpaceJumpsFromTheGroundAtJumpForce()
    {
        // Three idle frames let the player settle on the floor first.
        Hold(3);
        Hold(3, KeyCode.Space);
        Assert.InRange(Velocity.y, 11f, 12f);
    }

    [Fact]
    public void CoyoteTimeAllowsAJumpJustAfterLeavingTheGroundOnly()
    {
        // A jump still works two frames after the floor goes but not nine, which brackets the
        // coyote time.
        foreach (var (framesAfter, jumps) in new[] { (2, true), (9, false) })
        {
            Engine.Load("Level");
            Hold(3);
            UnityEngine.Object.Destroy(GameObject.Find("Floor"));
            Hold(framesAfter);
            Hold(3, KeyCode.Space);
            Assert.Equal(jumps, Velocity.y > 0);
        }
    }

    [Fact]
    public void APressBufferedBeforeLandingJumpsAndAOneFramePressIsNeverLost()
    {
        // Pressed a few steps before landing, the jump goes on landing; pressed too early, it does not.
        foreach (var (justBefore, jumps) in new[] { (true, true), (false, false) })
        {
            Engine.Load("Level");
            Player.localPosition = new Vector3(0, 2f, 0);
            while (justBefore && Player.position.y > 1.1f) Hold(1);
            Hold(1, KeyCode.Space);
            Hold(40);
            // Above y 1 after forty frames means a jump happened.
            Assert.Equal(jumps, Player.position.y > 1f);
        }

        // Whichever frame of the physics step cycle it falls in, a frame with no step included.
        for (int phase = 0; phase < 6; phase++)
        {
            Engine.Load("Level");
            // Delays of 3 to 8 frames move the one-frame press through six positions.
            Hold(3 + phase);
            Hold(1, KeyCode.Space);
            Hold(3);
            Assert.True(Velocity.y > 0, $"phase {phase}");
        }
    }

    [Fact]
    public void FallingIsStrongerAndLettingGoOfSpaceWhileRisingCutsTheJump()
    {
        // Loads afresh, holds Space from the ground for framesHeld frames, and returns the highest
        // y over the next ninety frames.
        float Peak(int framesHeld)
        {
            Engine.Load("Level");
            Hold(3);
            Hold(framesHeld, KeyCode.Space);
            float top = 0;
            for (int i = 0; i < 90; i++, Hold(1)) top = Math.Max(top, Player.position.y);
            return top;
        }
        // A three-frame tap must peak more than one unit below a sixty-frame hold.
        Assert.True(Peak(3) < Peak(60) - 1f);

        Engine.Load("Level");
        // Placed at y 10, the player falls for twelve frames with no key held.
        Player.localPosition = new Vector3(0, 10f, 0);
        Hold(12);
        // Ten steps of plain gravity reach about -2.
        Assert.True(Velocity.y < -4f);
    }

    [Fact]
    public void SetActiveFalseStopsThePlayerOnIdleAndTrueGivesControlBack()
    {
        var player = Get<PlayerController>("Player");
        Hold(5, KeyCode.RightArrow);
        // SetActive is called on the PlayerController; with false, the walk input that follows
        // moves nothing.
        player.SetActive(false);
        float x = Player.position.x;
        Hold(5, KeyCode.RightArrow);
        Assert.Equal(new[] { "Idle" }, States);
        Assert.Equal(x, Player.position.x);

        player.SetActive(true);
        Hold(5, KeyCode.RightArrow);
        Assert.Equal(new[] { "Walk" }, States);
        Assert.True(Player.position.x > x);
    }

    [Fact]
    public void TheAnimatorShowsOnlyTheHighestRankedState()
    {
        // Holding F turns idle and walk into their charge forms, Jump outranks both, and Fall
        // shows once the vertical velocity drops below zero.
        Hold(5, KeyCode.F);
        Assert.Equal(new[] { "ChargeIdle" }, States);
        Hold(5, KeyCode.F, KeyCode.RightArrow);
        Assert.Equal(new[] { "ChargeWalk" }, States);
        Hold(4, KeyCode.F, KeyCode.Space);
        Assert.Equal(new[] { "Jump" }, States);
        while (Velocity.y >= 0) Hold(1, KeyCode.F);
        Hold(1, KeyCode.F);
        Assert.Equal(new[] { "Fall" }, States);

        // While possessing, Possess stays on top even with Space held.
        Possess("Fan");
        Hold(4, KeyCode.Space);
        Assert.Equal(new[] { "Possess" }, States);
    }
}
