/*
 * Spawns an explosion effect and damages each IHitable found by an overlap sphere, scaling damage
 * and push by closeness to the centre.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Explosion
{
    public static void Explode(GameObject explodePrefab, Vector3 position, float radius, float maxDamage, float maxImpulse, LayerMask layerMask)
    {
        Object.Instantiate(explodePrefab, position, Quaternion.identity);

        Collider[] colliders = Physics.OverlapSphere(position, radius, layerMask);

        var squaredRadius = radius * radius;
        var hitables = new HashSet<IHitable>();
       
        foreach (var collider in colliders)
        {
            // Prefers the component on the attached Rigidbody, so a body with several colliders
            // resolves to one hitable.
            IHitable hitable = collider.attachedRigidbody != null ? collider.attachedRigidbody.GetComponent<IHitable>() : collider.GetComponent<IHitable>();

            // A body with several colliders in the sphere is hit once.
            if (hitable != null && hitables.Add(hitable))
            {
                Vector3 direction = (hitable as MonoBehaviour).transform.position - position;

                // Falloff uses squared distance: at half the radius the ratio is 1 - 0.25 = 0.75,
                // so a maxDamage of 100 deals 75.
                var distanceRatio = 1 - direction.sqrMagnitude / squaredRadius;

                // The true flag marks explosion damage as the player's, so Hit methods that check
                // it pay rewards.
                hitable.Hit((int)(maxDamage * distanceRatio), direction.normalized * distanceRatio * maxImpulse, true);
            }
        }
    }
}
