/*
 * Marks a spawned target as a plate or a bomb, picks its sprite, and on a hit raises the static
 * plate or bomb event with its TargetObj. TargetManager calls SetTarget right after taking the
 * object from its pool. It listens to both events to put the target back in the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class Target : MonoBehaviour
{
    #region Private Variables

    private TargetType targetType;

    #endregion

    #region Public Fields
    [SerializeField] private SpriteRenderer spriteRenderer;
    [SerializeField] private List<Sprite> plateSprites = new List<Sprite>();
    [SerializeField] private Sprite bombSprite;
    [SerializeField] private Sprite reloadSprite;
    public bool isBomb;

    #endregion

    #region Object References

    private TargetManager.TargetObj thisTarget;

    #endregion

    #region Events

    public static System.Action<TargetManager.TargetObj> HitPlateEvent;
    public static System.Action<TargetManager.TargetObj> HitBombEvent;

    #endregion

    public void SetTarget(bool isBomb, TargetManager.TargetObj target)
    {
        thisTarget = target;

        if (isBomb) SetBomb();
        else SetPlate();
    }

    public void OnHit()
    {
        switch (targetType)
        {
            case TargetType.plate:
                OnHitPlate();
                break;
            case TargetType.bomb:
                OnHitBomb();
                break;
            default:
                break;
        }
    }

    private void OnHitBomb()
    {
        // Freezes the bomb in place before the event, so it stops moving once hit.
        thisTarget.rigid.isKinematic = true;
        thisTarget.rigid.velocity = Vector2.zero;

        HitBombEvent.Invoke(thisTarget);
    }

    private void OnHitPlate()
    {
        HitPlateEvent.Invoke(thisTarget);
    }

    private void SetBomb()
    {
        targetType = TargetType.bomb;
        spriteRenderer.sprite = bombSprite;

        isBomb = true;
    }

    private void SetPlate()
    {
        targetType = TargetType.plate;
        isBomb = false;

        int index = GameManager.instance.CurrentLevelIndex;
        // Cycles plate sprites by level: level index 7 with 3 sprites gives sprite 1. An empty
        // list makes the modulo throw.
        index = index % plateSprites.Count;

        spriteRenderer.sprite = plateSprites[index];
    }

    public void SetReloadTarget()
    {
        // Bombs keep their bomb sprite during a reload.
        if (isBomb) return;

        spriteRenderer.sprite = reloadSprite;
    }

    private enum TargetType
    {
        plate,
        bomb
    }

}
