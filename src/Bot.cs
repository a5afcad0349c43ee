using System;
using UnityEngine;

/// <summary>
/// Base of the characters and vehicles: health, the animation lock, and the destroyed event that
/// targeting lists listen to.
/// </summary>
public class Bot : MonoBehaviour, ITargetable
{
    [SerializeField] protected int healthMax = 100;
    // Height of the body's middle above the object's origin; the crosshair and the rope aim there.
    [SerializeField] protected float centerHeight = 1;

    protected int health;
    protected bool isAnimating;

    public bool isMissionTarget;

    private event Action<ITargetable> DestroyedEvent;

    public bool IsDead
    {
        get { return health <= 0; }
    }

    /// <summary>
    /// Health is set here, inside Instantiate, so a hit right after spawning counts.
    /// </summary>
    protected virtual void Awake()
    {
        health = healthMax;
    }

    /// <summary>
    /// Animation event at the end of a hit or action animation.
    /// </summary>
    public virtual void OnAnimationEnd()
    {
        isAnimating = false;
    }

    public bool CanTarget()
    {
        return !IsDead;
    }

    public Vector3 GetCenter()
    {
        return transform.position + Vector3.up * centerHeight;
    }

    public void AddListenerDestroyed(Action<ITargetable> listener)
    {
        DestroyedEvent += listener;
    }

    public void RemoveListenerDestroyed(Action<ITargetable> listener)
    {
        DestroyedEvent -= listener;
    }

    /// <summary>
    /// Also called for a live bot that is removed, which is no mission kill.
    /// </summary>
    protected void InvokeDestroyedEvent()
    {
        if (DestroyedEvent != null)
        {
            DestroyedEvent(this);
        }

        if (isMissionTarget && IsDead)
        {
            Managers.MissionManager.Instance.OnMissionTargetKill();
        }
    }
}
