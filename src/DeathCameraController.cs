using UnityEngine;

/// <summary>
/// Camera turned on at the hero's death. It keeps looking at the body.
/// </summary>
public class DeathCameraController : MonoBehaviour
{
    private Transform target;

    private void Start()
    {
        target = GameObject.FindGameObjectWithTag("Player").transform;
    }

    private void LateUpdate()
    {
        transform.LookAt(target.position);
    }
}
