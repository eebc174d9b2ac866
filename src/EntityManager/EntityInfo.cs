/*
 * Holds an entity's vital stats (hp, stamina, hunger, thirst and defense) and publishes each
 * change through events. Init sets the maxima from the initial* fields and fills hp and stamina.
 * Refresh uses Time.deltaTime, so it is written to run once per frame to apply regeneration,
 * pending healing, stamina recovery and hunger and thirst decay. Damage reduces hp by a defense
 * formula, shows a damage popup, attaches a pooled float bar on the first hit and calls
 * entity.Kill when hp runs out. A single AttributeEventArgs instance is reused for every event, so
 * handlers see it overwritten by the next one.
 */
using System;
using UnityEngine;

namespace EntityManager
{
    public class EntityInfo : MonoBehaviour
    {
        public event EventHandler<AttributeEventArgs> HpChanged;
        public event EventHandler<AttributeEventArgs> Healed;
        public event EventHandler<AttributeEventArgs> StaminaChanged;
        public event EventHandler<AttributeEventArgs> HungerChanged;
        public event EventHandler<AttributeEventArgs> ThirstChanged;
        public event EventHandler<AttributeEventArgs> DefenseChanged;

        public virtual int CurrentHp { get { return Mathf.FloorToInt(currentHp); } }
        /// <summary>
        /// Projected hp once the pending heal finishes, clamped to the range 0 to hp.
        /// </summary>
        public virtual int HealedHp { get { return Mathf.FloorToInt(Mathf.Clamp(currentHp + healingAmount, 0, hp)); } }
        public virtual int MaxHp { get { return hp; } }
        /// <summary>
        /// hp is an int but currentHp is a float, so this is real division: 45.5 of 100 gives
        /// 0.455.
        /// </summary>
        public virtual float HpPercentage { get { return Mathf.Clamp01(currentHp / hp); } }
        public virtual float HealedHpPercentage { get { return Mathf.Clamp01((currentHp + healingAmount) / hp); } }

        public virtual int CurrentStamina { get { return Mathf.FloorToInt(currentStamina); } }
        public virtual int MaxStamina { get { return stamina; } }
        public virtual float StaminaPercentage { get { return Mathf.Clamp01(currentStamina / stamina); } }
        public virtual float StaminaRegen { get { return staminaRegen; } }

        public virtual int CurrentHunger { get { return Mathf.FloorToInt(hunger); } }
        /// <summary>
        /// Hunger tops out at 100 and thirst at 80, matching the caps in AddFood and AddWater.
        /// </summary>
        public virtual float HungerPercentage { get { return Mathf.Clamp01(hunger / 100f); } }
        public virtual int MaxHunger { get { return 100; } }

        public virtual int CurrentThirst { get { return Mathf.FloorToInt(thirst); } }
        public virtual float ThirstPercentage { get { return Mathf.Clamp01(thirst / 80f); } }
        public virtual int MaxThirst { get { return 80; } }

        public virtual int Defense { get { return defense; } }

        protected int hp;
        protected float currentHp;
        public float hpRegen;
        [Range(0f, 1f)]
        public float healSpeed;
        /// <summary>
        /// Both start full and only decrease in Refresh.
        /// </summary>
        float hunger = 100f;
        float thirst = 80f;
        protected int stamina;
        protected float currentStamina;
        protected float staminaRegen;
        protected int defense;
        public float invulnerableTime;
        /// <summary>
        /// Absolute time until which Damage ignores hits.
        /// </summary>
        private float invulnerableTimer;
        public int initialHp;
        public int initialStamina;
        public int initialStaminaRegen;

        public float staminaRegenCooldown;
        public float staminaRegenCooldownZero;
        /// <summary>
        /// Absolute time before which stamina does not regenerate; SpendStamina sets it.
        /// </summary>
        private float staminaRegenCooldownTimer;
        /// <summary>
        /// Hp still owed by Heal, paid out gradually by Refresh.
        /// </summary>
        private float healingAmount;

        public float hungerSpeed;
        public float thirstSpeed;

        /// <summary>
        /// Shared argument object reused by every On* method.
        /// </summary>
        AttributeEventArgs attributeEventArgs;
        protected Entity entity;

        [HideInInspector]
        public Vector3 damagePopupPos;
        [HideInInspector]
        public Vector3 floatHpPos;
        public bool showFloatBar;
        FloatBar floatBar;

        public virtual void Init(Entity entity)
        {
            attributeEventArgs = new AttributeEventArgs(0, 0f);
            this.entity = entity;
            CalculateHp();
            CalculateStamina();
            CalculateStaminaRegen();
            currentHp = MaxHp;
            currentStamina = MaxStamina;
            invulnerableTimer = 0f;
        }

        void Start()
        {
            // Only the player derives defense from equipped armor and recalculates it when the
            // inventory changes.
            if (gameObject.CompareTag("Player"))
            {
                CalculateDefense();
                MenuManager.Instance.Inventory.InventoryChanged += new EventHandler(OnInventoryChange);
            }
        }

        public virtual void Refresh()
        {
            // A pending heal is dropped once hp is already full.
            if (healingAmount > 0f)
            {
                if (currentHp == hp)
                {
                    healingAmount = 0f;
                    OnStopHeal();
                }
            }

            // the dead do not heal
            if ((hpRegen > 0f || healingAmount > 0f) && currentHp > 0f)
            {
                if (currentHp < hp)
                {
                    if (hpRegen > 0f)
                    {
                        currentHp += hpRegen * Time.deltaTime;
                    }

                    if (healingAmount > 0f)
                    {
                        // The heal rate is a fraction of max hp per second: hp 100 and healSpeed
                        // 0.2 give 20 per second, or 0.4 at dt 0.02. A remaining 0.3 is then paid
                        // in full and ends the heal.
                        float healing = (hp * healSpeed) * Time.deltaTime;
                        if (healingAmount < healing)
                        {
                            healing = healingAmount;
                            healingAmount = 0f;
                            OnStopHeal();
                        }
                        else
                        {
                            healingAmount -= healing;
                        }
                        currentHp += healing;
                    }

                    // Regen and healing together can overshoot, so hp is clamped to max.
                    if (currentHp > hp)
                    {
                        currentHp = hp;
                    }
                    // Fires on every frame that hp is below max and recovering.
                    OnHpChange();
                }
            }

            // Regeneration waits until the cooldown started by the last SpendStamina has passed.
            if (currentStamina < stamina && staminaRegenCooldownTimer < Time.time && StaminaRegen > 0f)
            {
                currentStamina += StaminaRegen * Time.deltaTime;
                if (currentStamina > stamina)
                {
                    currentStamina = stamina;
                }
                OnStaminaChange();
            }

            // Hunger and thirst drain by their speed per second, stop at zero, and raise their
            // event each frame while above zero.
            if (hunger > 0f)
            {
                hunger -= hungerSpeed * Time.deltaTime;
                if (hunger < 0f)
                {
                    hunger = 0f;
                }
                OnHungerChange();
            }

            if (thirst > 0f)
            {
                thirst -= thirstSpeed * Time.deltaTime;
                if (thirst < 0f)
                {
                    thirst = 0f;
                }
                OnThirstChange();
            }

            if (floatBar != null)
            {
                SetFloatBarPosition();
            }
        }

        public void SetFloatBarPosition()
        {
            // Mirrors the bar's x offset by the facing direction, and flips it again when the
            // entity's direction is inverted.
            floatBar.transform.localPosition = new Vector3(entity.invertedDirection ? floatHpPos.x * entity.LastFacedDirection * -1f : floatHpPos.x * entity.LastFacedDirection, floatHpPos.y);
        }

        public virtual void SpendStamina(int amount)
        {
            currentStamina -= amount;
            // Running dry sets the longer staminaRegenCooldownZero, otherwise staminaRegenCooldown
            // is used; 5 stamina spending 8 ends at 0 with the zero cooldown.
            if (currentStamina <= 0f)
            {
                currentStamina = 0f;
                staminaRegenCooldownTimer = Time.time + staminaRegenCooldownZero;
            }
            else
            {
                staminaRegenCooldownTimer = Time.time + staminaRegenCooldown;
            }
            OnStaminaChange();
        }

        public virtual void AddStamina(int amount)
        {
            currentStamina += amount;
            if (currentStamina > stamina)
            {
                currentStamina = stamina;
            }
            OnStaminaChange();
        }

        public virtual void Heal(int amount)
        {
            // Ignored at full hp; otherwise the total owed is capped so that hp plus it reaches at
            // most max. At 70 of 100 with 20 owed, Heal(30) leaves 30 owed.
            if (currentHp == hp) return;
            healingAmount += amount;

            if (currentHp + healingAmount > hp)
            {
                healingAmount = hp - currentHp;
            }

            OnHeal();
        }

        public virtual void AddFood(int amount)
        {
            hunger += amount;
            if (hunger > 100)
            {
                hunger = 100;
            }
            OnHungerChange();
        }

        public virtual void AddWater(int amount)
        {
            thirst += amount;
            if (thirst > 80)
            {
                thirst = 80;
            }
            OnThirstChange();
        }

        public virtual bool Damage(DamageInfo info)
        {
            // Dead entities take no further damage.
            if (currentHp <= 0) return false;

            if (Time.time > invulnerableTimer)
            {
                // The player ignores hits while its active controller is an IDamageController;
                // other entities are hit regardless.
                if ((!(entity.ActiveController is IDamageController) || !CompareTag("Player")))
                {
                    // The float bar is taken from the pool on the first hit only and parented to
                    // this object.
                    if (floatBar == null && showFloatBar)
                    {
                        floatBar = GameManager.Instance.FloatBarPool;
                        floatBar.Register(this);
                        floatBar.transform.SetParent(transform);
                        SetFloatBarPosition();
                    }
                    invulnerableTimer = Time.time + invulnerableTime;
                    // Defense scales damage by 100/(100 + Defense), rounded up: 30 damage at
                    // defense 50 gives 20, and 10 damage at defense 30 gives 7.69, which rounds to
                    // 8.
                    int processedDamage = Mathf.CeilToInt(info.Damage * (100f / (100f + Defense)));
                    currentHp -= processedDamage;

                    DamagePopup popup = GameManager.Instance.DamagePopupPool;
                    popup.Init(
                        transform.position + new Vector3(damagePopupPos.x * entity.LastFacedDirection * (entity.invertedDirection ? -1 : 1), damagePopupPos.y),
                        processedDamage,
                        CompareTag("Player") ? HitNumberType.Player : HitNumberType.Enemy
                    );
                    OnHpChange();
                    // Resends the projected heal, because the hp it is added to has changed.
                    if (healingAmount > 0f)
                    {
                        OnHeal();
                    }
                    // Returns false on a killing blow, so true means a hit the entity survived.
                    if (currentHp <= 0f)
                    {
                        currentHp = 0f;
                        entity.Kill(info);
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        public virtual void Kill(DamageInfo info)
        {
            currentHp = 0f;
            // Returns the float bar to the pool so a later Damage can take a new one.
            if (floatBar)
            {
                floatBar.Release();
                floatBar = null;
            }
            OnHpChange();
        }

        public void FillBars()
        {
            currentHp = MaxHp;
            currentStamina = MaxStamina;
            // Hunger refills only to 60, and thirst is left as it was.
            hunger = 60f;
            // Grants the usual invulnerability window after the refill.
            invulnerableTimer = Time.time + invulnerableTime;

            OnHpChange();
            OnStaminaChange();
            OnHungerChange();
        }

        public void CalculateHp()
        {
            // The maxima are copied straight from the initial* fields.
            hp = initialHp;
        }

        public void CalculateStamina()
        {
            stamina = initialStamina;
        }

        public void CalculateStaminaRegen()
        {
            staminaRegen = initialStaminaRegen;
        }

        public void CalculateDefense()
        {
            Armor headEquip = MenuManager.Instance.Inventory.GetHeadEquip();
            Armor backEquip = MenuManager.Instance.Inventory.GetBackEquip();
            Armor chestEquip = MenuManager.Instance.Inventory.GetChestEquip();
            Armor pantsEquip = MenuManager.Instance.Inventory.GetPantsEquip();

            // An empty armor slot adds 0 to the sum.
            int calculatedDefense =
                (headEquip ? headEquip.defense : 0) +
                (backEquip ? backEquip.defense : 0) +
                (chestEquip ? chestEquip.defense : 0) +
                (pantsEquip ? pantsEquip.defense : 0);

            // Raises DefenseChanged only when the sum differs from the current value.
            if (calculatedDefense != defense)
            {
                defense = calculatedDefense;
                OnDefenseChange();
            }
        }

        void OnInventoryChange(object sender, EventArgs args)
        {
            CalculateDefense();
        }

        void OnHpChange()
        {
            // No arguments are built when nothing is subscribed.
            if (HpChanged != null)
            {
                attributeEventArgs.UpdateArgs(CurrentHp, HpPercentage);
                HpChanged(this, attributeEventArgs);
            }
        }

        void OnHeal()
        {
            if (Healed != null)
            {
                attributeEventArgs.UpdateArgs(HealedHp, HealedHpPercentage);
                Healed(this, attributeEventArgs);
            }
        }

        void OnStopHeal()
        {
            if (Healed != null)
            {
                // Zeroes signal that no heal is pending.
                attributeEventArgs.UpdateArgs(0, 0f);
                Healed(this, attributeEventArgs);
            }
        }

        void OnStaminaChange()
        {
            if (StaminaChanged != null)
            {
                attributeEventArgs.UpdateArgs(CurrentStamina, StaminaPercentage);
                StaminaChanged(this, attributeEventArgs);
            }
        }

        void OnHungerChange()
        {
            if (HungerChanged != null)
            {
                attributeEventArgs.UpdateArgs(CurrentHunger, HungerPercentage);
                HungerChanged(this, attributeEventArgs);
            }
        }

        void OnThirstChange()
        {
            if (ThirstChanged != null)
            {
                attributeEventArgs.UpdateArgs(CurrentThirst, ThirstPercentage);
                ThirstChanged(this, attributeEventArgs);
            }
        }
        void OnDefenseChange()
        {
            if (DefenseChanged != null)
            {
                // Defense has no percentage, so 0 is sent.
                attributeEventArgs.UpdateArgs(Defense, 0f);
                DefenseChanged(this, attributeEventArgs);
            }
        }
    }
}
