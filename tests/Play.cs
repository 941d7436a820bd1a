using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the scene that the example builds, from a fresh PlayerPrefs file, the way a player goes,
/// and keeps what the stand-ins write and every throw.
/// </summary>
public sealed class Play : IDisposable
{
    public readonly GameScene scene;
    public readonly string prefs;
    public readonly List<Throw> throws = new List<Throw>();
    private readonly StringWriter output = new StringWriter();
    private readonly TextWriter console = Console.Out;

    public record Throw(float time, TargetManager.TargetObj target, Vector3 position, float speed, float scale, string sprite);

    /// <summary>
    /// No patterns and no bombs unless setup, which runs before the first frame, asks for them.
    /// </summary>
    public Play(string prefs = null, Action<GameScene> setup = null)
    {
        this.prefs = prefs ?? FreshPrefs();
        Console.SetOut(output);
        UnityEngine.Random.InitState(7);
        scene = new GameScene(this.prefs);
        Set(scene.targetManager, "patternChange", 0);
        foreach (LevelData level in scene.levels) level.bombRate = 0;
        setup?.Invoke(scene);
        scene.Wait(0);
        TargetManager.RightTargetCreatedEvent += Thrown;
        TargetManager.LeftTargetCreatedEvent += Thrown;
    }

    /// <summary>
    /// A PlayerPrefs file no run has used.
    /// </summary>
    public static string FreshPrefs()
    {
        return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs");
    }

    public string Output => output.ToString();
    public AimManager[] Aims => new[] { scene.leftAim, scene.rightAim };

    public bool WaitFor(Func<bool> condition, float seconds = 20)
    {
        for (int frame = 0; frame < seconds * 60 && !condition(); frame++) PlayerLoop.Frame();
        return condition();
    }

    public static bool InSight(AimManager aim)
    {
        float distance = aim.GetTargetDistance();
        return !float.IsInfinity(distance) && distance <= aim.HitDistance;
    }

    /// <summary>
    /// Taps the side whose crosshair holds a target, once it sits there.
    /// </summary>
    public TargetManager.TargetObj Shoot()
    {
        AimManager aim = null;
        Assert.True(WaitFor(() => (aim = Aims.FirstOrDefault(InSight)) != null));
        var target = (TargetManager.TargetObj)Get(aim, "currentTarget");
        scene.Tap(aim == scene.rightAim);
        return target;
    }

    /// <summary>
    /// Makes the only pattern these entries and throws nothing else.
    /// </summary>
    public static void OnlyPattern(GameScene scene, params PatternData.Target[] entries)
    {
        scene.patterns.Clear();
        scene.patterns.Add(new PatternData { targets = entries.ToList() });
        Set(scene.targetManager, "patternChange", 100);
    }

    public static PatternData.Target Entry(PatternData.Target.Side side, PatternData.Target.DifficultyState speed, PatternData.Target.DifficultyState wait, float manuel = 0, bool bomb = false)
    {
        return new PatternData.Target { side = side, moveSpeed = speed, wait = wait, manuelWaitTime = manuel, isBomb = bomb };
    }

    public static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    public static object Get(object target, string field)
    {
        return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
    }

    public void Dispose()
    {
        Console.SetOut(console);
    }

    private void Thrown(TargetManager.TargetObj target)
    {
        Transform transform = target.rigid.transform;
        throws.Add(new Throw(Time.time, target, transform.position, target.rigid.velocity.y * MathF.Sqrt(2), transform.localScale.x, target.rigid.GetComponent<SpriteRenderer>().sprite.name));
    }
}
