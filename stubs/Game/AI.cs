// Stand-in for the game's creature behaviour and world objects: BaseAI/MonsterAI (follow, target, chase and strike), projectiles, area effects, wards and interaction interfaces.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

/// <summary>A creature's mind: it follows its follow target, chases its target creature and strikes it when close.</summary>
public class BaseAI : MonoBehaviour
{
    public Character m_targetCreature;
    public StaticTarget m_targetStatic;
    public bool m_aggravatable = true;
    public bool m_attackPlayerObjects = true;
    public float m_alertRange = 9999f, m_viewRange = 50f, m_hearRange = 9999f;
    public float m_attackDamage = 5f, m_attackRange = 2f, m_attackInterval = 2f;
    protected Character m_character;
    GameObject _follow;
    bool _alerted;
    float _nextAttack;

    protected virtual void Awake() { m_character = GetComponent<Character>(); }

    public void SetAlerted(bool alert) { _alerted = alert; }
    public void SetFollowTarget(GameObject go) { _follow = go; }
    public GameObject GetFollowTarget() => _follow;

    internal void OnDamaged(Character attacker)
    {
        if (!m_aggravatable || attacker == null || m_character == null || attacker == m_character) return;
        if (m_character.IsTamed() && attacker.IsPlayer()) return;
        m_targetCreature = attacker;
        _alerted = true;
    }

    protected virtual void Update()
    {
        if (m_character == null || m_character.IsDead()) return;
        if (m_targetCreature != null && !m_targetCreature.IsDead())
        {
            Vector3 to = m_targetCreature.transform.position - transform.position;
            to.y = 0f;
            if (to.magnitude > m_attackRange) { m_character.SetRun(true); m_character.SetMoveDir(to.normalized); }
            else
            {
                m_character.SetMoveDir(Vector3.zero);
                if (Time.time >= _nextAttack)
                {
                    _nextAttack = Time.time + m_attackInterval;
                    HitData hit = new HitData();
                    hit.m_damage.m_blunt = m_attackDamage;
                    hit.m_point = m_targetCreature.transform.position;
                    hit.m_dir = to.normalized;
                    hit.SetAttacker(m_character);
                    m_targetCreature.Damage(hit);
                }
            }
            return;
        }
        m_targetCreature = null;
        if (_follow != null)
        {
            Vector3 to = _follow.transform.position - transform.position;
            to.y = 0f;
            m_character.SetRun(to.magnitude > 10f);
            m_character.SetMoveDir(to.magnitude > 3f ? to.normalized : Vector3.zero);
        }
        else m_character.SetMoveDir(Vector3.zero);
    }
}

/// <summary>
/// Empty here, so monsters act only through BaseAI's chase-and-strike; the game's MonsterAI has its
/// own target search and attack logic.
/// </summary>
public class MonsterAI : BaseAI { }

public class StaticTarget : MonoBehaviour { }

/// <summary>Flies along its velocity and damages the first creature other than its owner that it passes within a metre of.</summary>
public class Projectile : MonoBehaviour
{
    public Character m_owner;
    public Vector3 m_vel;
    public HitData m_hitData;
    public float m_ttl = 4f;
    public float m_gravity;
    float _age;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        // hitNoise, item and ammo are ignored here, unlike the game's Projectile, which keeps them
        // for the hit.
        m_owner = owner;
        m_vel = velocity;
        m_hitData = hitData;
        if (velocity.sqrMagnitude > 0f) transform.rotation = Quaternion.LookRotation(velocity);
    }

    void Update()
    {
        float dt = Time.deltaTime;
        _age += dt;
        if (_age > m_ttl) { Destroy(gameObject); return; }
        Vector3 from = transform.position;
        m_vel += Vector3.down * m_gravity * dt;
        Vector3 to = from + m_vel * dt;
        transform.position = to;
        foreach (Character c in Character.GetAllCharacters().ToList())
        {
            if (c == null || c == m_owner || c.IsDead()) continue;
            if (m_owner != null && m_owner.IsPlayer() && (c.IsPlayer() || c.IsTamed())) continue;
            if (DistanceToSegment(c.transform.position + Vector3.up, from, to) > 1.2f) continue;
            if (m_hitData != null)
            {
                HitData hit = new HitData { m_damage = m_hitData.m_damage.Clone(), m_pushForce = m_hitData.m_pushForce, m_staggerMultiplier = m_hitData.m_staggerMultiplier, m_skill = m_hitData.m_skill };
                hit.m_point = c.transform.position;
                hit.m_dir = m_vel.normalized;
                hit.SetAttacker(m_hitData.GetAttacker() ?? m_owner);
                c.Damage(hit);
            }
            Destroy(gameObject);
            return;
        }
        if (to.y < 0f) Destroy(gameObject);
    }

    static float DistanceToSegment(Vector3 p, Vector3 a, Vector3 b)
    {
        Vector3 ab = b - a;
        float t = ab.sqrMagnitude < 1e-8f ? 0f : Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude);
        return Vector3.Distance(p, a + ab * t);
    }
}

/// <summary>
/// These are empty components here, with no area damage, ward protection or drawn circle, unlike
/// the game's classes of these names.
/// </summary>
public class Aoe : MonoBehaviour { }
public class PrivateArea : MonoBehaviour { }
public class CircleProjector : MonoBehaviour { }

