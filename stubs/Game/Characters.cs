// Stand-in for the game's characters: Character, Humanoid, Player, hits and damage, status effects (SEMan), skills and the player's figures that the status effects modify.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>A hash that is the same on every run (string.GetHashCode is not).</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int h1 = 5381, h2 = h1;
            for (int i = 0; i < str.Length && str[i] != '\0'; i += 2)
            {
                h1 = ((h1 << 5) + h1) ^ str[i];
                if (i == str.Length - 1 || str[i + 1] == '\0') break;
                h2 = ((h2 << 5) + h2) ^ str[i + 1];
            }
            return h1 + h2 * 1566083941;
        }
    }
}

public class HitData
{
    [Serializable]
    public class DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;
        public float GetTotalDamage() => m_damage + m_blunt + m_slash + m_pierce + m_chop + m_pickaxe + m_fire + m_frost + m_lightning + m_poison + m_spirit;
        public void Modify(float m) { m_damage *= m; m_blunt *= m; m_slash *= m; m_pierce *= m; m_chop *= m; m_pickaxe *= m; m_fire *= m; m_frost *= m; m_lightning *= m; m_poison *= m; m_spirit *= m; }
        public DamageTypes Clone() => (DamageTypes)MemberwiseClone();
    }

    public DamageTypes m_damage = new DamageTypes();
    public Vector3 m_point;
    public Vector3 m_dir;
    public float m_pushForce;
    public float m_staggerMultiplier = 1f;
    public Skills.SkillType m_skill;
    Character _attacker;

    public void SetAttacker(Character attacker) { _attacker = attacker; }
    public Character GetAttacker() => _attacker;
    public float GetTotalDamage() => m_damage.GetTotalDamage();
    public void ApplyModifier(float m) { m_damage.Modify(m); }
}

public class Skills : MonoBehaviour
{
    public enum SkillType { None = 0, Swords = 1, Knives = 2, Clubs = 3, Polearms = 4, Spears = 5, Blocking = 6, Axes = 7, Bows = 8, ElementalMagic = 9, BloodMagic = 10, Unarmed = 11, Pickaxes = 12, WoodCutting = 13, Crossbows = 14, Jump = 100, Sneak = 101, Run = 102, Swim = 103, Fishing = 104, Ride = 110, All = 999 }
}

public class ZSyncAnimation : MonoBehaviour
{
    public readonly List<string> Triggers = new List<string>();
    public void SetTrigger(string name) { Triggers.Add(name); GetComponentInChildren<Animator>()?.SetTrigger(name); }
    public void SetBool(string name, bool value) { GetComponentInChildren<Animator>()?.SetBool(name, value); }
    public void SetFloat(string name, float value) { GetComponentInChildren<Animator>()?.SetFloat(name, value); }
}

/// <summary>The status effects on one character: added by name hash from ObjectDB (each a copy), ticked every frame, removed when done.</summary>
public class SEMan
{
    readonly Character _owner;
    readonly List<StatusEffect> _effects = new List<StatusEffect>();
    public SEMan(Character owner) { _owner = owner; }

    public List<StatusEffect> GetStatusEffects() => _effects;
    public bool HaveStatusEffect(int nameHash) => _effects.Any(e => e.NameHash() == nameHash);
    public bool HaveStatusEffect(string name) => HaveStatusEffect(name.GetStableHashCode());
    public StatusEffect GetStatusEffect(int nameHash) => _effects.FirstOrDefault(e => e.NameHash() == nameHash);

    /// <summary>
    /// itemLevel and skillLevel are ignored here; the game passes them on to the status effect it
    /// sets up.
    /// </summary>
    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        StatusEffect existing = GetStatusEffect(nameHash);
        if (existing != null) { if (resetTime) existing.ResetTime(); return existing; }
        StatusEffect template = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        return template == null ? null : AddStatusEffect(template, resetTime);
    }

    public StatusEffect AddStatusEffect(StatusEffect template, bool resetTime = false)
    {
        StatusEffect existing = GetStatusEffect(template.NameHash());
        if (existing != null) { if (resetTime) existing.ResetTime(); return existing; }
        StatusEffect copy = template.Clone();
        _effects.Add(copy);
        copy.Setup(_owner);
        return copy;
    }

    public bool RemoveStatusEffect(int nameHash, bool quiet = false)
    {
        StatusEffect e = GetStatusEffect(nameHash);
        if (e == null) return false;
        _effects.Remove(e);
        e.Stop();
        return true;
    }

    public void RemoveAllStatusEffects(bool quiet = false) { foreach (StatusEffect e in _effects.ToList()) RemoveStatusEffect(e.NameHash(), quiet); }

    internal void Update(float dt)
    {
        foreach (StatusEffect e in _effects.ToList())
        {
            e.UpdateStatusEffect(dt);
            if (e.IsDone()) { _effects.Remove(e); e.Stop(); }
        }
    }

    public void ModifyArmor(ref float v) { foreach (StatusEffect e in _effects) e.ModifyArmorMods(ref v); }
    public void ModifyAttack(Skills.SkillType skill, ref HitData hit) { foreach (StatusEffect e in _effects) e.ModifyAttack(skill, ref hit); }
    public void ModifyHealthRegen(ref float v) { foreach (StatusEffect e in _effects) e.ModifyHealthRegen(ref v); }
    public void ModifyStaminaRegen(ref float v) { foreach (StatusEffect e in _effects) e.ModifyStaminaRegen(ref v); }
    public void ModifyEitrRegen(ref float v) { foreach (StatusEffect e in _effects) e.ModifyEitrRegen(ref v); }
    public void ModifyMaxCarryWeight(float b, ref float v) { foreach (StatusEffect e in _effects) e.ModifyMaxCarryWeight(b, ref v); }
    public void ModifyRunStaminaDrain(float b, ref float v, Vector3 dir) { foreach (StatusEffect e in _effects) e.ModifyRunStaminaDrain(b, ref v, dir); }
    public void ModifyJumpStaminaUsage(float b, ref float v) { foreach (StatusEffect e in _effects) e.ModifyJumpStaminaUsage(b, ref v); }
    public void ModifyAttackStaminaUsage(float b, ref float v) { foreach (StatusEffect e in _effects) e.ModifyAttackStaminaUsage(b, ref v); }
    public void ModifyFallDamage(float b, ref float v) { foreach (StatusEffect e in _effects) e.ModifyFallDamage(b, ref v); }
}

/// <summary>A timed or lasting effect; the game calls these hooks when it works out the owner's figures.</summary>
public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_tooltip = "";
    public float m_ttl;
    public Sprite m_icon;
    public Character m_character;
    public float m_time;

    internal int NameHash() => name.GetStableHashCode();
    internal StatusEffect Clone() { StatusEffect c = (StatusEffect)MemberwiseClone(); c.m_time = 0f; c.m_character = null; return c; }
    public void ResetTime() { m_time = 0f; }

    public virtual void Setup(Character character) { m_character = character; }
    public virtual void Stop() { }
    public virtual void UpdateStatusEffect(float dt) { m_time += dt; }
    public virtual bool IsDone() => m_ttl > 0f && m_time > m_ttl;
    public virtual void ModifyArmorMods(ref float armorMods) { }
    public virtual void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { }
    public virtual void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse) { }
    public virtual void ModifyStaminaRegen(ref float staminaRegen) { }
    public virtual void ModifyHealthRegen(ref float regenMultiplier) { }
    public virtual void ModifyEitrRegen(ref float eitrRegen) { }
    public virtual void ModifyMaxCarryWeight(float baseLimit, ref float limit) { }
    public virtual void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir) { }
    public virtual void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse) { }
    public virtual void ModifyFallDamage(float baseDamage, ref float damage) { }
}

public class Character : MonoBehaviour
{
    public enum Faction { Players, AnimalsVeg, ForestMonsters, Undead, Demon, MountainMonsters, SeaMonsters, PlainsMonsters, Boss, MistlandsMonsters, Dverger, PlayerSpawned }

    static readonly List<Character> s_characters = new List<Character>();
    public static List<Character> GetAllCharacters() => s_characters;

    public string m_name = "";
    public Faction m_faction = Faction.ForestMonsters;
    public bool m_boss;
    public string m_defeatSetGlobalKey = "";
    public float m_health = 100f;
    public float m_walkSpeed = 2f, m_runSpeed = 5f;
    public ZNetView m_nview;
    public Rigidbody m_body;
    public Animator m_animator;
    public ZSyncAnimation m_zanim;
    public Vector3 m_moveDir;
    public float m_maxAirAltitude = -10000f;
    public Action<float, Character> m_onDamaged;
    public Action m_onDeath;
    protected SEMan m_seman;
    protected bool m_run;
    float _currentHealth = -1f;
    int _level = 1;
    bool _tamed, _dead;
    float _staggerUntil, _attackUntil;
    protected float m_teleportUntil;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_body = GetComponent<Rigidbody>();
        m_animator = GetComponentInChildren<Animator>();
        m_zanim = GetComponent<ZSyncAnimation>();
        m_seman = new SEMan(this);
        if (_currentHealth < 0f) _currentHealth = m_health;
        if (!s_characters.Contains(this)) s_characters.Add(this);
    }

    protected virtual void OnDestroy() { s_characters.Remove(this); }

    protected virtual void Update()
    {
        if (_dead) return;
        m_seman.Update(Time.deltaTime);
        if (m_moveDir.sqrMagnitude > 0.0001f)
        {
            float speed = m_run ? m_runSpeed : m_walkSpeed;
            transform.position += m_moveDir.normalized * speed * Time.deltaTime;
        }
        // The ground is flat at height 0, and a solid collider below (a floor piece) holds up too. A body moves by
        // its velocity and gravity pulls it down while it is above the ground; on the ground friction slows it.
        Vector3 p = transform.position;
        float ground = GroundHeight(p);
        Vector3 v = m_body != null && !m_body.isKinematic ? m_body.velocity : Vector3.zero;
        bool wasAirborne = p.y > ground + 0.05f;
        p += v * Time.deltaTime;
        if (p.y > ground && (m_body == null || m_body.useGravity)) v.y -= 20f * Time.deltaTime;
        if (m_body == null && p.y > ground) p.y = Math.Max(ground, p.y - 20f * Time.deltaTime);
        if (p.y <= ground) { p.y = ground; v = new Vector3(v.x, 0f, v.z) * Math.Max(0f, 1f - 8f * Time.deltaTime); }
        transform.position = p;
        if (m_body != null) m_body.velocity = v;
        bool onGround = p.y <= ground + 0.05f;
        if (wasAirborne && onGround) Landed();
        if (onGround) m_maxAirAltitude = transform.position.y;
        else m_maxAirAltitude = Math.Max(m_maxAirAltitude, transform.position.y);
    }

    void Landed()
    {
        float height = m_maxAirAltitude - transform.position.y;
        if (height > 4f && IsPlayer())
        {
            float damage = Mathf.Clamp01((height - 4f) / 16f) * 100f;
            m_seman.ModifyFallDamage(damage, ref damage);
            if (damage > 0f) { HitData hit = new HitData(); hit.m_damage.m_damage = damage; hit.m_point = transform.position; Damage(hit); }
        }
        m_maxAirAltitude = transform.position.y;
    }

    public SEMan GetSEMan() => m_seman;
    public virtual bool IsPlayer() => false;
    public bool IsBoss() => m_boss;
    public Faction GetFaction() => m_faction;
    public int GetLevel() => _level;
    public void SetLevel(int level) { _level = Math.Max(1, level); if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set("level", _level); }
    public bool IsTamed() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetBool("tamed", _tamed) : _tamed;
    public void SetTamed(bool tamed) { _tamed = tamed; if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set("tamed", tamed); }
    public bool IsDead() => _dead;
    public float GetHealth() => _currentHealth;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual float GetMaxHealth() => m_health;

    public virtual void SetMaxHealth(float health)
    {
        m_health = health;
        if (_currentHealth > health) _currentHealth = health;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetHealth(float health)
    {
        _currentHealth = Math.Min(health, GetMaxHealth());
        if (_currentHealth <= 0f && !_dead) { _currentHealth = 0f; _dead = true; OnDeath(); }
    }

    public void Heal(float hp, bool showText = true)
    {
        if (_dead || hp <= 0f) return;
        SetHealth(Math.Min(GetMaxHealth(), _currentHealth + hp));
    }

    public virtual float GetBodyArmor() => 0f;

    /// <summary>A hit: the attacker's status effects modify it, armor takes its share, health drops, m_onDamaged hears of it; OnDeath follows at zero.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        // No damage modifiers such as resistances, and no blocking, are applied here, unlike the
        // game's Character.Damage; only body armor reduces the hit.
        if (_dead || hit == null) return;
        Character attacker = hit.GetAttacker();
        if (attacker != null && attacker.m_seman != null) attacker.m_seman.ModifyAttack(hit.m_skill, ref hit);
        float armor = GetBodyArmor();
        m_seman.ModifyArmor(ref armor);
        float total = hit.GetTotalDamage();
        float taken = armor <= 0f ? total : armor < total / 2f ? total - armor : total * total / (4f * armor);
        if (hit.m_pushForce > 0f && hit.m_dir.sqrMagnitude > 0f && !IsBoss()) transform.position += hit.m_dir.normalized * Mathf.Min(hit.m_pushForce * 0.05f, 3f);
        if (hit.m_staggerMultiplier > 0f && taken > GetMaxHealth() * 0.2f) _staggerUntil = Time.time + 0.5f;
        if (taken <= 0f) return;
        m_onDamaged?.Invoke(taken, attacker);
        SetHealth(_currentHealth - taken);
        if (this is MonoBehaviour && !_dead && attacker != null) GetComponent<BaseAI>()?.OnDamaged(attacker);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnDeath()
    {
        m_onDeath?.Invoke();
        if (!string.IsNullOrEmpty(m_defeatSetGlobalKey) && ZoneSystem.instance != null) ZoneSystem.instance.SetGlobalKey(m_defeatSetGlobalKey);
        CharacterDrop drop = GetComponent<CharacterDrop>();
        if (drop != null) drop.OnDeath();
        if (ZNetScene.instance != null) ZNetScene.instance.Destroy(gameObject); else Destroy(gameObject);
    }

    public bool IsStaggering() => Time.time < _staggerUntil;
    public bool InAttack() => Time.time < _attackUntil;
    protected void StartAttackTimer(float seconds) { _attackUntil = Time.time + seconds; }
    public bool IsOnGround() => transform.position.y <= GroundHeight(transform.position) + 0.05f;

    /// <summary>The highest top, at or just below the point, of the flat ground and of the active solid colliders whose footprint holds it.</summary>
    static float GroundHeight(Vector3 p)
    {
        float ground = 0f;
        if (p.y <= 0f) return ground;
        Collider.Live.RemoveAll(c => c == null);
        foreach (Collider c in Collider.Live)
        {
            if (!c.enabled || c.isTrigger || !c.gameObject.activeInHierarchy) continue;
            Bounds b = c.bounds;
            if (p.x < b.min.x || p.x > b.max.x || p.z < b.min.z || p.z > b.max.z || b.max.y > p.y + 0.05f) continue;
            ground = Math.Max(ground, b.max.y);
        }
        return ground;
    }

    public bool IsTeleporting() => Time.time < m_teleportUntil;
    public virtual bool IsEncumbered() => false;
    public void SetMoveDir(Vector3 dir) { m_moveDir = dir; }
    public void SetRun(bool run) { m_run = run; }
    public virtual string GetHoverName() => m_name;
}

public class Humanoid : Character
{
    public ItemDrop.ItemData m_rightItem, m_leftItem, m_chestItem, m_legItem, m_helmetItem, m_shoulderItem;
    public GameObject[] m_defaultItems = new GameObject[0];
    public GameObject[] m_randomWeapon = new GameObject[0];
    protected Inventory m_inventory = new Inventory("Inventory", 8, 4);

    public Inventory GetInventory() => m_inventory;

    /// <summary>Starts an attack with the weapon in hand; the target may be null.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        // Only a dead character fails here, and the target is ignored; the game's StartAttack also
        // checks the weapon, stamina and whether an attack is already under way.
        if (IsDead()) return false;
        StartAttackTimer(0.8f);
        return true;
    }

    /// <summary>Puts the item in the hand(s) its type takes, moving out what was there.</summary>
    public bool EquipItem(ItemDrop.ItemData item)
    {
        if (item == null) return false;
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                UnequipItem(m_rightItem); UnequipItem(m_leftItem);
                if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon || item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon) m_rightItem = item; else m_leftItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Shield:
                if (m_leftItem != null) UnequipItem(m_leftItem);
                if (m_rightItem != null && IsTwoHanded(m_rightItem)) UnequipItem(m_rightItem);
                m_leftItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Chest: UnequipItem(m_chestItem); m_chestItem = item; break;
            case ItemDrop.ItemData.ItemType.Legs: UnequipItem(m_legItem); m_legItem = item; break;
            case ItemDrop.ItemData.ItemType.Helmet: UnequipItem(m_helmetItem); m_helmetItem = item; break;
            default:
                if (m_rightItem != null) UnequipItem(m_rightItem);
                if (m_leftItem != null && IsTwoHanded(m_leftItem)) UnequipItem(m_leftItem);
                m_rightItem = item;
                break;
        }
        item.m_equipped = true;
        return true;
    }

    static bool IsTwoHanded(ItemDrop.ItemData i) => i.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon || i.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Bow || i.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft;

    public void UnequipItem(ItemDrop.ItemData item)
    {
        if (item == null) return;
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
        if (m_chestItem == item) m_chestItem = null;
        if (m_legItem == item) m_legItem = null;
        if (m_helmetItem == item) m_helmetItem = null;
        item.m_equipped = false;
    }

    public void UnequipAllItems() { UnequipItem(m_rightItem); UnequipItem(m_leftItem); UnequipItem(m_chestItem); UnequipItem(m_legItem); UnequipItem(m_helmetItem); }

    public override float GetBodyArmor()
    {
        float armor = 0f;
        foreach (ItemDrop.ItemData i in new[] { m_chestItem, m_legItem, m_helmetItem, m_shoulderItem }) if (i != null) armor += i.m_shared.m_armor;
        return armor;
    }
}

/// <summary>The local player: health, stamina and Eitr with regeneration that the status effects modify, custom data, inventory and messages.</summary>
public class Player : Humanoid
{
    public static Player m_localPlayer;
    static readonly List<Player> s_players = new List<Player>();
    public static List<Player> GetAllPlayers() => s_players;

    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public float m_stamina = 100f;
    public float m_staminaRegen = 6f;
    public float m_maxCarryWeight = 300f;
    public float m_jumpStaminaUsage = 10f;
    public float m_baseHP = 25f;
    float _currentStamina, _currentEitr, _maxEitr, _maxStamina, _staminaRegenAt, _foodTimer;
    long _playerId = 1;
    string _playerName = "Player";
    public readonly List<(MessageHud.MessageType type, string text)> Messages = new List<(MessageHud.MessageType, string)>();

    protected override void Awake()
    {
        base.Awake();
        m_faction = Faction.Players;
        _maxStamina = m_stamina;
        _currentStamina = _maxStamina;
        if (!s_players.Contains(this)) s_players.Add(this);
    }

    protected override void OnDestroy() { base.OnDestroy(); s_players.Remove(this); if (m_localPlayer == this) m_localPlayer = null; }

    public void SetLocalPlayer() { m_localPlayer = this; }
    public void SetPlayerID(long id, string name) { _playerId = id; _playerName = name; if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set("playerID", id); }
    public long GetPlayerID() => _playerId;
    public string GetPlayerName() => _playerName;
    public override bool IsPlayer() => true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override float GetMaxHealth() => base.GetMaxHealth();

    protected override void Update()
    {
        base.Update();
        if (IsDead()) return;
        float dt = Time.deltaTime;
        float regen = 1f;
        m_seman.ModifyHealthRegen(ref regen);
        if (GetHealth() < GetMaxHealth()) Heal(0.5f * regen * dt, false);
        float staminaRegen = 1f;
        m_seman.ModifyStaminaRegen(ref staminaRegen);
        // Running on the ground drains stamina instead of regenerating it.
        if (m_run && m_moveDir.sqrMagnitude > 0.0001f && IsOnGround()) UseStamina(GetRunStaminaDrain(m_moveDir) * dt);
        else if (Time.time >= _staminaRegenAt) _currentStamina = Math.Min(GetMaxStamina(), _currentStamina + m_staminaRegen * staminaRegen * dt);
        // Once a second the Eitr pool is worked out again from the food eaten.
        _foodTimer += dt;
        if (_foodTimer >= 1f) { _foodTimer = 0f; GetTotalFoodValue(out _, out _, out float foodEitr); SetMaxEitr(foodEitr, false); }
        float eitrRegen = 1f;
        m_seman.ModifyEitrRegen(ref eitrRegen);
        _currentEitr = Math.Min(_maxEitr, _currentEitr + 2f * eitrRegen * dt);
        if (TakeInput())
        {
            // The hotbar keys 1-8 use the items of the inventory's first row; F starts the guardian power.
            for (int i = 1; i <= 8; i++) if (Input.GetKeyDown(KeyCode.Alpha0 + i)) UseHotbarItem(i);
            if (Input.GetKeyDown(KeyCode.F)) StartGuardianPower();
        }
        // The guardian-power animation releases the power as it plays.
        if (m_animator != null && m_animator.GetBool("gpower")) { m_animator.ResetTrigger("gpower"); ActivateGuardianPower(); }
    }

    /// <summary>The local player takes game input unless a panel has blocked it.</summary>
    public bool TakeInput() => this == m_localPlayer && !Jotunn.Managers.GUIManager.InputBlocked;

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        Messages.Add((type, msg));
        if (this == m_localPlayer && MessageHud.instance != null)
        {
            // Only Center messages go to ShowMessage here, and the other types are queued as
            // unlock messages, while the game's Player.Message shows every type through
            // ShowMessage.
            if (type == MessageHud.MessageType.Center) MessageHud.instance.ShowMessage(type, msg, amount, icon);
            else MessageHud.instance.QueueUnlockMsg(icon, msg, amount);
        }
    }

    public float GetStamina() => _currentStamina;
    public float GetMaxStamina() => _maxStamina;
    public bool HaveStamina(float amount = 0f) => _currentStamina >= amount;
    /// <summary>Spends stamina; it regenerates again a second after the last use.</summary>
    public void UseStamina(float v) { _currentStamina = Math.Max(0f, _currentStamina - v); _staminaRegenAt = Time.time + 1f; }
    public void AddStamina(float v) { _currentStamina = Math.Min(GetMaxStamina(), _currentStamina + v); }
    public float GetEitr() => _currentEitr;
    public float GetMaxEitr() => _maxEitr;
    public bool HaveEitr(float amount = 0f) => _currentEitr >= amount;
    public void UseEitr(float v) { _currentEitr = Math.Max(0f, _currentEitr - v); }
    public void AddEitr(float v) { _currentEitr = Math.Min(_maxEitr, _currentEitr + v); }

    /// <summary>The Eitr pool is the food's Eitr; the game sets it whenever food changes, after loading and once a second.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetMaxEitr(float eitr, bool flashBar)
    {
        _maxEitr = Math.Max(0f, eitr);
        if (_currentEitr > _maxEitr) _currentEitr = _maxEitr;
    }

    public readonly List<ItemDrop.ItemData> m_foods = new List<ItemDrop.ItemData>();
    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = m_baseHP; stamina = m_stamina; eitr = 0f;
        foreach (ItemDrop.ItemData f in m_foods) { hp += f.m_shared.m_food; stamina += f.m_shared.m_foodStamina; eitr += f.m_shared.m_foodEitr; }
    }

    /// <summary>Eats a food: its health, stamina and Eitr add to the pools.</summary>
    public bool EatFood(ItemDrop.ItemData item)
    {
        // Here there is no limit on how many foods are eaten and none ever wears off, unlike the
        // game, which holds at most three. Food health never raises the maximum health here
        // either.
        if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable || m_foods.Any(f => f.m_shared.m_name == item.m_shared.m_name)) return false;
        m_foods.Add(item);
        GetTotalFoodValue(out _, out float stamina, out float eitr);
        _maxStamina = stamina;
        SetMaxEitr(eitr, true);
        _currentEitr = Math.Min(_maxEitr, _currentEitr + item.m_shared.m_foodEitr);
        return true;
    }

    /// <summary>Reads the saved player: the custom data, then the game sets the Eitr pool from food.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load(ZPackage pkg)
    {
        // Only the custom data is read here, and Save writes only that; the game's saved player
        // also carries the inventory, foods, skills and more.
        int count = pkg.ReadInt();
        m_customData.Clear();
        for (int i = 0; i < count; i++) m_customData[pkg.ReadString()] = pkg.ReadString();
        GetTotalFoodValue(out _, out _, out float eitr);
        SetMaxEitr(eitr, false);
    }

    public void Save(ZPackage pkg)
    {
        pkg.Write(m_customData.Count);
        foreach (var kv in m_customData) { pkg.Write(kv.Key); pkg.Write(kv.Value); }
    }

    public override float GetBodyArmor()
    {
        return base.GetBodyArmor();
    }

    public float GetMaxCarryWeight()
    {
        float limit = m_maxCarryWeight;
        m_seman.ModifyMaxCarryWeight(m_maxCarryWeight, ref limit);
        return limit;
    }
    public override bool IsEncumbered() => m_inventory.GetTotalWeight() > GetMaxCarryWeight();

    /// <summary>Stamina a jump costs after the status effects.</summary>
    public bool Jump()
    {
        float cost = m_jumpStaminaUsage;
        m_seman.ModifyJumpStaminaUsage(cost, ref cost);
        if (!HaveStamina(cost) || !IsOnGround()) return false;
        UseStamina(cost);
        return true;
    }

    /// <summary>Stamina per second of running after the status effects.</summary>
    public float GetRunStaminaDrain(Vector3 dir)
    {
        float drain = 10f;
        m_seman.ModifyRunStaminaDrain(drain, ref drain, dir);
        return drain;
    }

    /// <summary>A melee swing with the weapon in the right hand against one target.</summary>
    public bool Attack(Character target)
    {
        ItemDrop.ItemData weapon = m_rightItem ?? m_leftItem;
        float cost = weapon != null ? weapon.m_shared.m_attack.m_attackStamina : 5f;
        m_seman.ModifyAttackStaminaUsage(cost, ref cost);
        if (!HaveStamina(cost) || !StartAttack(target, false)) return false;
        UseStamina(cost);
        if (target == null) return true;
        HitData hit = new HitData();
        if (weapon != null) { hit.m_damage = weapon.GetDamage(); hit.m_skill = weapon.m_shared.m_skillType; }
        else hit.m_damage.m_blunt = 5f;
        hit.m_point = target.transform.position;
        hit.m_dir = (target.transform.position - transform.position).normalized;
        hit.SetAttacker(this);
        target.Damage(hit);
        return true;
    }

    /// <summary>
    /// Both are fixed at false here; the game reports whether a bow is being drawn and whether the
    /// player is attached to something.
    /// </summary>
    public bool IsDrawingBow() => false;
    public bool IsAttached() => false;

    public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        if (IsTeleporting()) return false;
        // The move is immediate here, unlike the game's TeleportTo, which sets a target and moves
        // the player after a delay while the area loads.
        transform.position = pos;
        transform.rotation = rot;
        m_maxAirAltitude = pos.y;
        m_teleportUntil = Time.time + (distantTeleport ? 2f : 0.5f);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseHotbarItem(int index)
    {
        // Only equips here, so a food on the hotbar is not eaten; the game uses the item, which
        // eats consumables and equips the rest.
        ItemDrop.ItemData item = m_inventory.GetItemAt(index - 1, 0);
        if (item != null) EquipItem(item);
    }

    public readonly List<string> PowersUsed = new List<string>();
    public string m_guardianPower = "GP_Eikthyr";
    float _guardianPowerCooldown;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartGuardianPower()
    {
        if (string.IsNullOrEmpty(m_guardianPower) || _guardianPowerCooldown > Time.time) return false;
        m_zanim?.SetTrigger("gpower");
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ActivateGuardianPower()
    {
        if (string.IsNullOrEmpty(m_guardianPower) || _guardianPowerCooldown > Time.time) return false;
        // Only the power's name is recorded here, with a fixed 1200 s cooldown; the game adds the
        // power's status effect to nearby players and takes the cooldown from that effect.
        _guardianPowerCooldown = Time.time + 1200f;
        PowersUsed.Add(m_guardianPower);
        return true;
    }

    /// <summary>The player's death: a tombstone with the inventory and a death pin where it happened.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnDeath()
    {
        m_onDeath?.Invoke();
        Vector3 at = transform.position;
        GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab("Player_tombstone") : null;
        if (prefab != null)
        {
            // The inventory stays with the player here, whereas the game moves it into the
            // tombstone it creates.
            GameObject grave = Instantiate(prefab, at, transform.rotation);
            grave.GetComponent<TombStone>()?.Setup(GetPlayerName(), GetPlayerID());
        }
        Minimap.instance?.AddPin(at, Minimap.PinType.Death, "$hud_mapday " + (EnvMan.instance != null ? EnvMan.instance.GetDay() : 0), true, false);
        Game.instance?.GetPlayerProfile()?.SetDeathPoint(at);
    }
}

/// <summary>Moves the local player; its FixedUpdate reads the jump button.</summary>
public class PlayerController : MonoBehaviour
{
    Player _player;
    void Awake() { _player = GetComponent<Player>(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FixedUpdate()
    {
        if (_player == null || !_player.TakeInput()) return;
        // Only the jump is read here; the game's PlayerController also turns input into movement,
        // attacks and other actions.
        if (ZInput.GetButtonDown("Jump") || ZInput.GetButtonDown("JoyJump")) _player.Jump();
    }
}
