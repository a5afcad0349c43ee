// Stand-in for the Realistic Car Controller package's RCCCarCamera: a chase camera that stands
// behind and above the car it follows, looking at it.
using UnityEngine;

public class RCCCarCamera : MonoBehaviour
{
    public Transform playerCar;

    [SerializeField] private float distance = 6f;
    [SerializeField] private float height = 2.5f;

    private void LateUpdate()
    {
        if (playerCar == null)
        {
            return;
        }

        transform.position = playerCar.position - playerCar.forward * distance + Vector3.up * height;
        transform.LookAt(playerCar);
    }
}
