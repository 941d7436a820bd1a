/*
 * Drives the HUD and panels from GameManager and AimManager events: level numbers, plate counter,
 * per-wave sliders and labels, hearts, a brief shot flash, and the transition and finish panels.
 * It keeps the best score in PlayerPrefs and times each level for MyGa, whose static instance must
 * exist before a level or game ends. OnWaveStarted must run before any score or completion event.
 * It picks the active wave label and stores the level those handlers read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    public Sprite heartOn, heartOff;
    #region Create Target Fields

    private int createdTargetCount;

    #endregion

    #region Panel Objects Fields

    public GameObject startPanel, gamePanel, transitionPanel, finishPanel;
    public Image plateImage;
    public Text bestText, lastText, currentLevelText, nextLevelText, plateText, finishScoreText, finishLevelText, gameOverText;
    public List<Text> waveTexts = new List<Text>();
    public List<Image> waveStateImages = new List<Image>();
    public Sprite waveOnImage, waveOffImage;
    private Text activeWaveRatioText;

    private int currentWaveIndex;
    #endregion

    #region References

    private LevelData currentLevel;

    public GameObject hitIm;
    private Coroutine hitcoroutine;

    /// <summary>
    /// Seconds of scaled time since the last game start, level completion or game over, reported as
    /// the level duration.
    /// </summary>
    float levelTimerForAnalitik = 0f;

    #endregion

    #region Properties

    public List<Image> hearts = new List<Image>();

    public List<Slider> sliders = new List<Slider>();

    public int BestScore
    {
        get
        {
            return PlayerPrefs.GetInt("BestScore");
        }
        set
        {
            PlayerPrefs.SetInt("BestScore", value);
        }
    }

    #endregion

    void Start()
    {
        ShowBest();

        GameManager.GameStartedEvent += OnGameStarted;
        GameManager.WaveStartedUIEvent += OnWaveStarted;
        GameManager.WaveCompletedEvent += OnWaveComplated;
        GameManager.LevelCompletedEvent += OnLevelComplated;
        GameManager.GameFinishedEvent += OnGameFinished;
        GameManager.ScoreChangedEvent += OnScoreChanged;
        GameManager.FireEvent += OnFire;

        AimManager.MissTargetEvent += OnMissTarget;

    }

    private void OnFire()
    {
        // Restarting the coroutine keeps the flash on until 0.1 s after the latest shot, instead
        // of letting an earlier shot's coroutine hide it.
        if (hitcoroutine != null)
        {
            StopCoroutine(hitcoroutine);
        }

        hitcoroutine = StartCoroutine(Fire());

    }

    // Update is called once per frame
    void Update()
    {
        levelTimerForAnalitik += Time.deltaTime;
    }

    IEnumerator Fire()
    {
        hitIm.SetActive(true);
        yield return new WaitForSeconds(0.1f);
        hitIm.SetActive(false);

    }

    private void OnWaveStarted(LevelData levelData)
    {
        int level = GameManager.instance.CurrentLevelIndex + 1;
        currentLevelText.text = level.ToString();
        nextLevelText.text = (level + 1).ToString();

        currentLevel = levelData;
        // Kept so that score updates fill the slider of the wave that was active when it started.
        currentWaveIndex = levelData.activeWaveIndex;

        createdTargetCount = 0;


        plateImage.fillAmount = 1f;

        plateText.text = levelData.targetCount.ToString();
        SetWaveText(levelData);
        SetHearts();
    }

    private void SetHearts()
    {
        foreach (Image img in hearts)
        {
            img.gameObject.SetActive(true);
            img.sprite = heartOn;
        }

        // Shows the last targetCount - successCount + 1 hearts and hides the rest from the front.
        // For example, targetCount 20, successCount 17 and 5 hearts leave 4 visible and hide
        // hearts[0]. If that count reaches hearts.Count, all stay visible.
        int heartCountToClose = currentLevel.targetCount - currentLevel.successCount + 1;
        int heartsLength = hearts.Count - heartCountToClose;

        for (int i = 0; i < heartsLength; i++)
        {
            hearts[i].gameObject.SetActive(false);
        }
    }

    private void OnMissTarget()
    {
        foreach (Image img in hearts)
        {
            // Switches off the lowest-index visible heart that is still on; with all of them off,
            // nothing changes.
            if (img.gameObject.activeSelf && img.sprite == heartOn)
            {
                img.sprite = heartOff;
                break;
            }
        }
    }

    private void OnLevelComplated(int currentScore)
    {
        currentLevelText.text = string.Empty;
        nextLevelText.text = string.Empty;
        activeWaveRatioText.text = string.Empty;
        plateText.text = string.Empty;
        foreach (Slider slider in sliders)
        {
            slider.value = 0;
        }

        foreach (Image img in hearts)
        {
            img.gameObject.SetActive(true);
            img.sprite = heartOn;
        }

        ResetWaveStateImages();

        transitionPanel.SetActive(true);
        finishLevelText.text = (GameManager.instance.CurrentLevelIndex + 1).ToString();
        finishScoreText.text = currentScore.ToString();

        // Analytics go last, so the timer is read before it is reset; both calls report the
        // 1-based level.
        MyGa.instance.ReachedLevel(GameManager.instance.CurrentLevelIndex + 1);
        MyGa.instance.LevelDuration(levelTimerForAnalitik, GameManager.instance.CurrentLevelIndex + 1);
        levelTimerForAnalitik = 0f;
    }

    private void OnWaveComplated()
    {
        plateText.text = currentLevel.targetCount.ToString();
        plateImage.fillAmount = 1f;

        // Refills only visible hearts, so the hearts hidden for this level stay hidden.
        foreach (Image img in hearts)
        {
            if (img.gameObject.activeSelf)
            {
                img.sprite = heartOn;
            }
        }

        SetWaveStateImages();
        activeWaveRatioText.text = string.Empty;
    }

    private void SetWaveStateImages()
    {
        // Marks the finished wave's indicator; activeWaveIndex must be within waveStateImages.
        waveStateImages[currentLevel.activeWaveIndex].sprite = waveOnImage;
    }

    private void ResetWaveStateImages()
    {
        foreach (Image img in waveStateImages)
        {
            img.sprite = waveOffImage;
        }
    }

    private void OnScoreChanged(int currentWaveScore, int currentWaveTarget, int currentWaveRatio)
    {
        // The ratio is a whole percent, and dividing by 100f keeps the fraction: 75 gives 0.75.
        sliders[currentWaveIndex].value = currentWaveRatio / 100f;
        activeWaveRatioText.text = currentWaveScore + "/" + currentWaveTarget;
    }

    private void OnGameFinished(int score)
    {
        StartCoroutine(OpenFinishPanel(score));
    }

    private IEnumerator OpenFinishPanel(int score)
    {
        // Waits 2 seconds before resetting the HUD and showing the finish panel.
        yield return new WaitForSeconds(2f);

        foreach (Slider slider in sliders)
        {
            slider.value = 0;
        }

        foreach (Image img in hearts)
        {
            img.gameObject.SetActive(true);
            img.sprite = heartOn;
        }

        ResetWaveStateImages();
        activeWaveRatioText.text = string.Empty;
        lastText.text = score.ToString();
        gameOverText.text = score.ToString();

        // GetInt returns 0 for a missing key, so any positive first score becomes the best.
        if (score > BestScore)
            BestScore = score;

        ShowBest();

        finishPanel.SetActive(true);
        gamePanel.SetActive(false);

        MyGa.instance.GameOverLevel(GameManager.instance.CurrentLevelIndex + 1);
        levelTimerForAnalitik = 0f;
    }

    private void OnGameStarted()
    {
        levelTimerForAnalitik = 0f;

        startPanel.SetActive(false);
        gamePanel.SetActive(true);
    }

    private void ShowBest()
    {
        bestText.text = BestScore.ToString();
    }

    private void SetWaveText(LevelData levelData)
    {
        for (int i = 0; i < waveTexts.Count; i++)
        {
            // Only the active wave's label is shown and kept for ratio text. An index outside the
            // list hides all labels and leaves the previous label in place.
            if (levelData.activeWaveIndex == i)
            {
                waveTexts[i].gameObject.SetActive(true);
                activeWaveRatioText = waveTexts[i];
            }
            else
            {
                waveTexts[i].gameObject.SetActive(false);
            }
        }
    }
}
