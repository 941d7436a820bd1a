using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fixed launch sequence that TargetManager may play instead of a random spawn.
/// </summary>
[CreateAssetMenu(fileName = "PatternData", menuName = "Pattern/Data", order = 1)]
public class PatternData : ScriptableObject
{
    [Header("Target List")]
    public List<Target> targets = new List<Target>();

    [System.Serializable]
    public class Target
    {
        /// <summary>
        /// Only used when wait is manuel, and given in seconds.
        /// </summary>
        [Range(0f, 2f)]
        public float manuelWaitTime;
        public Side side;
        public bool isBomb;
        /// <summary>
        /// A moveSpeed of manuel has no case in GetTargetSpeed and yields speed 0.
        /// </summary>
        public DifficultyState moveSpeed;
        /// <summary>
        /// Selects the wave's wait before the next pattern entry. The mid value is the middle of
        /// minWait and maxWait.
        /// </summary>
        public DifficultyState wait;

        public enum DifficultyState
        {
            min,
            mid,
            max,
            manuel
        }

        public enum Side
        {
            right,
            left
        }
    }
}
