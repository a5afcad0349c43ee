/*
 * Plays a 3D sound on a spawned effect and removes the effect after destroyDelay seconds.
 */
using UnityEngine;

public class Explode : MonoBehaviour
{
    [SerializeField] private string soundName = "Explosion";
    [SerializeField] private float soundRange = 100;
    [SerializeField] private float destroyDelay = 1;

    private void Start()
    {
        Destroy(gameObject, destroyDelay);
        // Duration 0 plays the clip once, with falloff from 20 units out to soundRange.
        Managers.AudioManager.PlaySound(soundName, gameObject, 0, 1, 20, soundRange);
    }
}
