/*
 * Plays the shot clip on the attached AudioSource each time GameManager raises FireEvent;
 * PlayOneShot lets shots overlap.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    [SerializeField] private AudioClip shotSound;

    private AudioSource source;

    void Start()
    {
        source = GetComponent<AudioSource>();

        GameManager.FireEvent += OnFire;
    }

    private void OnFire()
    {
        source.PlayOneShot(shotSound);
    }

}
