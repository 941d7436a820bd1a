/*
 * Drives one crosshair that predicts where a thrown plate will cross the crosshair's fixed x and
 * glides there, then judges whether a shot lands. Plates arrive through TargetManager's side
 * events. The first is followed at once, and later ones wait in targets until the current plate is
 * hit, missed or reloaded. FollowTarget links the steps: GetHitInformation predicts the crossing
 * time and height, MoveAim moves the sprite there, and TargetPool counts a miss once the plate
 * leaves the hit window and later hands it back for pooling. GameManager polls FireInput and
 * MissCondition each frame and answers with OnHitTarget or ReloadAim.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AimManager : MonoBehaviour
{
    /// <summary>
    /// Prediction for one plate: the seconds until it reaches the crosshair's x, and its height at
    /// that moment.
    /// </summary>
    private class Hit
    {
        public float hitTime;
        public float hitPosition;
        public bool isHited;
        public TargetManager.TargetObj target;

        public Hit(float time, float position, TargetManager.TargetObj targetObj)
        {
            target = targetObj;
            hitTime = time;
            hitPosition = position;
            isHited = false;
        }
    }
    /// <summary>
    /// The hit radius scales with the plate's width: a localScale.x of 2.1 gives 0.5 world units.
    /// It reads currentTarget, so it needs a followed plate.
    /// </summary>
    public float HitDistance
    {
        get
        {
            return currentTarget.rigid.transform.localScale.x / 4.2f;
        }
    }
    public enum AimSide
    {
        /// <summary>
        /// The one side listens to plates from both sides and fires on a single key or click.
        /// GoneCondition never reports a pass for it.
        /// </summary>
        right, left, one
    }
    public enum AimState
    {
        ready, reloading
    }
    public enum AimStateInfo
    {
        /// <summary>
        /// noneTarget means the shot is ignored for this crosshair, because it has no plate or is
        /// reloading. missTarget makes GameManager reload a crosshair.
        /// </summary>
        noneTarget, hitTarget, missTarget
    }

    public AimSide aimSide;
    public AimState aimState;

    [SerializeField] List<Sprite> aimSprites = new List<Sprite>();
    /// <summary>
    /// With oneTapShoot, a single key or click fires instead of a per-side key or screen half; see
    /// FireInput.
    /// </summary>
    [SerializeField] private bool oneTapShoot;
    [SerializeField] private TargetManager.TargetObj currentTarget;
    [SerializeField] List<TargetManager.TargetObj> targets = new List<TargetManager.TargetObj>();
    
    private Coroutine moveCoroutine;
    private Coroutine poolCoroutine;
    /// <summary>
    /// Resting height after the last plate is hit. TargetPool also pools a plate once it falls one
    /// unit below this.
    /// </summary>
    public static float aimDownPosition = -0.78f;
    private Vector3 aimStartPosition;
    private bool isGamePlaying;
    [SerializeField] Animator charAnim;
    [SerializeField] SpriteRenderer charSprite;
    [SerializeField] Animator shotgunFx;
    [SerializeField] SpriteRenderer aim;
    public static Action<TargetManager.TargetObj> PoolTargetEvent;
    /// <summary>
    /// Carries the seconds until the reloaded plate drops out of view, computed by GetExitTime.
    /// </summary>
    public static Action<float> ReloadEvent;
    public static Action MissTargetEvent;

    /// <summary>
    /// Subscribes by side so each crosshair only receives its own plates; the one side takes both
    /// streams.
    /// </summary>
    private void Start()
    {

        aimStartPosition = aim.transform.position;
        if (aimSide == AimSide.right)
        {
            TargetManager.RightTargetCreatedEvent += OnTargetCreated;
        }
        else if (aimSide == AimSide.left)
        {
            TargetManager.LeftTargetCreatedEvent += OnTargetCreated;
        }
        else if (aimSide == AimSide.one)
        {
            TargetManager.RightTargetCreatedEvent += OnTargetCreated;
            TargetManager.LeftTargetCreatedEvent += OnTargetCreated;
        }
        int currentLevel = GameManager.instance.CurrentLevelIndex;
        // The sprite cycles with the level: level 7 with three sprites uses sprite 1.
        currentLevel %= aimSprites.Count;
        aim.sprite = aimSprites[currentLevel];
        UpdateCrossIcons();
        //running manager events
        GameManager.GameStartedEvent += OnGameStarted;
        GameManager.WaveStartedEvent += OnWaveStarted;
        GameManager.WaveCompletedEvent += OnWaveComplated;
        GameManager.LevelCompletedEvent += OnLevelComplated;
        GameManager.GameFinishedEvent += OnGameFinished;
    }

    /// <summary>
    /// Stops play, forgets the current and queued plates, and halts reload and movement. Level
    /// completion and game over reuse it.
    /// </summary>
    private void OnWaveComplated()
    {
        isGamePlaying = false;
        currentTarget = null;
        targets.Clear();
        if (reloadCoroutine != null)
        {
            StopCoroutine(reloadCoroutine);
        }
        if (moveCoroutine != null)
        {
            StopCoroutine(moveCoroutine);
        }

    }

    private void OnWaveStarted(LevelData obj)
    {
        isGamePlaying = true;
    }

    private void OnLevelComplated(int currentScore)
    {
        UpdateCrossIcons();
        OnWaveComplated();
    }

    private void UpdateCrossIcons()
    {
        int currentLevel = GameManager.instance.CurrentLevelIndex;
        currentLevel %= aimSprites.Count;
        aim.sprite = aimSprites[currentLevel];
    }

    private void OnGameStarted()
    {
        aim.transform.position = aimStartPosition;
    }

    private void OnGameFinished(int obj)
    {
        OnWaveComplated();
    }
    /// <summary>
    /// Seconds the crosshair stays gray and unable to fire after a miss.
    /// </summary>
    private float reloadTime = 0.5f;
    private float hitDistance = 0.45f;

    void Update()
    {
    }
    /// <summary>
    /// Penalty for a missed shot: it counts the miss, plays the shot, hands the plate to its reload
    /// behaviour and locks the crosshair for reloadTime. GameManager only calls it after
    /// MissCondition found a plate. GetExitTime reads currentTarget, so it must run before
    /// currentTarget is cleared.
    /// </summary>
    public void ReloadAim()
    {
        if (reloadCoroutine != null)
        {
            StopCoroutine(reloadCoroutine);
        }

        if (moveCoroutine != null)
        {
            StopCoroutine(moveCoroutine);
        }

        if (poolCoroutine != null)
        {
            StopCoroutine(poolCoroutine);
        }

        MissTargetEvent.Invoke();
        OnFire();
        currentTarget.target.SetReloadTarget();
        ReloadEvent.Invoke(GetExitTime());
        currentTarget = null;
        reloadCoroutine = StartCoroutine(Reload());
    }
    private Coroutine reloadCoroutine;
    public bool isPerfectMode;

    /// <summary>
    /// Cancels a pending reload and restores the white, ready crosshair, so a newly followed plate
    /// can be shot at once.
    /// </summary>
    private void CheckReloadState()
    {
        if (reloadCoroutine != null)
        {
            StopCoroutine(reloadCoroutine);
        }

        if (aimState == AimState.reloading)
        {
            aim.color = Color.white;
            aimState = AimState.ready;
        }
    }
    IEnumerator Reload()
    {
        aim.color = Color.gray;
        aimState = AimState.reloading;
        yield return new WaitForSeconds(reloadTime);
        aim.color = Color.white;
        aimState = AimState.ready;
    }
    /// <summary>
    /// Visual only. The muzzle flash sits at x 0.4 for the right crosshair and -0.4 otherwise, and
    /// the character flips to face the side that fired.
    /// </summary>
    public void OnFire()
    {
        float x = aimSide == AimSide.right ? 0.4f : -0.4f;
        shotgunFx.transform.position = new Vector3(x, shotgunFx.transform.position.y, shotgunFx.transform.position.z);
        shotgunFx.SetTrigger("Fire");

        charSprite.flipX = aimSide == AimSide.right;
        charAnim.SetTrigger("Fire");
    }

    public void OnHitTarget()
    {
        // A hit that ended the wave drops the other crosshair's plate in the same frame.
        if (currentTarget == null)
        {
            return;
        }
        // Both coroutines are stopped so the hit plate is neither counted as a miss nor chased
        // further.
        StopCoroutine(moveCoroutine);
        StopCoroutine(poolCoroutine);
        currentTarget.target.OnHit();
        targets.Remove(currentTarget);
        currentTarget = null;
        OnFire();
        aimState = AimState.ready;

        // The next queued plate is followed; with none left, the crosshair sinks to its resting
        // height.
        if (targets.Count > 0)
        {
            FollowTarget(targets[0]);
        }
        else
        {
            moveCoroutine = StartCoroutine(MoveDown());
        }
    }
    /// <summary>
    /// A plate is followed straight away when the crosshair is free or its plate object is gone.
    /// Otherwise it joins the queue in arrival order.
    /// </summary>
    private void OnTargetCreated(TargetManager.TargetObj target)
    {
        if (currentTarget == null || currentTarget.rigid == null)
        {
            FollowTarget(target);
        }
        else
        {
            targets.Add(target);
        }
    }

    private void FollowTarget(TargetManager.TargetObj target)
    {
        // Keeps its own TargetObj built from the same rigidbody and target. It then restarts from
        // aimStartPosition so the prediction is measured from a known x.
        currentTarget = new TargetManager.TargetObj(target.rigid, target.target);
        aim.transform.position = aimStartPosition;
        Hit hit = GetHitInformation(target);
        if (moveCoroutine != null)
        {
            StopCoroutine(moveCoroutine);
        }
        CheckReloadState();
        // Removes the plate from the queue if it came from there; the movement and miss-watch
        // coroutines then run side by side.
        targets.Remove(target);
        moveCoroutine = StartCoroutine(MoveAim(hit));
        poolCoroutine = StartCoroutine(TargetPool(hit));
    }

    /// <summary>
    /// Ballistic prediction with g = 9.81: the time to cover the horizontal gap at constant speed,
    /// then the height y + vy*t - 4.905*t². Example: a plate 3 units away moving at 6 units/s gives
    /// t = 0.5; with vy = 5 from y = -1, the height is -1 + 2.5 - 1.226 = 0.274.
    /// </summary>
    private Hit GetHitInformation(TargetManager.TargetObj targetObj)
    {
        Rigidbody2D targetObject = targetObj.rigid;

        float bx = Math.Abs(targetObject.velocity.x);
        float by = targetObject.velocity.y;
        float ax = Math.Abs(targetObject.transform.position.x - aim.transform.position.x);
        float xtime = ax / bx;
        float yDistance = by * xtime + (-4.905f * (xtime * xtime));
        float pos = targetObject.transform.position.y + yDistance;

        return new Hit(xtime, pos, targetObj);
    }

    /// <summary>
    /// Moves only vertically, keeping the crosshair's x. It covers dp per hitTime so it arrives
    /// about when the plate does: a 1.2-unit climb over 0.5 s runs at 2.4 units/s. The last frame
    /// can overshoot by part of one step.
    /// </summary>
    IEnumerator MoveAim(Hit hit)
    {
        Vector3 hitPoint = new Vector3(aim.transform.position.x, hit.hitPosition, 0);
        Vector3 dp = hitPoint - aim.transform.position;
        float timer = hit.hitTime;
        float moveTime = 1 / hit.hitTime;
        while (timer > 0)
        {
            aim.transform.position += dp * Time.deltaTime * moveTime;
            timer -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }

    // reload için çıkış zamanı hesaplanması yapılıyor.
    float GetExitTime()
    {
        // Time until the plate falls to y = -2. A rising plate first climbs for vy/9.81 s to its
        // apex, then free-falls. Example: vy = 4.905 from y = 0 climbs for 0.5 s to 1.226, then
        // falls sqrt(2*3.226/9.81) ≈ 0.81 s, 1.31 s in total.
        float time = 0;
        Rigidbody2D target = currentTarget.rigid;
        float by = target.velocity.y;
        float ay = target.transform.position.y;
        float boundsY = -2f;

        if (by > 0)
        {
            float xtime = by / 9.81f;
            time += xtime;
            float yDistance = by * xtime + (-4.905f * (xtime * xtime));
            ay += yDistance;
            float deltaY = ay - boundsY;
            float falltime = Mathf.Sqrt(2 * deltaY / 9.81f);
            time += falltime;

            return time;
        }
        else
        {
            float deltaY = ay - boundsY;
            float vf = Mathf.Sqrt((by * by) + (19.62f * deltaY));
            float fallTime = (vf - by) / 9.81f;

            return fallTime;
        }
    }
    /// <summary>
    /// Waits until the plate reaches the crosshair, then for the time it needs to cross HitDistance
    /// at its current speed. If the crosshair still holds a plate then, the window has passed, and
    /// a miss is raised unless the plate is a bomb, so bombs may fly by unshot. The crosshair moves
    /// on to the next queued plate. This coroutine keeps waiting until the plate is below
    /// aimDownPosition - 1 and then hands it back for pooling.
    /// </summary>
    IEnumerator TargetPool(Hit hit)
    {
        yield return new WaitForSeconds(hit.hitTime);
        // A wave end clears currentTarget without stopping this coroutine, so the watch ends here.
        if (currentTarget == null || currentTarget.rigid == null)
        {
            yield break;
        }
        float exitTime = HitDistance / hit.target.rigid.velocity.magnitude;
        yield return new WaitForSeconds(exitTime);
        if (currentTarget == null || currentTarget.rigid == null)
        {
            yield break;
        }
        if (currentTarget.target.isBomb == false)
        {
            MissTargetEvent.Invoke();
        }

        currentTarget = null;
        if (targets.Count > 0)
        {
            FollowTarget(targets[0]);
        }
        yield return new WaitUntil(() => hit.target.rigid.transform.position.y < aimDownPosition - 1);
        PoolTargetEvent.Invoke(hit.target);
    }

    /// <summary>
    /// Sinks one unit per second to aimDownPosition and snaps there. Once play ends, it stops early
    /// without snapping.
    /// </summary>
    IEnumerator MoveDown()
    {
        while (aim.transform.position.y > aimDownPosition && isGamePlaying)
        {
            aim.transform.position -= Vector3.up * Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        if (isGamePlaying)
        {
            aim.transform.position = new Vector3(aim.transform.position.x, aimDownPosition, aim.transform.position.z);
        }
    }

    /// <summary>
    /// Verdict GameManager reads after a fire press: hit when the plate is within HitDistance or
    /// has already passed, otherwise missTarget. It asks FireInput itself, so a crosshair whose own
    /// input was not pressed also returns missTarget while it has a plate.
    /// </summary>
    public AimStateInfo MissCondition()
    {
        AimStateInfo info = AimStateInfo.missTarget;

        if (currentTarget == null || currentTarget.rigid == null)
        {
            info = AimStateInfo.noneTarget;
            return info;
        }

        if (aimState == AimState.reloading)
        {
            info = AimStateInfo.noneTarget;
            return info;
        }

        float dist = Vector3.Distance(currentTarget.rigid.transform.position, aim.transform.position);
        bool distCondition = dist <= HitDistance;

        if (FireInput() && distCondition)
        {
            info = AimStateInfo.hitTarget;
        }
        if (FireInput() && GoneCondition()) //atamadan geçerse
        {
            info = AimStateInfo.hitTarget;
        }

        return info;

    }
    /// <summary>
    /// The left crosshair treats a plate to its right as passed, and the right crosshair a plate to
    /// its left, so a late shot still counts as a hit.
    /// </summary>
    bool GoneCondition()
    {

        if (aimSide == AimSide.left)
        {
            return currentTarget.rigid.transform.position.x > aim.transform.position.x;
        }
        else if (aimSide == AimSide.right)
        {
            return currentTarget.rigid.transform.position.x < aim.transform.position.x;
        }
        return false;
    }
    /// <summary>
    /// Returns infinity without a plate, so GameManager never picks this crosshair as the nearer
    /// one to reload.
    /// </summary>
    public float GetTargetDistance()
    {
        if (currentTarget == null || currentTarget.rigid == null)
        {
            return Mathf.Infinity;
        }
        return Vector3.Distance(currentTarget.rigid.transform.position, aim.transform.position);
    }
    /// <summary>
    /// Auto-fire check for perfect mode: hit once the plate is within 30% of HitDistance or has
    /// passed, and never at a bomb.
    /// </summary>
    AimStateInfo PerfectCondition()
    {
        AimStateInfo info = AimStateInfo.missTarget;

        if (currentTarget == null || currentTarget.rigid == null)
        {
            info = AimStateInfo.noneTarget;
            return info;
        }
        if (currentTarget.target.isBomb == true)
        {
            info = AimStateInfo.noneTarget;
            return info;
        }

        if (aimState == AimState.reloading)
        {
            info = AimStateInfo.noneTarget;
            return info;
        }
        float dist = Vector3.Distance(currentTarget.rigid.transform.position, aim.transform.position);

        bool distCondition = dist <= HitDistance * 0.3f;
        if (distCondition || GoneCondition()) //atamadan geçerse
        {
            info = AimStateInfo.hitTarget;
        }
        return info;
    }
    /// <summary>
    /// Returns false while reloading, outside play or without a plate, so presses then are ignored.
    /// Editor runs use Space or this side's arrow key; devices use the left mouse button or a touch
    /// that began on this crosshair's half of the screen.
    /// </summary>
    public bool FireInput()
    {
        if (aimState == AimState.reloading)
        {
            return false;
        }
        if (isGamePlaying == false)
        {
            return false;
        }
        if (currentTarget == null || currentTarget.rigid == null)
        {
            return false;
        }

        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            if (aimSide == AimSide.one) return Input.GetKeyDown(KeyCode.Space);
            if (oneTapShoot == true)
            {
                // In perfect mode the key press is replaced by PerfectCondition, so the shot fires
                // on its own at the right moment.
                return isPerfectMode == false ? Input.GetKeyDown(KeyCode.Space) : PerfectCondition() == AimStateInfo.hitTarget;
            }
            return aimSide == AimSide.right ? Input.GetKeyDown(KeyCode.RightArrow) : Input.GetKeyDown(KeyCode.LeftArrow);
        }
        else
        {
            if (aimSide == AimSide.one) return Input.GetMouseButtonDown(0);

            if (oneTapShoot == false)
            {
                bool response = false;
                // Only touches that began this frame count, and the last one in the list decides
                // when taps land on both halves.
                foreach (var item in Input.touches)
                {
                    if (item.phase == TouchPhase.Began)
                    {
                        if (aimSide == AimSide.right)
                        {
                            // Screen.width / 2 is integer division, so a 1081-pixel-wide screen
                            // splits at x 540.
                            response = item.position.x > Screen.width / 2;
                        }
                        else
                        {
                            response = item.position.x < Screen.width / 2;
                        }
                    }
                }
                return response;
            }
            else
            {
                return Input.GetMouseButtonDown(0);
            }
        }
    }
}
