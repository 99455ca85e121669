/*
 * Tests possession in the Level scene: charging with F and letting go takes over the object at the
 * pivot, Q and E turn it, and the next F press releases it. The base class's Possess does the
 * placing and the charge. Each test then reads the fan's Animator bools, the WindZone's effector
 * and particles, the lamp's light or the mirror's rotation, along with the signal and audio lines
 * in the output.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

public class PossessionTests : LevelTest
{
    /// <summary>
    /// Hashes for the fan animator's On and Possess bools, read through GetBool.
    /// </summary>
    static readonly int On = Animator.StringToHash("On"), Possessed = Animator.StringToHash("Possess");

    [Fact]
    public void ChargingAndLettingGoPossessesWhatIsAtThePivot_QTurnsIt_FReleasesIt()
    {
        var ghost = Get<GhostController>("Player");
        // Twenty-two frames of walking right bring the pivot onto the fan before the charge.
        Hold(22, KeyCode.RightArrow);
        Hold(40, KeyCode.F);
        Assert.True(ghost.IsCharging());
        // The frame without F is the let-go that fires the beam.
        Hold(1);
        Assert.True(Get<Animator>("Fan").GetBool(Possessed));
        Hold(10, KeyCode.Q);
        // Ten frames of Q turn the fan about 13 to 14 degrees.
        Assert.InRange(Get<Transform>("Fan").eulerAngles.z, 13f, 14f);

        Release();
        Assert.False(ghost.IsPossessing());
        Assert.False(Get<Animator>("Fan").GetBool(Possessed));
    }

    [Fact]
    public void TheBeamPossessesNothingWhenLetGoEarlyOrAimedAway()
    {
        var ghost = Get<GhostController>("Player");
        // From x 2.8, where Possess would place the player for the fan at x 4, twenty frames of
        // charge are too few.
        Player.localPosition = new Vector3(2.8f, 0.5f, 0);
        Hold(20, KeyCode.F);
        Hold(1);
        Assert.False(ghost.IsPossessing());

        // Past the fan and facing right, the beam looks away from it.
        Player.localPosition = new Vector3(5.2f, 0.5f, 0);
        Hold(40, KeyCode.F);
        Hold(1);
        Assert.False(ghost.IsPossessing());
    }

    [Fact]
    public void TheFansWindFollowsPossessionAndItsForceAngleFollowsItsTurn()
    {
        var wind = Get<AreaEffector2D>("WindZone");
        Hold(1);
        // After one frame the fan is on, and its start sound has played at its position.
        Assert.True(Get<Animator>("Fan").GetBool(On));
        Assert.Contains("audio: play FanOn at (4.00, 0.50, 0.00)", Output);

        Possess("Fan");
        // Possessing turns the fan off, so there is no force and no particles, and FanOff plays
        // before FanOn stops.
        Assert.Equal(0f, wind.forceMagnitude);
        Assert.False(Get<Animator>("Fan").GetBool(On));
        Assert.False(Get<ParticleSystem>("WindZone").isEmitting);
        Assert.Contains("audio: play FanOff\naudio: stop FanOn", Output);
        Hold(30, KeyCode.Q);
        // Thirty frames of Q bring the effector's force angle to about 130.
        Assert.InRange(wind.forceAngle, 129f, 131f);
    }

    [Fact]
    public void EachPossessionBehaviourSetsTheWindOverPossessAndRelease()
    {
        // Each row gives the force after one frame, after possessing, after releasing and after
        // possessing again.
        foreach (var (behaviour, expected) in new[] {
            ("AlwaysOn", new[] { 14f, 14f, 14f, 14f }),
            ("ToggleOnPossess", new[] { 14f, 0f, 0f, 14f }),
            ("OnlyWhilePossessed", new[] { 14f, 14f, 0f, 14f }) })
        {
            Engine.Load("Level");
            // The behaviour is set by name as a string before any frame runs.
            Engine.Set(Get<PossessableFan>("Fan"), "possessionBehaviour", behaviour);
            var wind = Get<AreaEffector2D>("WindZone");
            var seen = new List<float>();
            foreach (var step in new System.Action[] { () => Hold(1), () => Possess("Fan"), Release, () => Possess("Fan") })
            {
                step();
                seen.Add(wind.forceMagnitude);
            }
            Assert.Equal(expected, seen);
        }
    }

    [Fact]
    public void StrongWindIsSolidOnlyWhileOnAndScalesParticlesFromTheirBaseWithoutCompounding()
    {
        Engine.Set(Get<PossessableFan>("Fan"), "strongWind", true);
        var collider = Get<Collider2D>("WindZone");
        var main = Get<ParticleSystem>("WindZone").main;
        Hold(1);
        Possess("Fan");
        // Turned off by the first possession, the wind is a trigger; turned back on by the second,
        // it is solid.
        Assert.True(collider.isTrigger);
        Release();
        Possess("Fan");
        Assert.False(collider.isTrigger);
        // After two switches on, the particles still show one scaling from their base values, not
        // a scaling of already scaled ones.
        Assert.Equal((10f, 1f, 0.6f), (main.startSpeed.constant, main.startLifetime.constant, main.startSize.constant));
    }

    [Fact]
    public void PossessingTheLampTogglesItsLightAndSignalsTheChange()
    {
        Hold(1);
        // The lamp starts on, so one possession turns it off.
        Possess("Lamp");
        Assert.False(Get<PossessableLamp>("Lamp").IsOn);
        Assert.False(Get<Light2D>("Light").enabled);
        Assert.Contains("signal: Lamp sends False\naudio: play LampOff", Output);
    }

    [Fact]
    public void TheLampStartsSilentlyAndSkipsCallsThatChangeNothing()
    {
        var lamp = Get<PossessableLamp>("Lamp");
        Hold(1);
        // On the first frame the lamp sends its on signal without playing LampOn.
        Assert.Contains("signal: Lamp sends True", Output);
        Assert.DoesNotContain("LampOn", Output);

        int before = Output.Length;
        lamp.TurnOn();
        lamp.TurnOff();
        lamp.TurnOff();
        // TurnOn on a lit lamp and the second TurnOff write nothing; only the first TurnOff
        // signals and plays.
        Assert.Equal("signal: Lamp sends False\naudio: play LampOff\n", Output[before..]);

        // With toggling turned off, possessing leaves the lamp off, as TurnOff left it.
        Engine.Set(lamp, "possessionToggles", false);
        Possess("Lamp");
        Assert.False(lamp.IsOn);
    }

    [Fact]
    public void TheMirrorTurnsAtItsSpeedWhilePossessedAndNotWhilePausedOrReleased()
    {
        var mirror = Get<Transform>("Mirror");
        Possess("Mirror");
        Hold(30, KeyCode.Q);
        // Thirty frames of Q make 45 degrees, 1.5 per frame, and the mirror turns in place at x
        // 12.
        Assert.InRange(mirror.eulerAngles.z, 44.9f, 45.1f);
        Assert.Equal(12f, mirror.position.x);

        // While paused, ten frames of Q add nothing, and neither do ten after release.
        Hold(1, KeyCode.Escape);
        Hold(10, KeyCode.Q);
        Get<PauseMenu>("PauseMenu").Resume();
        Release();
        Hold(10, KeyCode.Q);
        Assert.InRange(mirror.eulerAngles.z, 44.9f, 45.1f);
    }

    [Fact]
    public void TheMirrorSnapsToTheNearestIncrementOnRelease()
    {
        var mirror = Get<Transform>("Mirror");
        Engine.Set(Get<PossessableMirror>("Mirror"), "snapOnRelease", true);
        Possess("Mirror");
        // Sixty-seven frames at 1.5 per frame make 100.5 degrees, which snaps to 90.
        Hold(67, KeyCode.Q);
        Release();
        Assert.Equal(90f, mirror.eulerAngles.z);

        // 90 less 100 is 350, which snaps to 360, the same as 0.
        Possess("Mirror");
        // The same sixty-seven frames of E turn back by 100.5, from 90 to about 349.5.
        Hold(67, KeyCode.E);
        Release();
        Assert.Equal(0f, mirror.eulerAngles.z);
    }
}
