using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the game's scene in code, as the Unity scene would hold it, presses its buttons and
/// reads what the screen shows. Art and the shot clip are blank placeholders with names.
/// </summary>
public class GameScene
{
    /// <summary>
    /// The constructor sets these references, so the host and the button methods below can reach
    /// the scripts without searching the scene.
    /// </summary>
    public GameManager game;
    public TargetManager targetManager;
    public AimManager leftAim, rightAim;
    public UIManager ui;
    public BackgroundManager background;
    public List<LevelData> levels;
    public List<PatternData> patterns;

    /// <summary>
    /// Each name maps to one Sprite instance, so renderers and images given the same name share it,
    /// and Changes prints that name.
    /// </summary>
    private readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
    /// <summary>
    /// Holds what Changes reported last time, keyed by component. It is replaced whole on each
    /// call, so a component that drops out is reported as hidden only once.
    /// </summary>
    private Dictionary<Component, string> shown = new Dictionary<Component, string>();

    /// <summary>
    /// A fresh scene, with the scripts' static fields cleared as entering play mode does.
    /// </summary>
    public GameScene(string playerPrefsPath)
    {
        // The "0.00" formats in Changes use the current culture, so this keeps a dot as the
        // decimal sign whatever the host's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // This must come before any GameObject is made, because the GameObject constructor
        // registers in PlayerLoop.objects, and a later reset would empty the new scene.
        PlayerLoop.Reset();
        // Clears static fields of delegate or UnityEngine.Object type on every type in
        // GameManager's assembly, so references from an earlier GameScene do not carry over.
        // Static numbers and strings keep their values.
        foreach (FieldInfo field in typeof(GameManager).Assembly.GetTypes().SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
        {
            if (typeof(Delegate).IsAssignableFrom(field.FieldType) || typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType)) field.SetValue(null, null);
        }
        // Setting the path drops the cached values, so the next read loads this file.
        PlayerPrefs.path = playerPrefsPath;
        Application.platform = RuntimePlatform.Android;
        // A portrait phone screen: Tap places touches at x 270 or 810 and y 960 from these sizes.
        Screen.width = 1080;
        Screen.height = 1920;
        Camera camera = new GameObject("camera").AddComponent<Camera>();
        // The half-height is 5 world units. Changes hides sprites beyond it, and with the 9/16
        // aspect the half-width is 5 × 9/16 = 2.8125.
        camera.orthographicSize = 5;
        camera.aspect = 9f / 16;

        // IncludeFields lets public fields be read, not only properties. The enum converter reads
        // enum values written as names.
        var json = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };
        // Reads from a Data folder next to the executable. A missing file throws
        // FileNotFoundException.
        levels = JsonSerializer.Deserialize<List<LevelData>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "levels.json")), json);
        patterns = JsonSerializer.Deserialize<List<PatternData>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "patterns.json")), json);

        // At y -6.45 the shooter is beyond the half-height of 5, so Changes never lists it.
        GameObject shooter = New("shooter", null, 0, -6.45f, "shooter");
        Animator shooterAnimator = shooter.AddComponent<Animator>();
        // New sets the parent before the position, so -3.45 is a world y. The local offset from
        // the shooter works out to -3.45 − (-6.45) = 3.
        Animator shotgunFx = New("shotgunFx", shooter.transform, 0, -3.45f, null).AddComponent<Animator>();
        leftAim = Aim(AimManager.AimSide.left, -1.2f, shooter, shooterAnimator, shotgunFx);
        rightAim = Aim(AimManager.AimSide.right, 1.2f, shooter, shooterAnimator, shotgunFx);

        // AddComponent runs Awake at once, before the Set calls below fill its fields. Start runs
        // on the first Frame, when every reference is in place.
        game = new GameObject("gameManager").AddComponent<GameManager>();
        Set(game, "levels", levels);
        Set(game, "character", shooter);
        Set(game, "leftAim", leftAim);
        Set(game, "rightAim", rightAim);

        GameObject plate = New("plate", null, 0, 0, "plate0");
        // Deactivating the plate before AddComponent keeps Target's Awake from running on it.
        // FindObjectsOfType also skips it, so it gets no Start, Update or physics, and it is never
        // shown.
        plate.SetActive(false);
        Rigidbody2D plateBody = plate.AddComponent<Rigidbody2D>();
        Target target = plate.AddComponent<Target>();
        Set(target, "spriteRenderer", plate.GetComponent<SpriteRenderer>());
        Set(target, "plateSprites", Sprites("plate0", "plate1", "plate2"));
        Set(target, "bombSprite", S("bomb"));
        Set(target, "reloadSprite", S("plateReload"));
        targetManager = new GameObject("targetManager").AddComponent<TargetManager>();
        // Given as the body, so Instantiate returns the copy's Rigidbody2D. The copy's fields that
        // point at the plate's own components are remapped to the copy.
        Set(targetManager, "targetPrefab", plateBody);
        Set(targetManager, "patterns", patterns);
        Set(targetManager, "patternChange", 20);

        Transform canvas = new GameObject("canvas").transform;
        ui = canvas.gameObject.AddComponent<UIManager>();
        ui.heartOn = S("heartOn");
        ui.heartOff = S("heartOff");
        ui.waveOnImage = S("waveOn");
        ui.waveOffImage = S("waveOff");
        // Each panel is an Image, so Changes lists a panel by its sprite name.
        ui.startPanel = Ui<Image>("startPanel", canvas, "startPanel").gameObject;
        ui.gamePanel = Ui<Image>("gamePanel", canvas, "gamePanel").gameObject;
        ui.transitionPanel = Ui<Image>("transitionPanel", canvas, "transitionPanel").gameObject;
        ui.finishPanel = Ui<Image>("finishPanel", canvas, "finishPanel").gameObject;
        ui.hitIm = Ui<Image>("flash", canvas, "flash").gameObject;
        // Hidden after creation. activeInHierarchy checks the parents, so children such as
        // lastText stay out of Changes until their panel is shown.
        foreach (GameObject hidden in new[] { ui.gamePanel, ui.transitionPanel, ui.finishPanel, ui.hitIm }) hidden.SetActive(false);
        // Ui gives a sprite only to Image components, so these Text elements, and the sliders
        // below, take no sprite name.
        ui.bestText = Ui<Text>("bestText", canvas);
        ui.lastText = Ui<Text>("lastText", ui.finishPanel.transform);
        ui.gameOverText = Ui<Text>("gameOverText", ui.finishPanel.transform);
        ui.finishLevelText = Ui<Text>("finishLevelText", ui.transitionPanel.transform);
        ui.finishScoreText = Ui<Text>("finishScoreText", ui.transitionPanel.transform);
        Transform gamePanel = ui.gamePanel.transform;
        ui.currentLevelText = Ui<Text>("currentLevelText", gamePanel);
        ui.nextLevelText = Ui<Text>("nextLevelText", gamePanel);
        ui.plateText = Ui<Text>("plateText", gamePanel);
        ui.plateImage = Ui<Image>("plateImage", gamePanel, "plateIcon");
        // Three waves, each with a text, a state image and a slider, told apart by the index in
        // their names.
        for (int i = 0; i < 3; i++)
        {
            ui.waveTexts.Add(Ui<Text>("waveText" + i, gamePanel));
            ui.waveStateImages.Add(Ui<Image>("waveState" + i, gamePanel, "waveOff"));
            ui.sliders.Add(Ui<Slider>("waveSlider" + i, gamePanel));
        }
        for (int i = 0; i < 5; i++) ui.hearts.Add(Ui<Image>("heart" + i, gamePanel, "heartOn"));

        background = new GameObject("backgroundManager").AddComponent<BackgroundManager>();
        background.layer1 = New("layer1", null, 0, 0, "layer1").transform;
        background.layer2 = New("layer2", null, 0, 0, "layer2").transform;
        background.layer3 = New("layer3", null, 0, 0, "layer3").transform;
        background.layer4 = New("layer4", null, 0, 0, "layer4").transform;
        for (int i = 0; i < 2; i++)
        {
            var props = new BackgroundManager.BackGround();
            // Props at (-2, 3) and (2, 3.5) are inside the half-height of 5, so they are listed
            // while active.
            props.props.Add(New("background" + i + "Prop0", null, -2, 3, "background" + i + "Prop0"));
            props.props.Add(New("background" + i + "Prop1", null, 2, 3.5f, "background" + i + "Prop1"));
            background.levelProps.Add(props);
        }
        // The crack prefab stays inactive, so its four pieces' bodies are never stepped by Frame
        // and do not fall.
        GameObject crack = new GameObject("crack");
        crack.SetActive(false);
        for (int i = 0; i < 4; i++) New("crackPiece" + i, crack.transform, 0, 0, "crackPiece" + i).AddComponent<Rigidbody2D>();
        GameObject explosion = New("explosion", null, 0, 0, "explosion");
        explosion.AddComponent<Animator>();
        explosion.SetActive(false);
        Set(background, "crackPrefabs", new List<GameObject> { crack });
        Set(background, "explosionPrefab", explosion);

        GameObject sound = new GameObject("soundManager");
        // The AudioSource is added first, so it already exists when SoundManager's Awake runs
        // inside AddComponent.
        sound.AddComponent<AudioSource>();
        Set(sound.AddComponent<SoundManager>(), "shotSound", new AudioClip { name = "shot" });
        new GameObject("myGa").AddComponent<MyGa>();
        new GameObject("facebookManager").AddComponent<FacebookManager>();
    }

    /// <summary>
    /// The Play button, on the start or the finish panel; on the finish panel it also closes it.
    /// </summary>
    public void Play()
    {
        // From the finish panel this hides the panel and starts a game. From the start panel it
        // starts without touching the panel here. With neither panel showing, "start" does
        // nothing.
        if (ui.finishPanel.activeSelf) ui.finishPanel.SetActive(false);
        else if (!ui.startPanel.activeSelf) return;
        game.StartGame();
    }

    /// <summary>
    /// The transition panel's button.
    /// </summary>
    public void Next()
    {
        // Ignored unless the transition panel is showing, so "next" in mid-wave does nothing.
        if (!ui.transitionPanel.activeSelf) return;
        ui.transitionPanel.SetActive(false);
        game.StartNextWave();
    }

    /// <summary>
    /// A tap on one half of the screen in the next frame.
    /// </summary>
    public void Tap(bool right)
    {
        // Input reports a queued touch only in the following frame, so the frame runs here.
        // Tap(true) touches (810, 960).
        Input.Touch(new Vector2(Screen.width * (right ? 0.75f : 0.25f), Screen.height / 2f));
        PlayerLoop.Frame();
    }

    /// <summary>
    /// Runs the frames of that much game time, at least one.
    /// </summary>
    public void Wait(float seconds)
    {
        // At 60 fps, Wait(0.5) runs 30 frames and Wait(0.01) rounds 0.6 up to 1. Zero or negative
        // seconds still run one frame.
        int frames = Math.Max(1, (int)Math.Round(seconds * Application.targetFrameRate));
        for (int i = 0; i < frames; i++) PlayerLoop.Frame();
    }

    /// <summary>
    /// What changed on the screen since the last call, a line an object. A sprite shows while it
    /// is within the camera's height.
    /// </summary>
    public List<string> Changes()
    {
        // Keyed by component, so two objects with the same name are tracked apart.
        var now = new Dictionary<Component, string>();
        foreach (SpriteRenderer renderer in UnityEngine.Object.FindObjectsOfType<SpriteRenderer>())
        {
            Vector3 position = renderer.transform.position;
            // A renderer with no sprite, or with |y| > 5, counts as not shown. For example, the
            // shooter at -6.45 is skipped.
            if (renderer.sprite == null || Math.Abs(position.y) > Camera.main.orthographicSize) continue;
            // Colour is added only when it is not exactly white, and " flipped" only when flipX is
            // set.
            now[renderer] = $"{renderer.gameObject.name}: {renderer.sprite.name} at ({position.x:0.00}, {position.y:0.00})"
                + (renderer.color == Color.white ? "" : $" color ({renderer.color.r:0.00}, {renderer.color.g:0.00}, {renderer.color.b:0.00})")
                + (renderer.flipX ? " flipped" : "");
        }
        foreach (Image image in UnityEngine.Object.FindObjectsOfType<Image>())
        {
            // Images are listed whatever their position, and fill is printed only below 1. A null
            // sprite prints an empty name.
            now[image] = $"{image.gameObject.name}: image {image.sprite?.name}" + (image.fillAmount < 1 ? $" fill {image.fillAmount:0.00}" : "");
        }
        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
        {
            now[text] = $"{text.gameObject.name}: \"{text.text}\"";
        }
        foreach (Slider slider in UnityEngine.Object.FindObjectsOfType<Slider>())
        {
            now[slider] = $"{slider.gameObject.name}: slider {slider.value:0.00}";
        }
        // New or changed entries come first, in dictionary order. Then comes "name hidden" for
        // each component seen last time but absent now: inactive, destroyed, its sprite cleared,
        // or moved out of view.
        List<string> lines = now.Where(p => !shown.TryGetValue(p.Key, out string before) || before != p.Value).Select(p => p.Value)
            .Concat(shown.Keys.Where(c => !now.ContainsKey(c)).Select(c => c.gameObject.name + " hidden")).ToList();
        shown = now;
        return lines;
    }

    private Sprite S(string name)
    {
        // Creates a sprite on its first request. A null name throws, because it is used as a
        // dictionary key, so each Image needs a sprite name.
        if (!sprites.TryGetValue(name, out Sprite sprite)) sprites[name] = sprite = new Sprite { name = name };
        return sprite;
    }

    private List<Sprite> Sprites(params string[] names)
    {
        return names.Select(S).ToList();
    }

    private GameObject New(string name, Transform parent, float x, float y, string sprite)
    {
        var created = new GameObject(name);
        // The parent is set before the position, so x and y are world coordinates and the setter
        // works out the local offset.
        created.transform.SetParent(parent);
        created.transform.position = new Vector3(x, y, 0);
        if (sprite != null) created.AddComponent<SpriteRenderer>().sprite = S(sprite);
        return created;
    }

    /// <summary>
    /// UI elements take no position and sit at their parent's position. Only Image uses the sprite
    /// argument.
    /// </summary>
    private T Ui<T>(string name, Transform parent, string sprite = null) where T : Component, new()
    {
        var created = new GameObject(name);
        created.transform.SetParent(parent);
        T element = created.AddComponent<T>();
        if (element is Image image) image.sprite = S(sprite);
        return element;
    }

    private AimManager Aim(AimManager.AimSide side, float x, GameObject shooter, Animator shooterAnimator, Animator shotgunFx)
    {
        // The crosshair is named aimLeft or aimRight and starts at AimManager.aimDownPosition,
        // with sprite aim0.
        GameObject crosshair = New("aim" + (side == AimManager.AimSide.left ? "Left" : "Right"), null, x, AimManager.aimDownPosition, "aim0");
        AimManager aim = crosshair.AddComponent<AimManager>();
        aim.aimSide = side;
        Set(aim, "aimSprites", Sprites("aim0", "aim1", "aim2"));
        Set(aim, "charAnim", shooterAnimator);
        Set(aim, "charSprite", shooter.GetComponent<SpriteRenderer>());
        Set(aim, "shotgunFx", shotgunFx);
        Set(aim, "aim", crosshair.GetComponent<SpriteRenderer>());
        return aim;
    }

    private static void Set(object target, string field, object value)
    {
        // Finds instance fields of any visibility on the runtime type. A private field declared in
        // a base class is not found, and a wrong name gives null and then a
        // NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}
