/*
 * Freezes and unfreezes the game and runs the confirm-then-restart or quit-to-menu flow, pairing
 * each change with a brief CRT post-process flash before settling on the target look. Escape or
 * PauseTutorial sets timeScale to 0 and starts a flash-then-paused coroutine, and Resume sets it
 * back to 1 and runs a flash-then-default coroutine. Restart and QuitToMainMenu only record a
 * pending action and swap the pause panel for the confirm popup; ConfirmYes then carries out that
 * action and ConfirmNo cancels it. Every CRT change goes through one renderer feature found by
 * reflection in Awake, and if none is found every CRT call does nothing.
 */
using System.Collections;
using Ami.BroAudio;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Reflection;

public class PauseMenu : MonoBehaviour
{
    [SerializeField] private SoundID StaticSfx;
    [SerializeField] private SoundID StaticSfx2;
    [SerializeField] private PlayerController Player;
    [Header("UI")]
    public GameObject pauseMenuUI;
    [Tooltip("Popup panel shown when Restart or Quit is pressed. Wire Yes->ConfirmYes, No->ConfirmNo.")]
    public GameObject confirmPopupUI;

    [Header("Scenes")]
    [Tooltip("Exact name of your main menu scene as it appears in Build Settings.")]
    [SerializeField] private string mainMenuSceneName = "MainMenu";

    [Header("CRT Settings")]
    [Tooltip("Held for the entire time the game is paused.")]
    [SerializeField] private CRTSettings crtPausedSettings;
    [Tooltip("Flashed briefly at the moment pause OPENS, then switches to Paused settings.")]
    [SerializeField] private CRTSettings crtPauseFlashSettings;
    [Tooltip("Flashed briefly at the moment the menu CLOSES, then restores Default settings.")]
    [SerializeField] private CRTSettings crtResumeFlashSettings;
    [Tooltip("Restored after the resume flash. Use the same asset as CameraController's crtDefaultSettings.")]
    [SerializeField] private CRTSettings crtDefaultSettings;

    [Tooltip("How long (seconds) the pause-flash is held before switching to Paused settings.")]
    [SerializeField] private float crtPauseFlashDuration = 0.08f;
    [Tooltip("How long (seconds) the resume-flash is held before restoring Default settings.")]
    [SerializeField] private float crtResumeFlashDuration = 0.08f;

    /// <summary>
    /// Restart or QuitToMainMenu sets this and ConfirmYes reads it, so one popup with a single
    /// Yes/No pair serves both actions; either answer resets it to None.
    /// </summary>
    private enum PendingAction { None, Restart, QuitToMenu }
    private PendingAction pendingAction = PendingAction.None;

    private bool isPaused = false;
    /// <summary>
    /// Stays null when InitCRTFeature fails, which turns ApplyCRTSettings into a no-op instead of
    /// an error.
    /// </summary>
    private CRTFilter.CRTRendererFeature crtFeature;
    /// <summary>
    /// Handles to the running flash coroutines, kept so a new pause or resume can stop the other
    /// one; otherwise a late resume flash could restore the default look while the game is paused.
    /// </summary>
    private Coroutine crtPauseFlashCoroutine;
    private Coroutine crtResumeFlashCoroutine;

    void Awake()
    {
        InitCRTFeature();
        confirmPopupUI?.SetActive(false);
    }

    void Update()
    {
        // Escape only opens the menu; closing it goes through Resume.
        if (Input.GetKeyDown(KeyCode.Escape) && !isPaused)
        {
            Pause();
        }
    }

    // --- Tutorial pause (no UI, no audio) ---

    public void PauseTutorial()
    {
        Time.timeScale = 0f;
        isPaused = true;

        if (crtResumeFlashCoroutine != null) StopCoroutine(crtResumeFlashCoroutine);
        if (crtPauseFlashCoroutine != null) StopCoroutine(crtPauseFlashCoroutine);
        // Same CRT sequence as Pause, but with no menu and no sound; Resume still undoes it by
        // restoring time and running the resume flash.
        crtPauseFlashCoroutine = StartCoroutine(FlashThenPause());
    }

    // --- Main Pause menu (with UI + UI audio) ---

    public void Pause()
    {
        BroAudio.Play(StaticSfx);
        pauseMenuUI.SetActive(true);
        Time.timeScale = 0f;
        isPaused = true;

        if (crtResumeFlashCoroutine != null) StopCoroutine(crtResumeFlashCoroutine);
        if (crtPauseFlashCoroutine != null) StopCoroutine(crtPauseFlashCoroutine);
        crtPauseFlashCoroutine = StartCoroutine(FlashThenPause());
    }

    public void Resume()
    {
        pauseMenuUI.SetActive(false);
        Time.timeScale = 1f;
        isPaused = false;

        if (crtPauseFlashCoroutine != null) StopCoroutine(crtPauseFlashCoroutine);
        if (crtResumeFlashCoroutine != null) StopCoroutine(crtResumeFlashCoroutine);
        crtResumeFlashCoroutine = StartCoroutine(FlashThenDefault());
    }

    public void Restart()
    {
        pendingAction = PendingAction.Restart;
        pauseMenuUI?.SetActive(false);
        confirmPopupUI?.SetActive(true);
    }

    public void QuitToMainMenu()
    {
        pendingAction = PendingAction.QuitToMenu;
        pauseMenuUI?.SetActive(false);
        confirmPopupUI?.SetActive(true);
    }

    public void ConfirmYes()
    {
        confirmPopupUI?.SetActive(false);

        switch (pendingAction)
        {
            case PendingAction.Restart:
                pauseMenuUI.SetActive(false);
                // timeScale is global and survives a scene load, so it is reset before reloading
                // or the new scene would start frozen.
                Time.timeScale = 1f;
                isPaused = false;
                // Stops any flash still running so it can't apply CRT settings after the default
                // look is restored.
                StopAllCoroutines();
                // The renderer feature is not reloaded with the scene, so the default look is
                // reapplied here or the reloaded level would keep the paused CRT look.
                ApplyCRTSettings(crtDefaultSettings);
                SceneManager.LoadScene(SceneManager.GetActiveScene().name);
                BroAudio.Stop(BroAudioType.Music | BroAudioType.UI | BroAudioType.Ambience | BroAudioType.SFX | BroAudioType.VoiceOver);
                break;
            case PendingAction.QuitToMenu:
                pauseMenuUI.SetActive(false);
                // This must run before the StartCoroutine below, or it would cancel the scene-load
                // coroutine as well.
                StopAllCoroutines();
                Time.timeScale = 1f;
                isPaused = false;
                BroAudio.Stop(BroAudioType.Music | BroAudioType.UI | BroAudioType.Ambience | BroAudioType.SFX | BroAudioType.VoiceOver);
                StartCoroutine(FlashThenLoadScene(mainMenuSceneName));
                break;

        }

        // Also reached for None, where a Yes press only hides the popup.
        pendingAction = PendingAction.None;
    }

    public void ConfirmNo()
    {
        confirmPopupUI?.SetActive(false);
        // Cancelling returns to the pause panel, and time stays frozen because timeScale was never
        // changed.
        pauseMenuUI?.SetActive(true);
        pendingAction = PendingAction.None;
    }

    private IEnumerator FlashThenPause()
    {
        ApplyCRTSettings(crtPauseFlashSettings);
        // A realtime wait is required because timeScale is 0 here; a scaled wait would never
        // finish while paused.
        yield return new WaitForSecondsRealtime(crtPauseFlashDuration);
        ApplyCRTSettings(crtPausedSettings);
        // Cleared so the stop checks in Pause and Resume skip a coroutine that has already
        // finished.
        crtPauseFlashCoroutine = null;
    }

    private IEnumerator FlashThenDefault()
    {
        ApplyCRTSettings(crtResumeFlashSettings);
        yield return new WaitForSecondsRealtime(crtResumeFlashDuration);
        ApplyCRTSettings(crtDefaultSettings);
        crtResumeFlashCoroutine = null;
        BroAudio.Play(StaticSfx2);
    }

    private IEnumerator FlashThenLoadScene(string sceneName)
    {
        // Plays after the BroAudio.Stop in ConfirmYes, so this static burst is the only sound
        // during the quit flash; the pause-flash look and duration are reused before the load.
        BroAudio.Play(StaticSfx);
        ApplyCRTSettings(crtPauseFlashSettings);
        yield return new WaitForSecondsRealtime(crtPauseFlashDuration);
        Destroy(Player);
        SceneManager.LoadScene(sceneName);
    }

    private void InitCRTFeature()
    {
        var cam = Camera.main;
        if (cam == null)
        {
            Debug.LogWarning("PauseMenu: No main camera found — CRT feature unavailable.");
            return;
        }

        var additionalData = cam.GetUniversalAdditionalCameraData();
        if (additionalData == null)
        {
            Debug.LogWarning("PauseMenu: Camera has no UniversalAdditionalCameraData.");
            return;
        }

        // rendererFeatures is looked up by reflection with public and non-public flags; a null
        // result means the property doesn't exist on this renderer type.
        var prop = typeof(ScriptableRenderer).GetProperty(
            "rendererFeatures",
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

        if (prop == null)
        {
            Debug.LogWarning("PauseMenu: Could not access rendererFeatures. URP version may differ.");
            return;
        }

        var features = prop.GetValue(additionalData.scriptableRenderer) as List<ScriptableRendererFeature>;
        if (features == null) return;

        // Takes the first CRTRendererFeature on the main camera's renderer and ignores any later
        // ones.
        foreach (var f in features)
        {
            if (f is CRTFilter.CRTRendererFeature crt)
            {
                crtFeature = crt;
                break;
            }
        }

        if (crtFeature == null)
            Debug.LogWarning("PauseMenu: CRTRendererFeature not found on the camera's renderer.");
    }

    private void ApplyCRTSettings(CRTSettings settings)
    {
        // A settings field left empty in the inspector is skipped the same way, so any of the four
        // CRT assets may be unset.
        if (crtFeature == null || settings == null) return;
        settings.ApplyTo(crtFeature);
    }
}
