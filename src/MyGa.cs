/*
 * Sends GameAnalytics design events about level progress: the level reached, a ten-second duration
 * bucket for the completed level, and the level of each game over, plus a one-time first-game-over
 * event. Start stores the component in a static instance that UIManager calls, so this Start must
 * have run before any level or game ends.
 */
using UnityEngine;
using GameAnalyticsSDK;

public class MyGa : MonoBehaviour
{
    public static MyGa instance;

    // Start is called before the first frame update
    void Start()
    {
        instance = this;

    }

    public void ReachedLevel(int level)
    {
        GameAnalytics.NewDesignEvent("MyMetaData:ReachedLevels:" + level.ToString(), 1);
    }

    public void LevelDuration(float duration, int completedLevel)
    {

        // Buckets are inclusive upper bounds in ten-second steps. For example, 25 seconds gives
        // the :30 bucket, exactly 10 gives :10, and anything over 80 goes to :>80.
        if (duration <= 10)
        {
            GameAnalytics.NewDesignEvent("MyMetaData:LevelDuration:Level " + completedLevel.ToString() + ":10", 1);
        }
        else if (duration <= 20)
        {
            GameAnalytics.NewDesignEvent("MyMetaData:LevelDuration:Level " + completedLevel.ToString() + ":20", 1);
        }
        else if (duration <= 30)
        {
            GameAnalytics.NewDesignEvent("MyMetaData:LevelDuration:Level " + completedLevel.ToString() + ":30", 1);
        }
        else if (duration <= 40)
        {
            GameAnalytics.NewDesignEvent("MyMetaData:LevelDuration:Level " + completedLevel.ToString() + ":40", 1);
        }
        else if (duration <= 50)
        {
            GameAnalytics.NewDesignEvent("MyMetaData:LevelDuration:Level " + completedLevel.ToString() + ":50", 1);
        }
        else if (duration <= 60)
        {
            GameAnalytics.NewDesignEvent("MyMetaData:LevelDuration:Level " + completedLevel.ToString() + ":60", 1);
        }
        else if (duration <= 70)
        {
            GameAnalytics.NewDesignEvent("MyMetaData:LevelDuration:Level " + completedLevel.ToString() + ":70", 1);
        }
        else if (duration <= 80)
        {
            GameAnalytics.NewDesignEvent("MyMetaData:LevelDuration:Level " + completedLevel.ToString() + ":80", 1);
        }
        else
        {
            GameAnalytics.NewDesignEvent("MyMetaData:LevelDuration:Level " + completedLevel.ToString() + ":>80", 1);
        }

    }

    public void GameOverLevel(int deadLevel)
    {
        GameAnalytics.NewDesignEvent("MyMetaData:GameOverrLevel:" + deadLevel, 1);
        // GetInt returns 0 for a missing key, so only the first game over recorded in PlayerPrefs
        // sends the extra event. Any nonzero value written below suppresses it from then on.
        if (PlayerPrefs.GetInt("FirstGameOverrssLevel") == 0)
        {
            GameAnalytics.NewDesignEvent("MyMetaData:FirstGameOverrLevel:" + deadLevel, 1);
            PlayerPrefs.SetInt("FirstGameOverrssLevel", 23213);
        }

    }

}
