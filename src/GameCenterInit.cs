/*
 * A component whose Awake handler has an empty body.
 */
using UnityEngine;

public class GameCenterInit : MonoBehaviour
{
    private void Awake()
    {

    }
}
