/*
 * Casts a ray forward from the ammo object on each update, up to _fireDistance. On the first hit
 * it spawns the hit prefab turned to match the surface normal, and _hit then blocks any further
 * spawns.
 */
using UnityEngine;
using UltraReal.Utilities;
using UltraReal.WeaponSystem;

public class BasicAmmoRayCast : UltraRealAmmoBase
{
    bool _hit;
    [SerializeField] protected float _fireDistance = 100f;
    protected override void OnUpdate ()
    {
        base.OnUpdate();
        RaycastHit hit = new RaycastHit();
        Ray ray = new Ray(CachedTransform.position,
            transform.TransformDirection(Vector3.forward));

        if (!_hit && _hitPrefab != null && Physics.Raycast(
            ray, out hit, _fireDistance))
        {
            SpawnHit(hit.collider, hit.point, Quaternion.FromToRotation(
                Vector3.forward, hit.normal));
            _hit = true;
        }
    }
}
