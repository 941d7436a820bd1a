/*
 * Spawns the flying targets for each wave and recycles them through a pool. A wave start runs
 * GameLoop, which launches single random targets from either screen edge or hands off to
 * CreatePattern for a scripted sequence; CreatePattern restarts GameLoop when it ends. Both paths
 * share createdTargetCount, which drives the shrinking scale and stops spawning at targetCount.
 * They also share reloadWaitTime, which lengthens waits during a reload. Targets return through
 * PoolTarget. Wave, level and game ends stop spawning and destroy the pooled objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TargetManager : MonoBehaviour
{
    #region Public Fields

    [SerializeField] private Rigidbody2D targetPrefab;
    [SerializeField] private List<PatternData> patterns = new List<PatternData>();
    /// <summary>
    /// Percent chance, per spawn slot, of a pattern instead of a single target; 100 or more always
    /// picks a pattern.
    /// </summary>
    [SerializeField] private int patternChange;

    #endregion

    #region Private Variables

    private LevelData currentLevel;

    private int createdTargetCount;

    private bool isGamePlaying;
    /// <summary>
    /// Extra delay added to spawn waits while a reload runs; 0 otherwise.
    /// </summary>
    private float reloadWaitTime;

    /// <summary>
    /// Holds inactive targets ready for reuse; targets in flight are not in it.
    /// </summary>
    private List<TargetObj> targetPool = new List<TargetObj>();

    private Coroutine patternCoroutine;

    #endregion

    #region Events

    public static System.Action<TargetObj> RightTargetCreatedEvent;
    public static System.Action<TargetObj> LeftTargetCreatedEvent;

    #endregion

    #region Properties

    public TargetObj GetTarget
    {
        get
        {
            // Takes the first pooled target and restores it to a live state: active, still, and
            // driven by physics again.
            if (targetPool.Count > 0)
            {
                TargetObj target = targetPool[0];
                targetPool.Remove(target);

                target.rigid.gameObject.SetActive(true);
                target.rigid.velocity = Vector2.zero;
                target.rigid.isKinematic = false;
                target.rigid.gameObject.name = Random.Range(0, 1000).ToString();

                return target;
            }

            // With an empty pool, one target is instantiated and added, and the getter runs again
            // so it leaves through the same reset path; the second call always finds it.
            Rigidbody2D rigid = Instantiate(targetPrefab);
            TargetObj newTarget = new TargetObj(rigid);

            targetPool.Add(newTarget);
            return GetTarget;
        }
    }
    #endregion

    void Start()
    {
        AimManager.PoolTargetEvent += PoolTarget;

        Target.HitPlateEvent += PoolTarget;
        Target.HitBombEvent += PoolTarget;

        GameManager.WaveStartedEvent += OnWaveStarted;
        GameManager.WaveCompletedEvent += OnWaveFinished;
        GameManager.LevelCompletedEvent += OnLevelComplated;
        GameManager.GameFinishedEvent += OnGameFinished;

        AimManager.ReloadEvent += OnAimReload;
    }

    private void OnAimReload(float waitTime)
    {
        StartCoroutine(OnReload(waitTime));
    }

    private IEnumerator OnReload(float waitTime)
    {
        // Overlapping reloads share this field, so the first one to finish sets it back to 0.
        reloadWaitTime = waitTime;

        yield return new WaitForSeconds(waitTime);

        reloadWaitTime = 0f;
    }

    private void OnLevelComplated(int currentScore)
    {
        isGamePlaying = false;

        // Destroys the pooled objects and empties the pool; later spawns instantiate fresh ones.
        foreach (TargetObj target in targetPool) Destroy(target.rigid.gameObject);
        targetPool.Clear();
    }

    private void OnWaveFinished()
    {
        isGamePlaying = false;

        // Only pooled, inactive targets are destroyed. Targets still in flight remain and are
        // pooled again when they come back through PoolTarget.
        foreach (TargetObj target in targetPool) Destroy(target.rigid.gameObject);
        targetPool.Clear();
    }

    private void OnGameFinished(int obj)
    {
        isGamePlaying = false;

        foreach (TargetObj target in targetPool) Destroy(target.rigid.gameObject);
        targetPool.Clear();
    }

    private void OnWaveStarted(LevelData levelData)
    {
        createdTargetCount = 0;
        isGamePlaying = true;

        currentLevel = levelData;
        // Each wave start launches a new loop. The previous loop ends through isGamePlaying going
        // false; a pattern still waiting from the previous wave is stopped here.
        if (patternCoroutine != null)
        {
            StopCoroutine(patternCoroutine);
        }
        StartCoroutine(GameLoop());
    }

    private IEnumerator GameLoop()
    {
        // Negative infinity makes the first check pass at once, so a wave's first target spawns on
        // its first frame.
        float lastRandomCreateTime = Mathf.NegativeInfinity;
        LevelData.Wave waveData = currentLevel.levelWaves[currentLevel.activeWaveIndex];
        bool isPattern = false;

        while (isGamePlaying && !isPattern)
        {
            // A new wait is drawn every frame. The spawn happens on the first frame whose draw,
            // plus reloadWaitTime, is at or below the time since the last spawn. So gaps stay
            // within the wait bounds but can come earlier than a single draw would give.
            float randomWaitTime = Random.Range(waveData.minWait, waveData.maxWait);
            if (Time.time - lastRandomCreateTime >= randomWaitTime + reloadWaitTime)
            {
                // Random.Range(0, 100) gives 0-99, so a patternChange of 0 never triggers a pattern.
                isPattern = Random.Range(0, 100) < patternChange;
                if (!isPattern)
                {
                    float speed = Random.Range(waveData.minSpeed, waveData.maxSpeed);
                    // Random.Range(0, 101) gives 0-100, so bombRate acts roughly as a percent: 30
                    // gives 30 in 101, 0 never, and 101 or more always.
                    bool isBomb = currentLevel.bombRate > Random.Range(0, 101);
                    bool isRightSide = Random.Range(0, 100) < 50;
                    // The int overload returns whole degrees from 30 to 59.
                    float angle = Random.Range(30, 60);

                    if (isRightSide) CreateRightTarget(speed, angle, GetNextScale(), isBomb);
                    else CreateLeftTarget(speed, angle, GetNextScale(), isBomb);

                    lastRandomCreateTime = Time.time;
                }
                else
                {
                    // The while condition now ends this loop; CreatePattern starts a fresh
                    // GameLoop when its sequence is done.
                    patternCoroutine = StartCoroutine(CreatePattern());
                }
            }
            yield return new WaitForEndOfFrame();
        }
    }

    private IEnumerator CreatePattern()
    {
        // patterns must not be empty, or the index below is out of range.
        int randomPattern = Random.Range(0, patterns.Count);

        PatternData pattern = patterns[randomPattern];
        float randomAngle = Random.Range(30, 60);

        // Stops early when the wave ends, and is stopped if the next wave starts while it waits.
        // Spawning stops too once createdTargetCount reaches targetCount.
        foreach (PatternData.Target target in pattern.targets)
        {
            if (!isGamePlaying) break;

            if (target.side == PatternData.Target.Side.right)
            {
                CreateRightTarget(GetTargetSpeed(target), randomAngle, GetNextScale(), target.isBomb);
            }
            else
            {
                CreateLeftTarget(GetTargetSpeed(target), randomAngle, GetNextScale(), target.isBomb);
            }

            // reloadWaitTime is read as each wait begins, so a reload that starts mid-wait does
            // not lengthen it.
            float waitTime = GetNextWaitTime(target) + reloadWaitTime;
            yield return new WaitForSeconds(waitTime);
        }

        StartCoroutine(GameLoop());
    }

    private float GetNextWaitTime(PatternData.Target target)
    {
        LevelData.Wave waveData = currentLevel.levelWaves[currentLevel.activeWaveIndex];
        float waitTime = 0f;

        switch (target.wait)
        {
            case PatternData.Target.DifficultyState.min:
                waitTime = waveData.minWait;
                break;
            case PatternData.Target.DifficultyState.mid:
                waitTime = (waveData.minWait + waveData.maxWait) / 2;
                break;
            case PatternData.Target.DifficultyState.max:
                waitTime = waveData.maxWait;
                break;
            case PatternData.Target.DifficultyState.manuel:
                // manuel uses the entry's own time, 0-2 seconds per its Range attribute.
                waitTime = target.manuelWaitTime;
                break;
            default:
                break;
        }

        return waitTime;
    }

    private float GetNextScale()
    {
        LevelData.Wave waveData = currentLevel.levelWaves[currentLevel.activeWaveIndex];

        float scaleRange = waveData.startScale - waveData.finishScale;
        // scaleDownRate is a float, so /100 keeps the fraction: the shrink completes after that
        // percent of targetCount plates.
        float scaleDownCountPerTarget = currentLevel.targetCount * (waveData.scaleDownRate / 100);

        // The scale shrinks linearly per plate. With startScale 1, finishScale 0.5, scaleDownRate
        // 50 and targetCount 20, there are 10 steps of 0.05. After 4 plates the scale is 0.8, and
        // from 10 plates on it stays clamped at 0.5.
        float scaleValue = scaleRange / scaleDownCountPerTarget;

        float scale = waveData.startScale - scaleValue * createdTargetCount;
        scale = Mathf.Clamp(scale, waveData.finishScale, waveData.startScale);

        return scale;
    }

    private float GetTargetSpeed(PatternData.Target target)
    {
        LevelData.Wave waveData = currentLevel.levelWaves[currentLevel.activeWaveIndex];
        float speed = 0f;

        switch (target.moveSpeed)
        {
            case PatternData.Target.DifficultyState.min:
                speed = waveData.minSpeed;
                break;
            case PatternData.Target.DifficultyState.mid:
                speed = (waveData.minSpeed + waveData.maxSpeed) / 2;
                break;
            case PatternData.Target.DifficultyState.max:
                speed = waveData.maxSpeed;
                break;
            default:
                break;
        }
        return speed;
    }

    private void CreateRightTarget(float speed, float angle, float scale, bool isBomb)
    {
        // Once the plate count is reached, nothing spawns, and the flag ends GameLoop and any
        // running pattern.
        if (createdTargetCount >= currentLevel.targetCount)
        {
            isGamePlaying = false;
            return;
        }

        // Aspect times orthographic size is half the view width in world units, so the target
        // starts at the right screen edge.
        float xPos = Camera.main.aspect * Camera.main.orthographicSize;

        Vector3 startPos = new Vector3(xPos, AimManager.aimDownPosition, 0);
        TargetObj newTarget = GetTarget;

        newTarget.target.SetTarget(isBomb, newTarget);

        Rigidbody2D target = newTarget.rigid;
        target.transform.position = startPos;
        target.transform.localScale = Vector3.one * scale;

        // Rotating (-1, 1, 0) about Y gives (-cos a, 1, sin a), whose length is always √2. The 2D
        // impulse drops z, so it points up-left with vertical part speed/√2. For example, a = 30
        // gives (-0.61, 0.71)·speed, and larger angles launch steeper.
        Vector3 targetForce = Quaternion.Euler(0, angle, 0) * new Vector3(-1, 1, 0);
        targetForce = targetForce.normalized * speed;
        target.AddForce(targetForce, ForceMode2D.Impulse);

        // 51-100 out of 0-100 gives +1, so the sign is positive with chance 50 in 101. The spin is
        // 450-749 degrees per second either way.
        int spinFlag = Random.Range(0, 101) > 50 ? 1 : -1;
        target.angularVelocity = Random.Range(450, 750) * spinFlag;

        // Bombs neither advance the scale nor count toward targetCount.
        if (!isBomb)
            createdTargetCount++;

        RightTargetCreatedEvent(newTarget);
    }

    private void CreateLeftTarget(float speed, float angle, float scale, bool isBomb)
    {
        if (createdTargetCount >= currentLevel.targetCount)
        {
            isGamePlaying = false;
            return;
        }

        float xPos = Camera.main.aspect * Camera.main.orthographicSize;
        xPos *= -1;

        Vector3 startPos = new Vector3(xPos, AimManager.aimDownPosition, 0);
        TargetObj newTarget = GetTarget;
        newTarget.target.SetTarget(isBomb, newTarget);

        Rigidbody2D target = newTarget.rigid;
        target.transform.position = startPos;
        target.transform.localScale = Vector3.one * scale;

        Vector3 targetForce = Quaternion.Euler(0, angle, 0) * new Vector3(1, 1, 0);
        targetForce = targetForce.normalized * speed;
        target.AddForce(targetForce, ForceMode2D.Impulse);

        int spinFlag = Random.Range(0, 101) > 50 ? 1 : -1;
        target.angularVelocity = Random.Range(450, 750) * spinFlag;

        if (!isBomb)
            createdTargetCount++;

        LeftTargetCreatedEvent(newTarget);
    }

    private void CheckTargetCount()
    {

    }

    private void PoolTarget(TargetObj target)
    {
        target.rigid.velocity = Vector2.zero;
        target.rigid.isKinematic = true;
        target.rigid.gameObject.SetActive(false);

        targetPool.Add(target);
    }

    /// <summary>
    /// Pairs a target's Rigidbody2D with its Target component, so the pool, spawning and hit events
    /// pass one object.
    /// </summary>
    [System.Serializable]
    public class TargetObj
    {
        public Target target;
        public Rigidbody2D rigid;

        public TargetObj(Rigidbody2D rigid)
        {
            this.rigid = rigid;
            target = rigid.GetComponent<Target>();
        }

        public TargetObj(Rigidbody2D rigid, Target target)
        {
            this.rigid = rigid;
            this.target = target;
        }

    }
}
