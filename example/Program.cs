// The host's part, which Unity plays in the game: it loads the scene built in code below, holds the
// keys read from standard input for each frame, clicks buttons and sets inspector fields on request,
// draws the gizmos of selected objects and prints one status line after each line of input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ami.BroAudio;
using CRTFilter;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

/// <summary>
/// Main reads one line per step: a call, set or gizmos command acts at once and runs no frame,
/// while any other line lists held keys with an optional xN repeat count, which Run turns into that
/// many Engine.Frame calls.
/// </summary>
public static class Program
{
    /// <summary>
    /// Layer numbers, made into masks by 1 &lt;&lt; n: ground gives 256 for the ground check and
    /// possessables give 1024 for the beam, and Physics2D.OverlapBox matches a collider when mask
    /// &amp; 1 &lt;&lt; its layer is nonzero.
    /// </summary>
    const int GroundLayer = 8, PossessableLayer = 10;
    static readonly string[] PlayerStates = { "Possess", "Jump", "Fall", "ChargeWalk", "ChargeIdle", "Walk", "Idle" };

    // The renderer asset outlives a scene, as in Unity, so its values carry over a reload.
    public static readonly CRTRendererFeature Crt = ScriptableObject.CreateInstance<CRTRendererFeature>();

    public static void Main()
    {
        // Interpolated floats follow the current culture, so this keeps the decimal point a dot in
        // every status line.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        RegisterScenes();
        Engine.Load("Level");
        int frame = 0;
        // Status is the loop's step, so a status line follows every input line, even one that
        // failed; an empty line splits to no words and runs one frame with no keys held.
        for (string line; (line = Console.ReadLine()) != null; Status(frame))
        {
            // On an exception frame does not grow, and the error prints ahead of that line's
            // status.
            try { frame += Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)); }
            catch (Exception e) { Console.WriteLine($"error: {e.Message}"); }
        }
    }

    /// <summary>
    /// Loading MainMenu clears every object and builds none, so after it Status prints only the
    /// frame, the scene name and timeScale.
    /// </summary>
    public static void RegisterScenes()
    {
        Engine.Register("Level", BuildLevel);
        // The main menu is not this project's code.
        Engine.Register("MainMenu", () => { });
    }

    // Returns the number of frames run.
    static int Run(string[] words)
    {
        switch (words.FirstOrDefault())
        {
            case "call":
                // On picks the first script on the named object with a public method of that name;
                // the words after the method name fill its parameters, each converted to the
                // parameter's type, so a bool takes true or false.
                var script = On(words[1], s => s.GetType().GetMethod(words[2]) != null);
                var method = script.GetType().GetMethod(words[2]);
                method.Invoke(script, method.GetParameters().Select((p, i) => Engine.Convert(words[3 + i], p.ParameterType)).ToArray());
                return 0;
            case "set":
                // The field may be private or declared on a base class, because Engine.Field walks
                // up the type chain; Engine.Set parses the word for the field's type.
                Engine.Set(On(words[1], s => Engine.Field(s, words[2]) != null), words[2], words[3]);
                return 0;
            case "gizmos":
                Engine.Broadcast("OnDrawGizmosSelected");
                return 0;
        }
        // Example: D Space x3 holds D and Space for three frames and returns 3; GetKeyDown is true
        // in the first frame only, and only if the frame before did not hold the key. A later xN
        // word replaces an earlier one, and x0 runs nothing.
        int count = 1;
        var keys = new List<KeyCode>();
        foreach (var word in words)
            if (word[0] == 'x') count = int.Parse(word[1..]);
            else keys.Add(Enum.Parse<KeyCode>(word));
        for (int i = 0; i < count; i++) Engine.Frame(keys.ToArray());
        return count;
    }

    /// <summary>
    /// A missing object throws ArgumentException, and an object with no matching script makes First
    /// throw; Main prints either as an error.
    /// </summary>
    static MonoBehaviour On(string name, Func<MonoBehaviour, bool> has) =>
        (GameObject.Find(name) ?? throw new ArgumentException($"no object {name}")).GetComponents<MonoBehaviour>().First(has);

    public static T Get<T>(string name) where T : class => GameObject.Find(name)?.GetComponent<T>();

    public static string[] States(Animator animator) => PlayerStates.Where(s => animator.GetBool(Animator.StringToHash(s))).ToArray();

    static void Status(int frame)
    {
        var parts = new List<string> { $"frame {frame} {SceneManager.GetActiveScene().name}" };
        if (Get<PlayerController>("Player") is { } player)
        {
            parts.Add($"player {(Vector2)player.transform.position} v {player.GetComponent<Rigidbody2D>().linearVelocity}"
                + $" {string.Join(",", States(player.GetComponent<Animator>()))}"
                + $" flipX {player.GetComponent<SpriteRenderer>().flipX} pivot {Get<Transform>("PivotPoint").localPosition.x:0.00}");
        }
        parts.Add($"timeScale {Time.timeScale}");
        if (Get<PauseMenu>("PauseMenu") is { } menu)
            parts.Add($"menu {menu.pauseMenuUI.activeSelf} popup {menu.confirmPopupUI.activeSelf}");
        // Crt is static, so these are the values last written to it, whatever scene wrote them.
        if (Camera.main)
            parts.Add($"crt {Crt.screenBend} {Crt.scanlinesStrength} {Crt.noiseAlpha} {Crt.vignetteSize} {Crt.brightness}");
        if (Get<AreaEffector2D>("WindZone") is { } wind)
            parts.Add($"fan force {wind.forceMagnitude} angle {wind.forceAngle:0.#} trigger {wind.GetComponent<Collider2D>().isTrigger}"
                + $" emitting {wind.GetComponent<ParticleSystem>().isEmitting}");
        if (Get<PossessableLamp>("Lamp") is { } lamp)
            parts.Add($"lamp on {lamp.IsOn} light {Get<Light2D>("Light").enabled}");
        if (Get<Transform>("Mirror") is { } mirror)
            parts.Add($"mirror {mirror.eulerAngles.z:0.#}");
        Console.WriteLine(string.Join(" | ", parts));
    }

    /// <summary>What the level's scene holds, with the fields its inspector sets.</summary>
    public static void BuildLevel()
    {
        // While Engine.Load runs this, AddComponent sends no Awake, so Wire sets every script's
        // fields before the Awake broadcast that follows the build.
        var camera = Make("Main Camera", new Vector3(0, 0, -10));
        camera.AddComponent<Camera>();
        camera.AddComponent<UniversalAdditionalCameraData>().scriptableRenderer = new ScriptableRenderer(Crt);
        // The floor spans x from -10 to 30 with its top at y 0; the player, 1 high at y 0.5,
        // starts with its bottom on that top, and its layer 0 is in neither mask.
        Solid("Floor", new Vector3(10, -0.5f, 0), new Vector2(40, 1), GroundLayer);

        var player = Solid("Player", new Vector3(0, 0.5f, 0), new Vector2(0.8f, 1), 0);
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<SpriteRenderer>();
        player.AddComponent<Animator>();
        // PivotPoint is a child, so its world position is the player's plus (0.8, 0, 0); the ghost
        // and the controller get this one Transform.
        var pivot = Make("PivotPoint", new Vector3(0.8f, 0, 0), player).transform;
        var ghost = Wire<GhostController>(player, "pivotPoint", pivot, "possessableLayer", (LayerMask)(1 << PossessableLayer));
        var controller = Wire<PlayerController>(player, "groundCheck", Make("GroundCheck", new Vector3(0, -0.5f, 0), player).transform,
            "groundLayer", (LayerMask)(1 << GroundLayer), "ghostController", ghost, "pivotPoint", pivot);

        var fan = Possessable("Fan", 4);
        var fanAnimator = fan.AddComponent<Animator>();
        // WindZone at local (0, 2) lies at world (4, 2.5) and covers y 1 to 4, just above the
        // fan's top; as a trigger, Physics2D.Step lets nothing land on it.
        var wind = Solid("WindZone", new Vector3(0, 2, 0), new Vector2(1, 3), 0, fan);
        wind.GetComponent<BoxCollider2D>().isTrigger = true;
        var particles = wind.AddComponent<ParticleSystem>();
        // main is a struct copy, yet its setters write through to particles.
        var main = particles.main;
        (main.startSpeed, main.startLifetime, main.startSize) = (5f, 2f, 0.2f);
        Wire<PossessableFan>(fan, "windEffector", wind.AddComponent<AreaEffector2D>(), "windCollider", wind.GetComponent<BoxCollider2D>(),
            "fanAnimator", fanAnimator, "windParticles", particles, "fanOnSound", Sfx("FanOn"), "fanOffSound", Sfx("FanOff"));

        var lamp = Possessable("Lamp", 8);
        // The listener logs each value, so every Send shows in the output; Wire puts this event in
        // place of the SignalSender's own.
        var signal = new UnityEvent<bool>();
        signal.AddListener(value => Debug.Log($"signal: Lamp sends {value}"));
        Wire<PossessableLamp>(lamp, "spotlight", Make("Light", new Vector3(0, 1, 0), lamp).AddComponent<Light2D>(),
            "sender", Wire<SignalSender>(lamp, "onSignal", signal), "lampOnSound", Sfx("LampOn"), "lampOffSound", Sfx("LampOff"));

        Wire<PossessableMirror>(Possessable("Mirror", 12));

        // PauseMenuUI is built inactive, while ConfirmPopupUI is built active.
        var menuUI = Make("PauseMenuUI", default);
        menuUI.SetActive(false);
        // Field names must match the script's fields exactly, case included; each Preset takes
        // bend, scanlines, noise, vignette and brightness in that order.
        Wire<PauseMenu>(Make("PauseMenu", default), "pauseMenuUI", menuUI, "confirmPopupUI", Make("ConfirmPopupUI", default),
            "StaticSfx", new SoundID("Static", BroAudioType.UI), "StaticSfx2", new SoundID("Static2", BroAudioType.UI), "Player", controller,
            "crtPausedSettings", Preset(0.3f, 0.6f, 0.4f, 0.5f, 0.7f), "crtPauseFlashSettings", Preset(0.6f, 1f, 1f, 0.8f, 1.6f),
            "crtResumeFlashSettings", Preset(0.5f, 0.9f, 0.8f, 0.7f, 1.4f), "crtDefaultSettings", Preset(0.1f, 0.2f, 0.1f, 0.2f, 1f));
    }

    static GameObject Make(string name, Vector3 at, GameObject parent = null)
    {
        var go = new GameObject(name);
        go.transform.parent = parent?.transform;
        go.transform.localPosition = at;
        return go;
    }

    static GameObject Solid(string name, Vector3 at, Vector2 size, int layer, GameObject parent = null)
    {
        var go = Make(name, at, parent);
        go.layer = layer;
        go.AddComponent<BoxCollider2D>().size = size;
        return go;
    }

    // The fan, the lamp and the mirror stand on the floor, x units to the right of the player's start.
    static GameObject Possessable(string name, float x)
    {
        // A box 1 high at y 0.5 rests its bottom on the floor's top, and the default Dynamic
        // Rigidbody2D lets gravity keep it there.
        var go = Solid(name, new Vector3(x, 0.5f, 0), new Vector2(1, 1), PossessableLayer);
        go.AddComponent<Rigidbody2D>();
        return go;
    }

    /// <summary>
    /// fields holds names and values in turns; an unknown name throws MissingFieldException, and an
    /// odd count runs past the array's end.
    /// </summary>
    static T Wire<T>(GameObject go, params object[] fields) where T : MonoBehaviour, new()
    {
        var script = go.AddComponent<T>();
        for (int i = 0; i < fields.Length; i += 2) Engine.Set(script, (string)fields[i], fields[i + 1]);
        return script;
    }

    static SoundID Sfx(string name) => new(name, BroAudioType.SFX);

    static CRTSettings Preset(float bend, float scanlines, float noise, float vignette, float brightness)
    {
        var preset = ScriptableObject.CreateInstance<CRTSettings>();
        (preset.screenBend, preset.scanlinesStrength, preset.noiseAlpha, preset.vignetteSize, preset.brightness)
            = (bend, scanlines, noise, vignette, brightness);
        return preset;
    }
}
