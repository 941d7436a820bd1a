/*
 * Level asset made from the Level/Data create menu: plate count, success count, bomb chance and
 * per-wave ranges for target scale, spawn wait and launch speed.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "LevelData", menuName = "Level/Data", order = 1)]
public class LevelData : ScriptableObject
{
    [Header("End Conditions")]
    public int targetCount;
    public int successCount;
    [Space(10)]
    [Header("Powerup Rates")]
    public int bombRate;
    /// <summary>
    /// Set only at runtime and not saved with the asset; it indexes levelWaves, so it must stay in
    /// range.
    /// </summary>
    [System.NonSerialized]
    public int activeWaveIndex;
    [Space(10)]
    [Header("Waves")]
    public List<Wave> levelWaves = new List<Wave>();

    [System.Serializable]
    public class Wave
    {
        [Header("Scale Settings")]
        public float startScale;
        public float finishScale;
        public float scaleDownRate;
        [Space(10)]
        [Header("Wait Between Targets")]
        public float minWait;
        public float maxWait;
        [Space(10)]
        [Header("Targets Move Speeds")]
        public float minSpeed;
        public float maxSpeed;
    }
}
