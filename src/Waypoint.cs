using UnityEngine;

/// <summary>
/// Road point of the traffic. Cars drive from one waypoint to a random neighbour, so every
/// waypoint needs at least one.
/// </summary>
public class Waypoint : MonoBehaviour
{
    [SerializeField] private Waypoint[] neighbors;

    public Waypoint GetRandomNeighbor()
    {
        return neighbors[Random.Range(0, neighbors.Length)];
    }
}
