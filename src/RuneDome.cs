/*
 * A timed dome component. Every quarter second until EndTime, it gives the local player a named
 * status effect while inside Radius, destroys non-player projectiles within the radius and pushes
 * nearby hostile characters outward. _armorApplied records whether this dome added the effect, so
 * removal on expiry or destruction only takes off an effect the dome added.
 */
using UnityEngine;

namespace ObleDor
{
    public class RuneDome : MonoBehaviour
    {
        public Player Owner;
        public float Radius=8f,EndTime;
        public string ShieldEffectName="SE_CDV_Scudo";
        private float _nextTick;
        private bool _armorApplied;

        private void Update()
        {
            if (Time.time>EndTime)
            {
                RemoveArmor();
                Destroy(gameObject);
                return;
            }
            if (Time.time<_nextTick) return;
            // Throttles the armour, projectile and repel passes to one run every 0.25 s.
            _nextTick=Time.time+0.25f;
            UpdateArmor();
            DissolveEnemyProjectiles();
            RepelEnemies();
        }

        private void UpdateArmor()
        {
            Player player=Player.m_localPlayer;
            if (player==null) return;
            SEMan manager=player.GetSEMan();
            int hash=ShieldEffectName.GetStableHashCode();
            bool inside=Vector3.Distance(player.transform.position,transform.position)<=Radius;
            // With the SE_CDV_Muro effect, having SE_CDV_Baluardo or SE_CDV_Fortezza counts as
            // being outside. The effect is then removed if this dome had added it.
            if (inside && ShieldEffectName=="SE_CDV_Muro" &&
                (manager.HaveStatusEffect("SE_CDV_Baluardo".GetStableHashCode())||manager.HaveStatusEffect("SE_CDV_Fortezza".GetStableHashCode())))
                inside=false;
            if (inside)
            {
                manager.AddStatusEffect(hash,true);
                _armorApplied=true;
            }
            else if (_armorApplied && manager.HaveStatusEffect(hash))
            {
                manager.RemoveStatusEffect(hash,true);
                _armorApplied=false;
            }
        }

        private void DissolveEnemyProjectiles()
        {
            foreach (Projectile projectile in Object.FindObjectsByType<Projectile>(FindObjectsSortMode.None))
            {
                if (projectile==null || Vector3.Distance(projectile.transform.position,transform.position)>Radius) continue;
                Character owner=projectile.m_owner;
                // Projectiles with no owner are treated as hostile. Those whose network view
                // belongs to another client are left for that client.
                if (owner!=null && owner.IsPlayer()) continue;
                ZNetView view=projectile.GetComponent<ZNetView>();
                if (view!=null && view.IsValid() && !view.IsOwner()) continue;
                Effects.TryPlayAt(projectile.transform.position,2f,"fx_StaffShield_Hit");
                Destroy(projectile.gameObject);
            }
        }

        private void RepelEnemies()
        {
            foreach (Character character in Character.GetAllCharacters())
            {
                if (character==null || character.IsPlayer() || character.IsTamed() || character.IsDead()) continue;
                if (Vector3.Distance(character.transform.position,transform.position)>Radius) continue;
                ZNetView view=character.GetComponent<ZNetView>();
                if (view!=null && view.IsValid() && !view.IsOwner()) continue;
                Vector3 direction=character.transform.position-transform.position;
                direction.y=0f;
                // Within 0.1 m horizontally (squared length 0.01) there is no usable direction, so
                // the dome's forward is used instead.
                direction=direction.sqrMagnitude>0.01f?direction.normalized:transform.forward;
                HitData hit=new HitData();
                // No damage fields are set, so the hit only applies an 80 push along the
                // direction.
                hit.m_pushForce=80f;
                hit.m_dir=direction;
                hit.m_point=character.transform.position;
                hit.SetAttacker(Owner);
                character.Damage(hit);
            }
        }

        private void RemoveArmor()
        {
            // Called from both expiry and OnDestroy, and the flag makes the second call do
            // nothing.
            if (!_armorApplied) return;
            Player player=Player.m_localPlayer;
            if (player!=null) player.GetSEMan().RemoveStatusEffect(ShieldEffectName.GetStableHashCode(),true);
            _armorApplied=false;
        }

        private void OnDestroy() { RemoveArmor(); }
    }
}
