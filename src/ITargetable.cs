using System;
using UnityEngine;

/// <summary>
/// A body the crosshair and the rope can aim at. Listeners of the destroyed event drop it when it
/// dies or is removed.
/// </summary>
public interface ITargetable
{
    bool CanTarget();

    Vector3 GetCenter();

    void AddListenerDestroyed(Action<ITargetable> listener);

    void RemoveListenerDestroyed(Action<ITargetable> listener);
}
