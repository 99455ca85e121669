/*
 * Drives the pause menu in the Level scene that the base class loads, through Escape presses and
 * direct calls. Each check reads the time scale, the menu and popup objects, the five CRT values
 * gathered by Crt and the audio lines in the captured console. Timing matters: a flash follows
 * each pause or resume, and the settled look shows only five frames later, so assertions sit after
 * Hold(1) or Hold(5). The last two tests load a bare scene to check the warnings, and broadcast
 * OnDrawGizmosSelected to check the gizmo output.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using Xunit;

public class PauseMenuTests : LevelTest
{
    /// <summary>
    /// Evaluated on every access, so after Engine.Load it looks up the PauseMenu of whatever scene
    /// is loaded then.
    /// </summary>
    PauseMenu Menu => Get<PauseMenu>("PauseMenu");

    /// <summary>
    /// The tuple order is screen bend, scanline strength, noise alpha, vignette size and
    /// brightness, matching the five-value literals compared below.
    /// </summary>
    static (float, float, float, float, float) Crt =>
        (Program.Crt.screenBend, Program.Crt.scanlinesStrength, Program.Crt.noiseAlpha, Program.Crt.vignetteSize, Program.Crt.brightness);

    [Fact]
    public void EscapePausesWithTheFlashThenThePausedLookAndResumeFlashesBackToDefault()
    {
        // One frame with Escape held is enough to pause, and the flash values are read in that
        // same frame.
        Hold(1, KeyCode.Escape);
        Assert.True(Menu.pauseMenuUI.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains("audio: play Static\n", Output);
        Assert.Equal((0.6f, 1f, 1f, 0.8f, 1.6f), Crt);
        // Five more frames end the flash; the quit test shows the same span, with its scene change
        // landing on the fifth frame.
        Hold(5);
        Assert.Equal((0.3f, 0.6f, 0.4f, 0.5f, 0.7f), Crt);

        // Resume restores the time scale at once and sets brightness 1.4; five frames later the
        // default look has settled and Static2 has played.
        Menu.Resume();
        Assert.False(Menu.pauseMenuUI.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(1.4f, Program.Crt.brightness);
        Hold(5);
        Assert.Equal((0.1f, 0.2f, 0.1f, 0.2f, 1f), Crt);
        Assert.Contains("audio: play Static2", Output);
    }

    [Fact]
    public void EscapeWhilePausedChangesNothingAndPausingWithinTheResumeFlashSkipsTheSecondStatic()
    {
        Hold(1, KeyCode.Escape);
        Hold(5);
        // Escape while already paused must neither replay the static nor disturb the paused
        // brightness of 0.7.
        Hold(1, KeyCode.Escape);
        Assert.Equal(1, Count("audio: play Static\n"));
        Assert.Equal(0.7f, Program.Crt.brightness);

        Menu.Resume();
        // Pausing two frames into the resume flash cancels it, so Static2 never plays and the
        // paused look holds ten frames on.
        Hold(2);
        Menu.Pause();
        Hold(10);
        Assert.DoesNotContain("Static2", Output);
        Assert.Equal(0.7f, Program.Crt.brightness);

        // The tutorial pause shows no menu and plays nothing.
        Menu.Resume();
        // Ten frames let the resume flash finish before the tutorial pause.
        Hold(10);
        // The output length is kept so that Output[before..] holds only what PauseTutorial and the
        // next ten frames wrote.
        int before = Output.Length;
        Menu.PauseTutorial();
        Hold(10);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(Menu.pauseMenuUI.activeSelf);
        Assert.Equal("", Output[before..]);
        // Brightness 0.7 still appears, so the tutorial pause sets the paused look without the
        // flash, menu or sound.
        Assert.Equal(0.7f, Program.Crt.brightness);
    }

    [Fact]
    public void RestartAsksThenRestoresTheDefaultLookReloadsTheLevelAndStopsTheAudio()
    {
        var player = Get<PlayerController>("Player");
        Hold(1, KeyCode.Escape);
        // Four frames leave the pause flash one frame short of ending.
        Hold(4);
        Menu.Restart();
        Assert.True(Menu.confirmPopupUI.activeSelf);
        Assert.False(Menu.pauseMenuUI.activeSelf);

        // The Contains string requires the stop of every audio group to be followed directly by
        // the static stop.
        Menu.ConfirmYes();
        Assert.Equal(1f, Time.timeScale);
        Assert.Contains("audio: stop all of Music, UI, Ambience, SFX, VoiceOver\naudio: stop Static", Output);
        // The pause flash, due in this frame, was stopped and does not apply the paused look.
        Hold(1);
        Assert.Equal(1f, Program.Crt.brightness);
        // A destroyed Unity object converts to false, so the old player is gone while a new one is
        // found by name.
        Assert.False(player);
        Assert.NotNull(Get<PlayerController>("Player"));
    }

    [Fact]
    public void ConfirmNoReturnsToTheMenuAndASecondConfirmYesOnlyHidesThePopup()
    {
        Menu.Pause();
        Menu.QuitToMainMenu();
        Menu.ConfirmNo();
        Assert.True(Menu.pauseMenuUI.activeSelf);
        Assert.False(Menu.confirmPopupUI.activeSelf);

        Menu.Restart();
        Menu.ConfirmYes();
        // The popup is shown again by hand; the second Yes only hides it, since the stop-all line
        // appears once in total.
        Menu.confirmPopupUI.SetActive(true);
        Menu.ConfirmYes();
        Assert.False(Menu.confirmPopupUI.activeSelf);
        Assert.Equal(1, Count("audio: stop all of"));
    }

    [Fact]
    public void QuitAsksThenFlashesRemovesThePlayerAndLoadsTheMainMenu()
    {
        var player = Get<PlayerController>("Player");
        Menu.Pause();
        Menu.QuitToMainMenu();
        Assert.True(Menu.confirmPopupUI.activeSelf);

        // Yes on quit applies the flash brightness 1.6 at once, and the static sound is written
        // after the audio stop.
        Menu.ConfirmYes();
        Assert.Equal(1.6f, Program.Crt.brightness);
        Assert.Contains("audio: stop all of", Output);
        Assert.EndsWith("audio: play Static\n", Output);
        // The player survives four frames and is gone on the fifth, when MainMenu is the active
        // scene.
        Hold(4);
        Assert.True(player);
        Hold(1);
        Assert.False(player);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void WithoutACameraItsDataOrTheFeatureThePauseMenuWarnsAndStillPauses()
    {
        // Each case builds less of the camera setup, so the menu names a different missing piece
        // each time.
        foreach (var (camera, warning) in new (Action<GameObject>, string)[] {
            (null, "No main camera found"),
            (c => c.AddComponent<Camera>(), "Camera has no UniversalAdditionalCameraData"),
            (c => { c.AddComponent<Camera>(); c.AddComponent<UniversalAdditionalCameraData>().scriptableRenderer = new ScriptableRenderer(); },
                "CRTRendererFeature not found") })
        {
            Engine.Register("Bare", () =>
            {
                // With a null action no camera object is made at all.
                camera?.Invoke(new GameObject("Camera"));
                var menu = new GameObject("PauseMenu").AddComponent<PauseMenu>();
                // The crtPauseFlashSettings field is set by name so that the menu has a
                // CRTSettings asset to flash with.
                Engine.Set(menu, "crtPauseFlashSettings", ScriptableObject.CreateInstance<CRTSettings>());
                (menu.pauseMenuUI, menu.confirmPopupUI) = (new GameObject("PauseMenuUI"), new GameObject("ConfirmPopupUI"));
            });
            Engine.Load("Bare");
            Assert.Contains(warning, Output);
            Hold(1, KeyCode.Escape);
            Hold(5);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(Menu.pauseMenuUI.activeSelf);
            // Nothing here resumes, so the time scale is reset before the next case.
            Time.timeScale = 1f;
        }
    }

    [Fact]
    public void SelectedObjectsDrawTheirGizmos()
    {
        // Both flags are set by name and one frame runs before the broadcast.
        Engine.Set(Get<PossessableFan>("Fan"), "strongWind", true);
        Engine.Set(Get<PossessableMirror>("Mirror"), "snapOnRelease", true);
        Hold(1);
        Engine.Broadcast("OnDrawGizmosSelected");
        Assert.Contains("gizmo: wire cube at (0.00, 0.00, 0.00) size (0.60, 0.20, 0.00) RGBA(0, 1, 0, 1)", Output);
        Assert.Contains("gizmo: line (4.00, 0.50, 0.00) to (4.00, 2.00, 0.00) RGBA(0.3, 0.8, 1, 0.8)", Output);
        Assert.Contains("gizmo: wire sphere at (4.00, 1.30, 0.00) radius 0.15 RGBA(1, 0.4, 0, 0.6)", Output);
        Assert.Contains("gizmo: wire sphere at (8.00, 0.50, 0.00) radius 0.2 RGBA(1, 0.9, 0.3, 0.8)", Output);
        // Eight lines start at x 12, where the mirror stands, so they are counted rather than
        // listed.
        Assert.Equal(8, Count("gizmo: line (12.00, 0.50, 0.00)"));
    }
}
