/*
 * Two comparers order transforms or waypoints by squared distance from a point fixed at
 * construction, nearest first. Squared distances keep the same order without square roots, and
 * differences below Mathf.Epsilon count as ties.
 */
using System.Collections.Generic;
using UnityEngine;

public class DistanceComparer : IComparer<Transform>
{
    /// <summary>
    /// Captured once, so a later sort still measures from this point even if the owner has moved.
    /// </summary>
    private Vector3 position;

    public DistanceComparer(Vector3 pos)
    {
        position = pos;
    }

    #region IComparer implementation

    public int Compare(Transform x, Transform y)
    {
        float sqrDistanceX = Vector3.SqrMagnitude(x.position - position);
        float sqrDistanceY = Vector3.SqrMagnitude(y.position - position);

        // Near-equal distances return 0, so the sort may place those items in either order.
        if (Mathf.Abs(sqrDistanceX - sqrDistanceY) < Mathf.Epsilon)
        {
            return 0;
        }
        else
        {
            return sqrDistanceX < sqrDistanceY ? -1 : 1;
        }
    }

    #endregion
}

public class WaypointsDistanceComparer : IComparer<Waypoint>
{
    private Vector3 position;

    public WaypointsDistanceComparer(Vector3 pos)
    {
        position = pos;
    }

    #region IComparer implementation

    /// <summary>
    /// Same rule as DistanceComparer, measured from each waypoint's transform.
    /// </summary>
    public int Compare(Waypoint x, Waypoint y)
    {
        float sqrDistanceX = Vector3.SqrMagnitude(x.transform.position - position);
        float sqrDistanceY = Vector3.SqrMagnitude(y.transform.position - position);

        if (Mathf.Abs(sqrDistanceX - sqrDistanceY) < Mathf.Epsilon)
        {
            return 0;
        }
        else
        {
            return sqrDistanceX < sqrDistanceY ? -1 : 1;
        }
    }

    #endregion
}
