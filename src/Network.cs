/*
 * Sends class effects between clients through Valheim's routed RPC system so that remote players
 * see and receive what a caster produced: visual effects, kill XP, trial kills, heals, timed
 * buffs, domes, ground zones and taunts. Each effect has a public Broadcast method that packs its
 * arguments and sends them to everybody, and a private handler that unpacks them on each receiving
 * client and calls the local game or mod code. EnsureRegistered must have bound the handlers on
 * the current ZRoutedRpc instance before messages can be received. Handlers ignore messages whose
 * sender is this client.
 */
using UnityEngine;

namespace ObleDor
{
    /// <summary>
    /// Core multiplayer layer. In single player (or on a server with no other clients) the
    /// ZRoutedRpc broadcasts simply find nobody. In multiplayer these RPCs replicate class
    /// effects (VFX/XP/temporary buffs) so that every client sees spells cast by party members.
    /// </summary>
    public static class Network
    {
        /// <summary>
        /// These strings are the keys used both to register a handler and to invoke it, so the
        /// sender and every receiver must use the same string for a message to reach its handler.
        /// </summary>
        private const string RpcFx = "CDV_Fx";
        private const string RpcXp = "CDV_KillXp";
        private const string RpcTrialKill = "CDV_TrialKill";
        private const string RpcHeal = "CDV_Heal";
        private const string RpcBuff = "CDV_Buff";
        private const string RpcDome = "CDV_Dome";
        private const string RpcGround = "CDV_Ground";
        private const string RpcTaunt = "CDV_Taunt";

        /// <summary>
        /// Remembers which ZRoutedRpc instance already has the handlers bound, so repeated calls
        /// skip re-registering on it while a new instance gets registered again.
        /// </summary>
        private static ZRoutedRpc _registeredFor;

        /// <summary>
        /// Safe to call repeatedly: it returns early while no routed RPC instance exists or when
        /// the current one is already registered, and binds all eight handlers only when the
        /// instance has changed.
        /// </summary>
        public static void EnsureRegistered()
        {
            ZRoutedRpc rpc = ZRoutedRpc.instance;
            if (rpc == null || rpc == _registeredFor)
            {
                return;
            }
            // The instance is recorded before the Register calls.
            _registeredFor = rpc;
            // The generic argument types given to each Register call must match the types later
            // passed to InvokeRoutedRPC for that name, otherwise the arguments cannot be read
            // back.
            rpc.Register<ZPackage>(RpcFx, RPC_Fx);
            rpc.Register<ZPackage>(RpcXp, RPC_Xp);
            rpc.Register<ZPackage>(RpcTrialKill, RPC_TrialKill);
            // Heal and taunt pass their values as typed RPC arguments instead of a ZPackage, so
            // their handlers receive the values directly.
            rpc.Register<Vector3, float, float>(RpcHeal, RPC_Heal);
            rpc.Register<ZPackage>(RpcBuff, RPC_Buff);
            rpc.Register<ZPackage>(RpcDome, RPC_Dome);
            rpc.Register<ZPackage>(RpcGround, RPC_Ground);
            rpc.Register<ZDOID, Vector3, float>(RpcTaunt, RPC_Taunt);
        }

        /// <summary>
        /// Every Broadcast method checks this first and silently does nothing while there is no
        /// routed RPC instance.
        /// </summary>
        private static bool CanSend
        {
            get { return ZRoutedRpc.instance != null; }
        }

        /// <summary>
        /// Also true when no routed RPC instance exists, so handlers do nothing in that state as
        /// well.
        /// </summary>
        private static bool IsSelf(long sender)
        {
            return ZRoutedRpc.instance == null || sender == ZRoutedRpc.instance.m_id;
        }

        // ------------------------------------------------------------------ FX

        /// <summary>Broadcast a visual-only class effect.</summary>
        public static void BroadcastFx(string name, Vector3 position, float scale, float maxLifetime)
        {
            if (!CanSend)
            {
                return;
            }
            // A ZPackage is read back in write order, so the Write sequence here must match the
            // Read sequence in RPC_Fx exactly.
            ZPackage pkg = new ZPackage();
            pkg.Write(name);
            pkg.Write(position);
            pkg.Write(scale);
            pkg.Write(maxLifetime);
            // Sent to everybody; the IsSelf check in the handler stops the sending client from
            // playing the effect a second time.
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, RpcFx, pkg);
        }

        private static void RPC_Fx(long sender, ZPackage pkg)
        {
            if (IsSelf(sender))
            {
                return;
            }
            // Reads mirror the write order in BroadcastFx: string, vector, then two floats.
            string name = pkg.ReadString();
            Vector3 position = pkg.ReadVector3();
            float scale = pkg.ReadSingle();
            float maxLifetime = pkg.ReadSingle();
            // The argument order for PlayLocalScaled differs from the packed order: the name moves
            // to the end.
            Effects.PlayLocalScaled(position, scale, maxLifetime, name);
        }

        // -------------------------------------------------------------- KILL XP

        /// <summary>Broadcast kill XP so that other clients can award their share.</summary>
        public static void BroadcastKillXp(Vector3 position, int baseXp, int nativeTier)
        {
            if (!CanSend)
            {
                return;
            }
            ZPackage pkg = new ZPackage();
            pkg.Write(position);
            pkg.Write(baseXp);
            pkg.Write(nativeTier);
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, RpcXp, pkg);
        }

        private static void RPC_Xp(long sender, ZPackage pkg)
        {
            if (IsSelf(sender))
            {
                return;
            }
            // Position, then the two ints, matching BroadcastKillXp; each receiving client decides
            // its own share inside AwardLocalXp.
            Vector3 position = pkg.ReadVector3();
            int baseXp = pkg.ReadInt();
            int nativeTier = pkg.ReadInt();
            XpPatches.AwardLocalXp(position, baseXp, nativeTier);
        }

        // -------------------------------------------------------------- TRIALS

        public static void BroadcastTrialKill(long ownerId, int trialLevel, Vector3 position)
        {
            if (!CanSend)
            {
                return;
            }
            ZPackage pkg = new ZPackage();
            // The owner id travels with the kill so receivers can tell whose trial it belongs to;
            // reads in RPC_TrialKill follow this order.
            pkg.Write(ownerId);
            pkg.Write(trialLevel);
            pkg.Write(position);
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, RpcTrialKill, pkg);
        }

        private static void RPC_TrialKill(long sender, ZPackage pkg)
        {
            if (IsSelf(sender))
            {
                return;
            }
            long ownerId = pkg.ReadLong();
            int trialLevel = pkg.ReadInt();
            Vector3 position = pkg.ReadVector3();
            ClassTrialSystem.AwardLocalKill(ownerId, trialLevel, position);
        }

        // ------------------------------------------------------------- HEALING

        public static void BroadcastHeal(Vector3 position, float radius, float amount)
        {
            if (!CanSend)
            {
                return;
            }
            // The three values are passed straight to the RPC, matching the Register<Vector3,
            // float, float> signature for RpcHeal.
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, RpcHeal, position, radius, amount);
        }

        private static void RPC_Heal(long sender, Vector3 position, float radius, float amount)
        {
            if (IsSelf(sender))
            {
                return;
            }
            // Remote heals reuse the same radius check as a local call, so each client heals only
            // its own player.
            HealLocalPlayer(position, radius, amount);
        }

        /// <summary>Heal the local player if they are inside the given radius of the cast position.</summary>
        public static void HealLocalPlayer(Vector3 position, float radius, float amount)
        {
            Player player = Player.m_localPlayer;
            // The range check uses full 3D distance: with radius 5, a player 6 units away is
            // skipped, and one exactly 5 away is still healed. Dead players and a missing local
            // player are skipped too.
            if (player == null || player.IsDead() || Vector3.Distance(player.transform.position, position) > radius)
            {
                return;
            }
            player.Heal(amount, true);
            // The potion visual is played only on this client, at the healed player's position,
            // scale 1 and lifetime 10.
            Effects.PlayLocalScaled(player.transform.position, 1f, 10f, "vfx_Potion_health_medium");
        }

        // --------------------------------------------------------- TEMP BUFFS

        /// <summary>Apply a timed status effect to every player inside radius.</summary>
        public static void BroadcastBuff(Vector3 position, float radius, string effectName, float ttl)
        {
            if (!CanSend)
            {
                return;
            }
            // Written as position, radius, effect name, ttl; RPC_Buff reads them back in the same
            // order.
            ZPackage pkg = new ZPackage();
            pkg.Write(position);
            pkg.Write(radius);
            pkg.Write(effectName);
            pkg.Write(ttl);
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, RpcBuff, pkg);
        }

        private static void RPC_Buff(long sender, ZPackage pkg)
        {
            if (IsSelf(sender))
            {
                return;
            }
            Vector3 position = pkg.ReadVector3();
            float radius = pkg.ReadSingle();
            string effectName = pkg.ReadString();
            float ttl = pkg.ReadSingle();
            BuffLocalPlayer(position, radius, effectName, ttl);
        }

        /// <summary>
        /// Applies the effect only when the local player is alive and within radius of the cast
        /// position, using the same test as HealLocalPlayer.
        /// </summary>
        public static void BuffLocalPlayer(Vector3 position, float radius, string effectName, float ttl)
        {
            Player player = Player.m_localPlayer;
            if (player == null || player.IsDead() || Vector3.Distance(player.transform.position, position) > radius)
            {
                return;
            }
            // The ttl is passed as an override; a value of 0 or less keeps the effect's registered
            // duration.
            PassiveEffects.ApplyTimedEffect(player, effectName, ttl);
        }

        // --------------------------------------------------- DOMES / ZONES

        public static void BroadcastDome(Vector3 position, float radius, float duration, int style)
        {
            if (!CanSend)
            {
                return;
            }
            // The int style is written last and read last as an int in RPC_Dome.
            ZPackage pkg = new ZPackage();
            pkg.Write(position);
            pkg.Write(radius);
            pkg.Write(duration);
            pkg.Write(style);
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, RpcDome, pkg);
        }

        private static void RPC_Dome(long sender, ZPackage pkg)
        {
            if (IsSelf(sender))
            {
                return;
            }
            Vector3 position = pkg.ReadVector3();
            float radius = pkg.ReadSingle();
            float duration = pkg.ReadSingle();
            int style = pkg.ReadInt();
            // Each receiving client builds the dome at the sent position, passing its own local
            // player as the first argument.
            Abilities.CreateDomeAt(Player.m_localPlayer, position, radius, duration, style);
        }

        /// <summary>
        /// Callers that omit the style get the healing zone style.
        /// </summary>
        public static void BroadcastGround(Vector3 position, float radius, float duration, float amountPerTick, int style = SanctuaryZone.StyleHeal)
        {
            if (!CanSend)
            {
                return;
            }
            ZPackage pkg = new ZPackage();
            pkg.Write(position);
            pkg.Write(radius);
            pkg.Write(duration);
            pkg.Write(amountPerTick);
            pkg.Write(style);
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, RpcGround, pkg);
        }

        private static void RPC_Ground(long sender, ZPackage pkg)
        {
            if (IsSelf(sender))
            {
                return;
            }
            Vector3 position = pkg.ReadVector3();
            float radius = pkg.ReadSingle();
            float duration = pkg.ReadSingle();
            float amountPerTick = pkg.ReadSingle();
            int style = pkg.ReadInt();
            // Every receiving client creates its own zone instance from the five values, which are
            // unpacked in the order they were written.
            SanctuaryZone.CreateAt(position, radius, duration, amountPerTick, style);
        }

        // --------------------------------------------------------- TAUNT

        public static void BroadcastTaunt(Character caster, Vector3 position, float radius)
        {
            // A null caster is rejected here as well as a missing RPC instance.
            if (!CanSend || caster == null)
            {
                return;
            }
            // The caster is identified by its ZDO id, which is the same on every client, rather
            // than by a local object reference.
            ZNetView nview = caster.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid())
            {
                return;
            }
            // Nothing is sent when the caster has no valid ZNetView, since there would be no ZDO
            // id to send.
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, RpcTaunt, nview.GetZDO().m_uid, position, radius);
        }

        private static void RPC_Taunt(long sender, ZDOID casterId, Vector3 position, float radius)
        {
            if (IsSelf(sender))
            {
                return;
            }
            // Looks up this client's own instance of the caster. If the caster is not loaded here,
            // or has no Character component, the taunt is dropped.
            GameObject go = ZNetScene.instance != null ? ZNetScene.instance.FindInstance(casterId) : null;
            Character caster = go != null ? go.GetComponent<Character>() : null;
            if (caster != null)
            {
                TauntOwnedEnemies(caster, position, radius);
            }
        }

        /// <summary>Make nearby enemies (owned by this client) target the caster.</summary>
        public static void TauntOwnedEnemies(Character taunter, Vector3 position, float radius)
        {
            foreach (Character character in Character.GetAllCharacters())
            {
                // Players, tamed creatures and dead characters are never taunted, and neither is
                // anything in the Players faction.
                if (character == null || character.IsPlayer() || character.IsTamed() || character.IsDead())
                {
                    continue;
                }
                if (character.GetFaction() == Character.Faction.Players)
                {
                    continue;
                }
                if (Vector3.Distance(character.transform.position, position) > radius)
                {
                    continue;
                }
                ZNetView view = character.GetComponent<ZNetView>();
                // Only the owning client's AI state counts for a networked creature, so views that
                // are invalid or owned by another client are left alone.
                if (view == null || !view.IsValid() || !view.IsOwner())
                {
                    continue;
                }
                MonsterAI ai = character.GetComponent<MonsterAI>();
                if (ai != null)
                {
                    // The target is set and the AI is alerted so it turns to the taunter.
                    // Characters without a MonsterAI are skipped.
                    ai.m_targetCreature = taunter;
                    ai.SetAlerted(true);
                }
            }
        }
    }
}
