/*
 * Gives a scene prop hit points. Hit subtracts damage and wakes its Rigidbody with the impulse. At
 * zero health it notifies listeners added through AddDestroyedListener, removes the object, spawns
 * a timed destruction effect and plays a sound at its position.
 */
using System;
using UnityEngine;

public class DestructableObject : MonoBehaviour, IHitable
{
   [SerializeField] private int healthMax = 50;
    [SerializeField] private float destroyAfterDestructTime = 5;
    [SerializeField] private GameObject destructionPrefab;
    [SerializeField] private string destructSound;

    private int health;
    private Rigidbody rigid;

    public bool IsDead
    {
        get
        {
            // Zero or below counts as dead, so overkill damage still destroys the prop.
            return health <= 0;
        }
    }

    private event Action<DestructableObject> DestroyedEvent;

    private void Start()
    {
        rigid = GetComponent<Rigidbody>();
        // Until Start runs, health is 0, so an earlier Hit returns at the IsDead check.
        health = healthMax;
    }

    public void AddDestroyedListener(Action<DestructableObject> cb)
    {
        DestroyedEvent += cb;
    }

    public void Hit(int damage, Vector3 impulse, bool isPlayer)
    {
        if (IsDead)
        {
            return;
        }

        health -= damage;

        if(rigid != null)
        {
            // A kinematic prop becomes dynamic on its first hit so the impulse can move it.
            rigid.isKinematic = false;
            rigid.velocity += impulse;
        }
        
        if (IsDead)
        {
            if (DestroyedEvent != null)
            {
                DestroyedEvent(this);
            }

            Destroy(gameObject);

            // The effect instance is removed after destroyAfterDestructTime seconds, 5 by default.
            Destroy(Instantiate(destructionPrefab, transform.position, transform.rotation), destroyAfterDestructTime);

            Managers.AudioManager.PlaySound(destructSound, transform.position);

            if (isPlayer)
            {
                Managers.GameManager.Instance.OnObjectKill();
            }
        }
    }
}
