/*
 * Shows hit effects and moves the scenery. Each plate hit takes an explosion and a crack object
 * from their pools, places them at the plate and returns them after a fixed delay. Between waves,
 * four background layers scroll left at different speeds for parallax. Level changes switch the
 * active prop set and return the layers to their start positions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BackgroundManager : MonoBehaviour
{
    /// <summary>
    /// One level's scenery; all its props are switched on or off together.
    /// </summary>
    [System.Serializable]
    public class BackGround
    {
        public List<GameObject> props = new List<GameObject>();
    }

    [SerializeField] private List<GameObject> crackPrefabs = new List<GameObject>();
    [SerializeField] private List<GameObject> crackPool = new List<GameObject>();
    private List<GameObject> explosionPool = new List<GameObject>();
    public List<BackGround> levelProps = new List<BackGround>();

    [SerializeField] GameObject explosionPrefab;

    public Transform layer1;
    public Transform layer2;
    public Transform layer3;
    public Transform layer4;
    private Vector3 layer1StartPos;
    private Vector3 layer2StartPos;
    private Vector3 layer3StartPos;
    private Vector3 layer4StartPos;

    /// <summary>
    /// Takes the first pooled crack and activates it. With an empty pool, it instantiates the
    /// prefab picked by the current level modulo the prefab count, then recurses once to hand it
    /// out.
    /// </summary>
    public GameObject GetCrack
    {
        get
        {
            if (crackPool.Count > 0)
            {
                var crack = crackPool[0];
                crack.SetActive(true);
                crackPool.Remove(crack);
                return crack;
            }
            int indexer = GameManager.instance.CurrentLevelIndex % crackPrefabs.Count;
            crackPool.Add(Instantiate(crackPrefabs[indexer]));
            return GetCrack;
        }
    }

    private void PoolCrack(GameObject crack)
    {
        crack.SetActive(false);
        crackPool.Add(crack);
    }
    /// <summary>
    /// Same pooling as GetCrack but with one prefab, so explosions are kept across levels.
    /// </summary>
    public GameObject GetExplosion
    {
        get
        {
            if (explosionPool.Count > 0)
            {
                var exp = explosionPool[0];
                exp.SetActive(true);
                explosionPool.Remove(exp);
                return exp;
            }
            explosionPool.Add(Instantiate(explosionPrefab));
            return GetExplosion;
        }
    }

    private void PoolExplosion(GameObject explosion)
    {
        explosion.SetActive(false);
        explosionPool.Add(explosion);
    }

    void Start()
    {
        layer1StartPos = layer1.position;
        layer2StartPos = layer2.position;
        layer3StartPos = layer3.position;
        layer4StartPos = layer4.position;
        ChangeBackground(GameManager.instance.CurrentLevelIndex);
        GameManager.WaveCompletedEvent += OnWaveComplated;
        GameManager.LevelCompletedEvent += OnLevelComplated;
        GameManager.GameFinishedEvent += OnGameFinished;
        GameManager.WaveStartedEvent += OnWaweStarted;
        Target.HitPlateEvent += OnHitTarget;
    }

    /// <summary>
    /// Clearing at the first wave means cracks made later come from the prefab for the new level
    /// index.
    /// </summary>
    private void OnWaweStarted(LevelData newWawe)
    {
        if (newWawe.activeWaveIndex == 0)
        {
            //wavecompleted event hedef kapta çalışıyor bu yüzden en başta verileri siliyorum.
            foreach (GameObject crack in crackPool) Destroy(crack);
            crackPool.Clear();
        }
    }

    /// <summary>
    /// The explosion goes back to its pool after 0.6 s. The crack is sized to 80% of the plate's
    /// world scale and broken apart by CrackExplosion.
    /// </summary>
    private void OnHitTarget(TargetManager.TargetObj target)
    {
        Vector3 pos = target.rigid.transform.position;
        GameObject explosion = GetExplosion;
        explosion.transform.position = pos;
        explosion.GetComponent<Animator>().SetTrigger("blow");
        StartCoroutine(FireExplosion(explosion));
        GameObject crack = GetCrack;
        crack.transform.position = pos;
        crack.transform.localScale = target.rigid.transform.lossyScale * 0.8f;
        StartCoroutine(CrackExplosion(crack));

    }

    IEnumerator FireExplosion(GameObject explosion)
    {
        yield return new WaitForSeconds(0.6f);
        PoolExplosion(explosion);
    }
    IEnumerator CrackExplosion(GameObject crack)
    {
        Rigidbody2D[] childs = crack.GetComponentsInChildren<Rigidbody2D>();
        for (int i = 0; i < childs.Length; i++)
        {
            // Piece i is pushed along (-1, 1) turned by i*90°, then clamped. The first four pieces
            // get (-0.45, 0.95), (-0.45, 0), (0.45, 0) and (0.45, 0.95), so two fly up and two
            // slide sideways. The int Random.Range gives a force of 50 to 149.
            Vector3 direction = Quaternion.Euler(0, 0, i * 90) * new Vector3(-1, 1, 0);
            float magnitude = Random.Range(50, 150);
            
            float x = direction.x;
            float y = direction.y;
           
            x = Mathf.Clamp(x, -0.45f, 0.45f);
            y = Mathf.Clamp(y, 0, 0.95f);
            direction = new Vector3(x, y, direction.z);

            childs[i].AddForce(direction * magnitude);
        }
        yield return new WaitForSeconds(1.5f);
        //karenin destroy olmasını istemiyorum.
        //deactive edip start positiona gelmesini sağlıyorum.
        for (int i = 0; i < childs.Length; i++)
        {
            childs[i].velocity = Vector2.zero;
            childs[i].transform.localPosition = Vector3.zero;
        }
        PoolCrack(crack);
    }

    private void OnGameFinished(int obj)
    {
        StartCoroutine(SetStartPosition());
    }

    private void OnLevelComplated(int currentScore)
    {
        ChangeBackground(GameManager.instance.CurrentLevelIndex);
    }

    private void OnWaveComplated()
    {
        StartCoroutine(MoveBackground());
    }

    /// <summary>
    /// After half a second, scrolls for two seconds: layer1 moves about 8 units and layer4 about
    /// 0.4. Offsets add up over waves until ResetPositions runs.
    /// </summary>
    IEnumerator MoveBackground()
    {
        yield return new WaitForSeconds(0.5f);
        float timer = duration;
        while (timer > 0)
        {
            layer1.position += Vector3.left * layer1Speed * Time.deltaTime;
            layer2.position += Vector3.left * layer2Speed * Time.deltaTime;
            layer3.position += Vector3.left * layer3Speed * Time.deltaTime;
            layer4.position += Vector3.left * layer4Speed * Time.deltaTime;

            timer -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }


    /// <summary>
    /// Activates only the prop set at levelIndex modulo the set count: level 5 with three sets
    /// shows set 2.
    /// </summary>
    void ChangeBackground(int levelIndex)
    {
        ResetPositions();
        int index = levelIndex % levelProps.Count;
        for (int i = 0; i < levelProps.Count; i++)
        {
            var bg = levelProps[i].props;
            bool isActive = index == i;
            foreach (var item in bg)
            {
                item.SetActive(isActive);
            }
        }
    }

    /// <summary>
    /// The layers return to their start two seconds after game over.
    /// </summary>
    IEnumerator SetStartPosition()
    {
        yield return new WaitForSeconds(2f);
        ResetPositions();
    }

    void ResetPositions()
    {
        layer1.position = layer1StartPos;
        layer2.position = layer2StartPos;
        layer3.position = layer3StartPos;
        layer4.position = layer4StartPos;
    }

    private float layer1Speed = 4;
    private float layer2Speed = 1.1f;
    private float layer3Speed = 0.75f;
    private float layer4Speed = 0.2f;
    private float duration = 2;

    public static System.Action BackgroundChangedEvent;
}
