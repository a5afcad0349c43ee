using UnityEngine;

/// <summary>
/// Anything that takes damage and can be pushed.
/// </summary>
public interface IHitable
{
    bool IsDead { get; }

    /// <summary>
    /// isPlayerDamager is true for the player's own hits, which alone count as the player's kills.
    /// </summary>
    void Hit(int damage, Vector3 impulse, bool isPlayerDamager);
}
