/*
 * Runs a play session. It owns the saved level progress, turns each frame's shots into hits or
 * reloads on the two crosshairs, keeps score, and steps through waves and levels. Hits, bombs and
 * misses arrive as events and can start GoNextWave or FinishGame, which raise the static events
 * other components use to reset crosshairs, scenery and UI. StartGame and StartNextWave begin each
 * wave: WaveStartedUIEvent fires first, and WaveStartedEvent, which lets the crosshairs fire,
 * follows after a delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    #region Data
    /// <summary>
    /// Both indices persist across restarts through PlayerPrefs. CurrentLevelIndex keeps counting
    /// past the level list and picks sprites and scenery by modulo; BackgroundLevelIndex picks the
    /// LevelData actually played.
    /// </summary>
    public int CurrentLevelIndex
    {
        get
        {
            return PlayerPrefs.GetInt("currentLevelIndex", 0);
        }
        set
        {
            PlayerPrefs.SetInt("currentLevelIndex", value);
        }
    }
    public int BackgroundLevelIndex
    {
        get
        {
            return PlayerPrefs.GetInt("BackgroundLevelIndex", 0);
        }
        set
        {
            PlayerPrefs.SetInt("BackgroundLevelIndex", value);
        }
    }
    #endregion
    #region Values
    [SerializeField] List<LevelData> levels = new List<LevelData>();

    [SerializeField] GameObject character;

    [SerializeField] AimManager leftAim;
    [SerializeField] AimManager rightAim;

    int currentWaveIndex;

    int score;
    int waveScore;
    int missTargetCount;

    LevelData currentLevel;
    #endregion

    public static System.Action GameStartedEvent;
    public static System.Action WaveCompletedEvent;
    public static System.Action<int> LevelCompletedEvent;
    public static System.Action<LevelData> WaveStartedEvent;
    public static System.Action<LevelData> WaveStartedUIEvent;
    public static System.Action<int> GameFinishedEvent;
    public static System.Action<int, int, int> ScoreChangedEvent;

    public static GameManager instance;
    public static System.Action FireEvent;

    private void Awake()
    {
        // Set in Awake so other components' Start methods can read the level index through it.
        instance = this;
    }
    #region UnityMEthods
    private void Start()
    {
        Application.targetFrameRate = 60;
        GameAnalyticsSDK.GameAnalytics.Initialize();
        Target.HitPlateEvent += OnHitTarget;
        Target.HitBombEvent += OnHitBomb;
       AimManager.MissTargetEvent += OnMissTarget;

    }

    private bool isGamePlaying;
    private void Update()
    {
        // When either crosshair fires, every crosshair reporting a hit is hit, so both can score
        // with one press. Otherwise one crosshair reloads: the one with the nearer plate when both
        // miss (ties go to the right), or the only one that missed. Two noneTarget results cost
        // nothing.
        bool fire = leftAim.FireInput() || rightAim.FireInput();
        if (fire == true)
        {
            FireEvent.Invoke();
            AimManager.AimStateInfo missLeftTarget = leftAim.MissCondition();
            AimManager.AimStateInfo missRightTarget = rightAim.MissCondition();
            if (missLeftTarget == AimManager.AimStateInfo.hitTarget || missRightTarget == AimManager.AimStateInfo.hitTarget)
            {
                if (missLeftTarget == AimManager.AimStateInfo.hitTarget)
                {
                    leftAim.OnHitTarget();
                }
                if (missRightTarget == AimManager.AimStateInfo.hitTarget)
                {
                    rightAim.OnHitTarget();
                }
                return;
            }
            if (missLeftTarget == AimManager.AimStateInfo.missTarget && missRightTarget == AimManager.AimStateInfo.missTarget)
            {
                float leftDistance = leftAim.GetTargetDistance();
                float rightDistance = rightAim.GetTargetDistance();
                if (leftDistance < rightDistance)
                {
                    leftAim.ReloadAim();
                }
                else
                {
                    rightAim.ReloadAim();
                }
            }
            else
            {
                if (missLeftTarget == AimManager.AimStateInfo.missTarget)
                {
                    leftAim.ReloadAim();
                }
                else if (missRightTarget == AimManager.AimStateInfo.missTarget)
                {
                    rightAim.ReloadAim();
                }
            }
        }
    }

    bool GetFireInput()
    {
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            return Input.GetKeyDown(KeyCode.Space);

        }
        return Input.GetMouseButtonDown(0);
    }
    #endregion

    #region Events
    private void OnHitTarget(TargetManager.TargetObj target)
    {
        if (isGamePlaying == false)
        {
            return;
        }
        score++;
        waveScore++;
        int targetScore = currentLevel.successCount;
        // Progress as a truncated percentage: 2 of 3 gives 66.
        int normScore = (int)((float)waveScore / currentLevel.successCount * 100);
        ScoreChangedEvent.Invoke(waveScore, targetScore, normScore);
        if (waveScore >= currentLevel.successCount)
        {
            StartCoroutine(GoNextWave());
        }
    }
    private void OnHitBomb(TargetManager.TargetObj obj)
    {
        if (isGamePlaying == false)
        {
            return;
        }
        // A bomb ends the game at once; losing on misses waits one second first.
        StartCoroutine(FinishGame(0));
    }
    #endregion

    void OnMissTarget()
    {
        if (isGamePlaying == false)
        {
            return;
        }
        missTargetCount++;
        // The game ends once too many plates are lost to still reach successCount: with 10 plates
        // and 7 needed, the fourth miss ends it.
        int failureCount = currentLevel.targetCount - currentLevel.successCount + 1;
        if (missTargetCount >= failureCount)
        {
            StartCoroutine(FinishGame(1));
        }
    }

    IEnumerator FinishGame(float waitTime)
    {
        // Cleared before waiting so hits and misses during the delay are ignored.
        isGamePlaying = false;
        yield return new WaitForSeconds(waitTime);
        currentWaveIndex = 0;
        GameFinishedEvent.Invoke(score);
        StartCoroutine(ChacacterDownAnim(5));
    }
    IEnumerator GoNextWave()
    {
        StartCoroutine(ChacacterDownAnim(5));
        currentWaveIndex++;
        bool isLevelComplated = false;
        // The last wave completes the level and advances both indices. Past the last level,
        // BackgroundLevelIndex is drawn from the final five levels, which needs at least five
        // levels.
        if (currentWaveIndex == currentLevel.levelWaves.Count)
        {
            isLevelComplated = true;
            currentWaveIndex = 0;
            CurrentLevelIndex++;
            BackgroundLevelIndex++;
            if (CurrentLevelIndex >= levels.Count)
            {
                BackgroundLevelIndex = UnityEngine.Random.Range(levels.Count - 5, levels.Count);
            }
            LevelCompletedEvent.Invoke(score);
        }
        else
        {
            WaveCompletedEvent.Invoke();
        }
        missTargetCount = 0;

        // Reloads currentLevel from BackgroundLevelIndex, which is the new level after a
        // completion, and stores the wave index that BackgroundManager checks.
        currentLevel = levels[BackgroundLevelIndex];
        currentLevel.activeWaveIndex = currentWaveIndex;
        yield return new WaitForSeconds(2.5f);
        
        // A finished level waits for StartNextWave instead of starting the next wave itself.
        if (isLevelComplated == false)
        {
            StartCoroutine(ChacacterUpAnim(5));
            StartCoroutine(StartWave(2.5f));
        }
    }
    public void StartGame()
    {
        score = 0;
        missTargetCount = 0;
        isGamePlaying = true;
        currentLevel = levels[BackgroundLevelIndex];
        currentLevel.activeWaveIndex = currentWaveIndex;
        GameStartedEvent.Invoke();
        StartCoroutine(ChacacterUpAnim(1.75f));
        StartCoroutine(StartWave(3.5f));
    }

    IEnumerator StartWave(float waitTime)
    {
        // The wave score resets before the UI announces the wave; play resumes only after
        // waitTime.
        waveScore = 0;
        WaveStartedUIEvent.Invoke(currentLevel);
        yield return new WaitForSeconds(waitTime);
        WaveStartedEvent.Invoke(currentLevel);
        
    }
    public void StartNextWave()
    {
        StartCoroutine(ChacacterUpAnim(1.75f));
        StartCoroutine(StartWave(3.5f));
    }
    /// <summary>
    /// Raises the character at speed units/s until y reaches -3.45. ChacacterDownAnim lowers it to
    /// -6.45, three units down, which takes 0.6 s at speed 5.
    /// </summary>
    IEnumerator ChacacterUpAnim(float speed)
    {
        while (character.transform.position.y < -3.45f)
        {
            character.transform.position += Vector3.up * speed * Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }
    IEnumerator ChacacterDownAnim(float speed)
    {
        while (character.transform.position.y > -6.45f)
        {
            character.transform.position += Vector3.down * speed * Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }
}
