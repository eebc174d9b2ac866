/*
 * Runs an arrow projectile. It stays unfired until Fire detaches it from its parent, builds damage
 * from the weapon range plus the ammo bonus, arms the hit box and launches its Rigidbody2D with an
 * impulse. In flight, Update turns it to face its velocity and ends it after maxTime, and
 * FixedUpdate adds weighted planet gravity. A hit-box hit or a collision on other layers freezes
 * the body and calls DestroyProjectile. That method waits, fades the sprite and destroys the
 * object, and the destroying flag stops the flight logic in the meantime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Arrow : MonoBehaviour
{
    public Ammo ammo;
    public float speed;
    public ProjectileType movementType;
    public HitPower hitPower;
    public EntityManager.HitBox hitBox;
    public float maxTime;
    public bool destroyOnHit;
    public bool attachOnHit;
    public SpriteRenderer arrowSprite;

    public Transform handPosition;
    protected Vector2 direction;
    protected float maxTimer;
    protected Rigidbody2D rb;
    public float weight = .5f;

    protected bool fired = false;
    private float yVelocity;
    private bool destroying = false;
    protected DamageInfo damageInfo;

    public bool Fired
    {
        get
        {
            return fired;
        }
    }

    public float YVelocity
    {
        get
        {
            return yVelocity;
        }
    }

    void Update()
    {
        if (fired && !destroying)
        {
            if(Time.time > maxTimer)
            {
                DestroyProjectile();
            }

            if (!rb.isKinematic)
            {
                transform.rotation = Rotation2D.LookAt(transform, (Vector3)((Vector2)transform.position + rb.velocity));
            }
        }
    }

    void FixedUpdate()
    {
        if (fired && !destroying)
        {
            // Adds Planet gravity, scaled by weight, as a force on each physics step; with weight
            // .5 the added force is half of gravity.
            rb.AddForce(new Vector3(0f, Planet.Instance.gravity * weight));
        }
    }
    
    protected virtual void Move()
    {
        if (movementType == ProjectileType.Linear)
        {
            Vector3 move = direction * Time.deltaTime * speed;
            transform.Translate(move);
        }
        else if (movementType == ProjectileType.Gravity)
        {
            yVelocity += Time.deltaTime * Planet.Instance.gravity;
            float x = direction.x * Time.deltaTime * speed;
            float y = direction.y * Time.deltaTime * speed + (yVelocity * Time.deltaTime);

            transform.Translate(new Vector3(x, 0f, 0f));
            transform.Translate(new Vector3(0f, y, 0f), Space.World);
        }
    }

    public virtual void Fire(Weapon weapon, EntityManager.Entity entity)
    {
        Fire(weapon.minDamage, weapon.maxDamage, entity);
    }

    public virtual void Fire(int damageMin, int damageMax,EntityManager.Entity entity)
    {
        // The fired flag makes Fire run once, so OnHit is subscribed and the impulse applied a
        // single time.
        if (!fired)
        {
            transform.SetParent(null);

            // A mirrored arrow (negative x scale) becomes a y-flipped one turned 180 degrees. It
            // looks the same on screen, but transform.right now points the way the sprite faces.
            if(transform.localScale.x < 0f)
            {
                transform.localScale = new Vector3(transform.localScale.x * -1f, transform.localScale.y * -1f, transform.localScale.z);
                Vector3 angles = transform.rotation.eulerAngles;
                transform.eulerAngles = new Vector3(angles.x, angles.y, angles.z + 180f);
            }

            direction = transform.right;

            hitBox.Hit += OnHit;

            maxTimer = Time.time + maxTime;

            fired = true;

            // The ammo damage is added to both ends of the range: a weapon range of 3 to 5 with
            // ammo damage 2 gives 5 to 7.
            damageInfo = DamageInfoFactory.Create(damageMin + ammo.damage, damageMax + ammo.damage, ammo.damageType, entity, hitPower, AudioManager.Instance.arrowHit);
            hitBox.Activate(damageInfo);

            // The body sits on the hit box object and is switched from kinematic to simulated
            // before the launch impulse.
            rb = hitBox.GetComponent<Rigidbody2D>();
            rb.isKinematic = false;
            rb.AddForce(direction * 23f, ForceMode2D.Impulse);
        }
    }

    public virtual void DestroyProjectile()
    {
        destroying = true;
        StartCoroutine(DoDestroyProjectile());
    }

    protected virtual IEnumerator DoDestroyProjectile()
    {
        // The arrow stays for 5 seconds, then loses one alpha unit per second. A fully opaque
        // sprite therefore fades in about a second before the object is destroyed.
        yield return new WaitForSeconds(5f);

        if(arrowSprite)
        {
            while (arrowSprite.color.a > 0f)
            {
                Color color = arrowSprite.color;
                color.a -= Time.deltaTime;
                arrowSprite.color = color;
                yield return null;
            }
        }

        Destroy(gameObject);
    }

    protected virtual void OnHit(object sender, HitEventArgs args)
    {
        // Making the body kinematic stops the velocity-facing rotation in Update. Attaching to the
        // struck collider makes the arrow move with it.
        arrowSprite.sortingLayerName = "Objects";
        rb.isKinematic = true;
        rb.velocity = Vector3.zero;

        if (attachOnHit)
        {
            transform.SetParent(args.Collider.transform);
        }

        if (destroyOnHit)
        {
            Destroy(gameObject);
        }

        DestroyProjectile();
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // Colliders on the Hurt and ProjectileDefense layers are left to the hit box. Anything
        // else makes the arrow stick: it plays the sound, disarms the hit box so it deals no more
        // damage, freezes and starts the fade.
        if(collision.collider.gameObject.layer != LayerMask.NameToLayer("Hurt") && collision.collider.gameObject.layer != LayerMask.NameToLayer("ProjectileDefense"))
        {
            AudioManager.Instance.Spawn(AudioManager.Instance.arrowStick, transform).Play();
            hitBox.Deactivate();
            rb.isKinematic = true;
            rb.velocity = Vector3.zero;
            DestroyProjectile();
        }
    }
}
