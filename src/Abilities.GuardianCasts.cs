/*
 * Implements the casts for a group of guardian, holy and nature abilities inside the partial
 * Abilities class. Each Cast method takes the casting player and the ability level, plays an
 * animation and effects, then scales damage, heals, buffs or ground zones from level-based
 * helpers, talent ranks and Mult factors. Area damage goes through DamageEnemiesAround, and its
 * returned count drives the on-screen message and some per-hit heals. Effects meant for other
 * players pair a Network broadcast with a matching local call. Multi-step casts run as coroutines
 * on ClassiPlugin.Instance and check after every wait that the player still exists and is alive.
 */
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace ObleDor;

public static partial class Abilities
{
	/// <summary>
	/// Coroutine in three phases: launch upward, wait to land, then strike. The player reference is
	/// checked again after each yield because the player can die or be destroyed while the
	/// coroutine is suspended.
	/// </summary>
	private static IEnumerator Ragnarok(Player player, int level)
	{
		Effects.TryPlayAt(player.transform.position, "sfx_thunder");
		// For 0.3 s the velocity is reset on every physics step, so the launch holds even if other
		// forces act on the body during that window.
		float launchEnd = Time.time + 0.3f;
		while (Time.time < launchEnd && player != null && !player.IsDead())
		{
			yield return new WaitForFixedUpdate();
			if (player == null || player.IsDead())
			{
				yield break;
			}
			player.m_body.linearVelocity = AimForward(player) * 4f + Vector3.up * 16f;
			// Pinning the recorded peak altitude to the current height on every step keeps the
			// fall measured from the jump's top near zero, so the leap does not cause fall damage
			// on landing.
			player.m_maxAirAltitude = player.transform.position.y;
		}
		// The short pause lets the player leave the ground first. Without it, the landing loop
		// below could see IsOnGround still true at launch and strike at once.
		yield return new WaitForSeconds(0.15f);
		// The 4 s timeout caps the wait. If the player never lands, the strike happens wherever
		// they are when time runs out.
		float timeout = Time.time + 4f;
		while (Time.time < timeout && player != null && !player.IsDead() && !player.IsOnGround())
		{
			player.m_maxAirAltitude = player.transform.position.y;
			yield return null;
		}
		if (player == null || player.IsDead())
		{
			yield break;
		}
		player.m_maxAirAltitude = player.transform.position.y;
		// The base damage is multiplied by one Mult per talent id, and all seven factors are
		// applied together.
		float damage = RagnarokDamage(level) * TalentSystem.Mult(player, "einh_worldbreaker", 1.4f) * TalentSystem.Mult(player, "stc_soulburst", 1.3f) * TalentSystem.Mult(player, "stc_capstone", 1.2f) * TalentSystem.Mult(player, "thu_ragforce", 1.4f) * TalentSystem.Mult(player, "shr_ragforce", 1.4f) * TalentSystem.Mult(player, "vk_ragforce", 1.4f) * TalentSystem.Mult(player, "vlk_ragforce", 1.4f);
		// The stagger force jumps from 150 to 400 when the stun talent is owned.
		float stagger = (TalentSystem.Has(player, "vk_ragstun") ? 400 : 150);
		int hits = DamageEnemiesAround(player, player.transform.position, RagnarokRadius(), delegate(HitData hit)
		{
			// Lightning damage is half the blunt damage. For example, damage 100 gives 100 blunt
			// and 50 lightning.
			hit.m_damage.m_blunt = damage;
			hit.m_damage.m_lightning = damage / 2f;
		}, stagger, "vfx_HitSparks");
		Effects.TryPlayAt(player.transform.position, "fx_fader_meteor_hit");
		Effects.TryPlayAt(player.transform.position, "vfx_gdking_stomp");
		Effects.TryPlayAt(player.transform.position, "sfx_gdking_stomp");
		player.Message(MessageHud.MessageType.TopLeft, (hits > 0) ? $"Ragnarök: {hits} enemies struck" : "Ragnarök!");
		// Bolt targets are gathered after the impact in a fixed 15 m radius, which is independent
		// of RagnarokRadius.
		List<Character> targets = EnemiesAround(player.transform.position, 15f);
		// The bolt count is capped by the number of targets. For example, 5 bolts and 3 targets
		// gives 3 bolts, so the modulo below never wraps. With no targets the count is 0, so the
		// modulo never divides by zero.
		int bolts = Mathf.Min(RagnarokBolts(), targets.Count);
		for (int i = 0; i < bolts; i++)
		{
			if (player == null || player.IsDead())
			{
				break;
			}
			Character target = targets[i % targets.Count];
			// Dead or destroyed targets are skipped without the 0.2 s wait, so the remaining bolts
			// fire sooner.
			if (!(target == null) && !target.IsDead())
			{
				SpawnLightningBolt(player, target.transform.position, RagnarokBoltDamage(level), 3f);
				yield return new WaitForSeconds(0.2f);
			}
		}
	}

	private static void CastShieldBash(Player player, int level)
	{
		Effects.TryCastAnimation(player, "sword_secondary", "unarmed_kick", "gpower");
		// GuardianOffense picks the branch: Skull Crusher when true, Shield Bash with a taunt when
		// false.
		bool offense = GuardianOffense(player);
		// The hit area is centred 2 m in front of the aim direction, not on the player.
		Vector3 point = player.transform.position + AimForward(player) * 2f;
		float damage = BashDamage(level) * (offense ? 1.6f : 1f) * TalentSystem.Mult(player, "gua_bash", 1.3f) * TalentSystem.Mult(player, "vg_savagebash", 1.3f);
		int hits = DamageEnemiesAround(player, point, 3.5f, delegate(HitData hit)
		{
			hit.m_damage.m_blunt = damage;
		}, offense ? 240f : 120f, "vfx_clubhit");
		if (offense)
		{
			// Heal ranks add up across three talents, and van_notable counts as one extra rank.
			int healRanks = TalentSystem.Rank(player, "vg_furyheal") + TalentSystem.Rank(player, "cru_crushheal") + TalentSystem.Rank(player, "wbr_crushheal") + (TalentSystem.Has(player, "van_notable") ? 1 : 0);
			if (hits > 0 && healRanks > 0)
			{
				// The heal scales with both ranks and hits. For example, 2 ranks and 3 enemies hit
				// gives 6 × Heal(3, level).
				player.Heal(healRanks * Progression.Heal(3f, level) * hits, true);
			}
			player.Message(MessageHud.MessageType.TopLeft, (hits > 0) ? $"Skull Crusher: {hits} enemies shattered" : "Skull Crusher: no enemies in range");
		}
		else
		{
			// Each taunt is sent both over the network and to locally owned enemies, with the same
			// point and radius.
			Network.BroadcastTaunt(player, point, 3.5f);
			Network.TauntOwnedEnemies(player, point, 3.5f);
			player.Message(MessageHud.MessageType.TopLeft, (hits > 0) ? $"Shield Bash: {hits} enemies now face you" : "Shield Bash: no enemies in range");
		}
	}

	private static void CastChallenge(Player player, int level)
	{
		float radius = ChallengeRadius();
		Effects.TryCastAnimation(player, "emote_challenge", "challenge", "gpower");
		Vector3 position = player.transform.position;
		Network.BroadcastTaunt(player, position, radius);
		Network.TauntOwnedEnemies(player, position, radius);
		// The taunt buff lasts 8 s plus 4 s per rank. At rank 2 that is 16 s.
		PassiveEffects.ApplyTimedEffect(player, "SE_CDV_Sfida", 8f + 4f * TalentSystem.Rank(player, "blw_longchallenge"));
		Effects.TryPlayAt(position, 4f, "fx_eikthyr_stomp");
		// The reported count comes from a fresh EnemiesAround query after the taunt. It is not a
		// return value from the taunt calls.
		int answered = EnemiesAround(position, radius).Count;
		player.Message(MessageHud.MessageType.TopLeft, (answered > 0) ? $"Challenge: {answered} enemies answer you" : "Challenge: no enemies in range");
	}

	private static void CastShieldWall(Player player, int level)
	{
		float radius = ShieldWallRadius();
		float duration = ShieldWallDuration();
		Effects.TryCastAnimation(player, "staff_shield", "gpower");
		Vector3 position = player.transform.position;
		// The dome is broadcast and also created locally with the same position, radius, duration
		// and style.
		Network.BroadcastDome(position, radius, duration, DomeStyleGuardian);
		CreateDomeAt(player, position, radius, duration, DomeStyleGuardian);
		int mendRank = TalentSystem.Rank(player, "blw_mendingwall");
		if (mendRank > 0)
		{
			// The heal equals mending rank × Heal(7, level), raised 50% per mend-faith rank. For
			// example, rank 2 with faith rank 1 gives 2 × 1.5 = 3 × Heal(7, level).
			float heal = mendRank * Progression.Heal(7f, level) * (1f + 0.5f * TalentSystem.Rank(player, "blw_mendfaith"));
			Network.BroadcastHeal(position, radius, heal);
			Network.HealLocalPlayer(position, radius, heal);
		}
		Effects.TryPlayAt(position, 4f, "fx_StaffShield_Hit");
	}

	private static void CastGuardianLeap(Player player, int level)
	{
		// The cast only starts the coroutine and returns at once. Damage is applied later, on
		// landing.
		ClassiPlugin.Instance.StartCoroutine(GuardianLeap(player, level));
	}

	private static IEnumerator GuardianLeap(Player player, int level)
	{
		Vector3 dir = AimForward(player);
		// The aim is flattened to the horizontal before normalizing. If the player aims straight
		// up, the normalized vector is zero and the leap goes purely vertical.
		dir.y = 0f;
		dir = dir.normalized;
		// Each leapfar rank adds 10% to the speed. For example, 3 combined ranks gives 11 × 1.3
		// before the longleap Mult.
		float speed = 11f * TalentSystem.Mult(player, "gua_longleap", 1.5f) * (1f + 0.1f * (TalentSystem.Rank(player, "cru_leapfar") + TalentSystem.Rank(player, "wbr_leapfar")));
		float launchEnd = Time.time + 0.25f;
		while (Time.time < launchEnd && player != null && !player.IsDead())
		{
			yield return new WaitForFixedUpdate();
			if (player == null || player.IsDead())
			{
				yield break;
			}
			player.m_body.linearVelocity = dir * speed + Vector3.up * 9f;
			player.m_maxAirAltitude = player.transform.position.y;
		}
		// As with Ragnarok, this pause lets the player get airborne before the loop waits for
		// ground contact. The cap here is 3 s.
		yield return new WaitForSeconds(0.15f);
		float timeout = Time.time + 3f;
		while (Time.time < timeout && player != null && !player.IsDead() && !player.IsOnGround())
		{
			player.m_maxAirAltitude = player.transform.position.y;
			yield return null;
		}
		if (player == null || player.IsDead())
		{
			yield break;
		}
		player.m_maxAirAltitude = player.transform.position.y;
		// The hit count is not used here. The damage delegate recomputes the talent factors for
		// each hit.
		DamageEnemiesAround(player, player.transform.position, 4f, delegate(HitData hit)
		{
			hit.m_damage.m_blunt = LeapDamage(level) * TalentSystem.Mult(player, "gua_heavylanding", 1.4f) * TalentSystem.Mult(player, "vg_executioner", 1.2f);
		}, 80f, "vfx_clubhit");
		Vector3 position = player.transform.position;
		// On landing, offense grants a 10 s buff only with vg_leapfrenzy. Defense grants Rampart
		// in a radius that grows 2 m per rallypoint rank, so rank 2 gives 10 m.
		if (GuardianOffense(player))
		{
			if (TalentSystem.Has(player, "vg_leapfrenzy"))
			{
				PassiveEffects.ApplyTimedEffect(player, "SE_CDV_Inno", 10f);
			}
		}
		else
		{
			float rallyRadius = 6f + 2f * TalentSystem.Rank(player, "blw_rallypoint");
			Network.BroadcastBuff(position, rallyRadius, "SE_CDV_Rampart", RampartDuration());
			Network.BuffLocalPlayer(position, rallyRadius, "SE_CDV_Rampart", RampartDuration());
		}
		Effects.TryPlayAt(position, "vfx_gdking_stomp");
		Effects.TryPlayAt(position, "sfx_gdking_stomp");
	}

	private static void CastIronBulwark(Player player, int level)
	{
		Effects.TryCastAnimation(player, "emote_flex", "flex", "gpower");
		// Fortezza is removed before Baluardo is applied. Living Fortress does the reverse, so
		// these two effects never stay active together through these casts.
		player.GetSEMan().RemoveStatusEffect(StringExtensionMethods.GetStableHashCode("SE_CDV_Fortezza"), true);
		PassiveEffects.ApplyTimedEffect(player, "SE_CDV_Baluardo", BulwarkDuration());
		// The heal needs gua_secondwind. Each shieldheart rank then adds 50% to it.
		if (TalentSystem.Has(player, "gua_secondwind"))
		{
			player.Heal(Progression.Heal(10f, level) * (1f + 0.5f * TalentSystem.Rank(player, "gua_shieldheart")), true);
		}
		Effects.TryPlayAt(player.transform.position, "fx_StaffShield_Hit");
	}

	private static void CastGroundSlam(Player player, int level)
	{
		float radius = StompRadius();
		bool offense = GuardianOffense(player);
		Effects.TryCastAnimation(player, "swing_sledge", "battleaxe_attack0", "gpower");
		Vector3 position = player.transform.position;
		// Offense multiplies the base damage by 1.5 before the talent factors.
		float damage = StompDamage(level) * (offense ? 1.5f : 1f) * TalentSystem.Mult(player, "gua_stonefist", 1.3f) * TalentSystem.Mult(player, "vg_brutality", 1.15f);
		// Stagger grows 50% per combined rank. For example, 2 ranks gives 60 × 2 = 120.
		float stagger = 60f * (1f + 0.5f * (TalentSystem.Rank(player, "gua_slamforce") + TalentSystem.Rank(player, "vg_momentum")));
		int hits = DamageEnemiesAround(player, position, radius, delegate(HitData hit)
		{
			hit.m_damage.m_blunt = damage;
		}, stagger, "vfx_clubhit");
		Effects.TryPlayAt(position, "vfx_gdking_stomp");
		Effects.TryPlayAt(position, "sfx_gdking_stomp");
		if (offense)
		{
			if (TalentSystem.Has(player, "vg_aftershock"))
			{
				// The aftershock gets half of this cast's damage, and it fires at the slam
				// position even if the player has moved.
				ClassiPlugin.Instance.StartCoroutine(Aftershock(player, position, radius, damage / 2f));
			}
			player.Message(MessageHud.MessageType.TopLeft, (hits > 0) ? $"Rupture: {hits} enemies hit ({radius:0} m)" : $"Rupture: no enemies in range ({radius:0} m)");
		}
		else
		{
			// The taunt reaches 4 m farther per tauntslam rank than the damage radius. For
			// example, a radius of 6 with rank 2 gives 14 m.
			float tauntRadius = radius + 4f * TalentSystem.Rank(player, "blw_tauntslam");
			Network.BroadcastTaunt(player, position, tauntRadius);
			Network.TauntOwnedEnemies(player, position, tauntRadius);
			player.Message(MessageHud.MessageType.TopLeft, (hits > 0) ? $"Ground Slam: {hits} enemies hit and taunted" : "Ground Slam: no enemies in range");
		}
	}

	private static void CastShatteringShout(Player player, int level)
	{
		Effects.TryCastAnimation(player, "emote_roar", "roar", "emote_challenge", "gpower");
		// The shout centre is 3 m ahead of the player. Its radius grows 1 m per echoingshout rank.
		Vector3 center = player.transform.position + AimForward(player) * 3f;
		int hits = DamageEnemiesAround(player, center, 6f + TalentSystem.Rank(player, "vg_echoingshout"), delegate(HitData hit)
		{
			hit.m_damage.m_blunt = ShoutDamage(level) * TalentSystem.Mult(player, "vg_shatteringvoice", 1.3f);
		}, 100f, "vfx_clubhit");
		Effects.TryPlayAt(player.transform.position, "sfx_trollfire_roar");
		Effects.TryPlayAt(center, 4f, "fx_eikthyr_stomp");
		player.Message(MessageHud.MessageType.TopLeft, (hits > 0) ? $"Shattering Shout: {hits} enemies broken" : "Shattering Shout: no enemies in range");
	}

	private static void CastShieldStorm(Player player, int level)
	{
		ClassiPlugin.Instance.StartCoroutine(ShieldStorm(player, level));
	}

	private static IEnumerator ShieldStorm(Player player, int level)
	{
		// There are 4 ticks plus one per rank, spaced 0.5 s apart. Rank 2 gives 6 ticks over about
		// 3 s.
		int ticks = 4 + TalentSystem.Rank(player, "vg_longerstorm");
		for (int i = 0; i < ticks; i++)
		{
			if (player == null || player.IsDead())
			{
				break;
			}
			Effects.TryCastAnimation(player, "atgeir_secondary", "sword_secondary", "swing_longsword0", "unarmed_attack0");
			// The position and radius are read again each tick, so the storm follows the player as
			// they move.
			DamageEnemiesAround(player, player.transform.position, 4f + 0.5f * TalentSystem.Rank(player, "vg_stormrider"), delegate(HitData hit)
			{
				hit.m_damage.m_blunt = StormTickDamage(level) * TalentSystem.Mult(player, "vg_stormblades", 1.3f);
			}, 50f, "vfx_clubhit");
			yield return new WaitForSeconds(0.5f);
		}
	}

	private static IEnumerator Aftershock(Player player, Vector3 position, float radius, float damage)
	{
		// Fires once, 1 s after the slam. If the player has died or been destroyed by then,
		// nothing happens.
		yield return new WaitForSeconds(1f);
		if (!(player == null) && !player.IsDead())
		{
			DamageEnemiesAround(player, position, radius, delegate(HitData hit)
			{
				hit.m_damage.m_blunt = damage;
			}, 40f, "vfx_clubhit");
			Effects.TryPlayAt(position, "vfx_gdking_stomp");
		}
	}

	private static void CastLivingFortress(Player player, int level)
	{
		Effects.TryCastAnimation(player, "emote_roar", "roar", "gpower");
		player.GetSEMan().RemoveStatusEffect(StringExtensionMethods.GetStableHashCode("SE_CDV_Baluardo"), true);
		PassiveEffects.ApplyTimedEffect(player, "SE_CDV_Fortezza", FortressDuration());
		// Offense adds the Inno buff for the same duration. Otherwise periodic taunts keep enemies
		// on the player.
		if (GuardianOffense(player))
		{
			PassiveEffects.ApplyTimedEffect(player, "SE_CDV_Inno", FortressDuration());
		}
		else
		{
			ClassiPlugin.Instance.StartCoroutine(FortressTauntPulses(player));
		}
		Effects.TryPlayAt(player.transform.position, "fx_StaffShield_Hit");
	}

	private static IEnumerator FortressTauntPulses(Player player)
	{
		// Pulses come every 3 s and are rounded down. For example, a 10 s duration gives 3 pulses
		// at 0, 3 and 6 s.
		int pulses = Mathf.FloorToInt(FortressDuration() / 3f);
		for (int i = 0; i < pulses; i++)
		{
			if (player == null || player.IsDead())
			{
				break;
			}
			// Each pulse taunts in 10 m around the player's current position, not where the cast
			// began.
			Vector3 position = player.transform.position;
			Network.BroadcastTaunt(player, position, 10f);
			Network.TauntOwnedEnemies(player, position, 10f);
			yield return new WaitForSeconds(3f);
		}
	}

	private static void CastThornplate(Player player, int level)
	{
		Effects.TryCastAnimation(player, "staff_shield", "gpower");
		PassiveEffects.ApplyTimedEffect(player, "SE_CDV_Spuntoni", ThornplateDuration());
		Effects.TryPlayAt(player.transform.position, "fx_StaffShield_Hit");
	}

	private static void CastEarthbreaker(Player player, int level)
	{
		Effects.TryCastAnimation(player, "swing_sledge", "battleaxe_attack0", "gpower");
		float radius = EarthbreakerRadius();
		float stagger = (TalentSystem.Has(player, "cru_earthstun") ? 220 : 80);
		int hits = DamageEnemiesAround(player, player.transform.position, radius, delegate(HitData hit)
		{
			hit.m_damage.m_blunt = EarthbreakerDamage(level) * TalentSystem.Mult(player, "cru_earthforce", 1.4f);
		}, stagger, "fx_crystal_break", "vfx_HitSparks");
		// The effect scale follows the radius, with 8 m as scale 1.
		Effects.TryPlayAtScaled(player.transform.position, radius / 8f, 6f, "fx_eikthyr_stomp");
		Effects.TryPlayAt(player.transform.position, "sfx_gdking_stomp");
		player.Message(MessageHud.MessageType.TopLeft, (hits > 0) ? $"Earthbreaker: {hits} foes crushed" : "Earthbreaker!");
	}

	private static void CastBlessingOfLight(Player player, int level)
	{
		Effects.TryCastAnimation(player, "emote_cheer", "gpower");
		Vector3 position = player.transform.position;
		float radius = HolyRadius();
		float duration = HolyBuffDuration();
		Network.BroadcastBuff(position, radius, "SE_CDV_Blessing", duration);
		Network.BuffLocalPlayer(position, radius, "SE_CDV_Blessing", duration);
		// Rampart uses the same radius and duration as the Blessing.
		Network.BroadcastBuff(position, radius, "SE_CDV_Rampart", duration);
		Network.BuffLocalPlayer(position, radius, "SE_CDV_Rampart", duration);
		// The heal needs either of two talents, and it also scales by the player's HealMult.
		if (TalentSystem.Has(player, "tmp_capstone") || TalentSystem.Has(player, "pal_notable"))
		{
			float heal = Progression.Heal(15f, level) * TalentSystem.HealMult(player);
			Network.BroadcastHeal(position, radius, heal);
			Network.HealLocalPlayer(position, radius, heal);
		}
		Effects.TryPlayAt(position, "vfx_Potion_stamina_medium", "sfx_offering");
	}

	private static void CastConsecration(Player player, int level)
	{
		Effects.TryCastAnimation(player, "gpower", "staff_summon");
		Vector3 position = player.transform.position;
		float radius = HolyGroundRadius();
		float duration = HolyGroundDuration();
		// Sub-spec 1 turns the ground into one-second damage pulses. Any other sub-spec makes a
		// healing SanctuaryZone, both locally and over the network.
		if (BranchSystem.GetSubSpec(player) == 1)
		{
			ClassiPlugin.Instance.StartCoroutine(HolyGroundPulses(player, position, level, radius, duration));
			Effects.TryPlayAtScaled(position, radius / 6f, duration, "fx_eikthyr_stomp");
		}
		else
		{
			int heal = AdjConsecrationHeal(level);
			SanctuaryZone.CreateAt(position, radius, duration, heal);
			Network.BroadcastGround(position, radius, duration, heal);
		}
		Effects.TryPlayAt(position, "sfx_offering");
	}

	private static IEnumerator HolyGroundPulses(Player player, Vector3 center, int level, float radius, float duration)
	{
		// Pulses are rounded down from the duration. For example, 10.5 s gives 10 pulses. The
		// centre stays at the cast position, and the zero stagger means the pulses damage without
		// pushing.
		int pulses = Mathf.FloorToInt(duration);
		for (int i = 0; i < pulses; i++)
		{
			if (player == null || player.IsDead())
			{
				break;
			}
			DamageEnemiesAround(player, center, radius, delegate(HitData hit)
			{
				hit.m_damage.m_spirit = Progression.Dmg(6f, level) * TalentSystem.Mult(player, "lbr_consforce", 1.5f);
			}, 0f, "vfx_HitSparks");
			yield return new WaitForSeconds(1f);
		}
	}

	private static void CastLayOnHands(Player player, int level)
	{
		Effects.TryCastAnimation(player, "emote_cheer", "gpower");
		Vector3 position = player.transform.position;
		float radius = HolyRadius();
		int heal = AdjLayOnHandsHeal(level);
		Network.BroadcastHeal(position, radius, heal);
		Network.HealLocalPlayer(position, radius, heal);
		Effects.TryPlayAt(position, "vfx_Potion_health_medium", "sfx_offering");
	}

	private static void CastDivineShield(Player player, int level)
	{
		Effects.TryCastAnimation(player, "staff_shield", "gpower");
		Vector3 position = player.transform.position;
		float radius = HolyRadius();
		float duration = DivineShieldDuration();
		Network.BroadcastBuff(position, radius, "SE_CDV_Rampart", duration);
		Network.BuffLocalPlayer(position, radius, "SE_CDV_Rampart", duration);
		Effects.TryPlayAt(position, "fx_StaffShield_Hit", "sfx_offering");
	}

	private static void CastBeaconOfLight(Player player, int level)
	{
		Effects.TryCastAnimation(player, "emote_cheer", "gpower");
		Vector3 position = player.transform.position;
		float radius = HolyRadius();
		// The Beacon heals at once and also applies a Rigenerazione buff to the same area.
		int heal = AdjBeaconHeal(level);
		Network.BroadcastHeal(position, radius, heal);
		Network.HealLocalPlayer(position, radius, heal);
		Network.BroadcastBuff(position, radius, "SE_CDV_Rigenerazione", BeaconDuration());
		Network.BuffLocalPlayer(position, radius, "SE_CDV_Rigenerazione", BeaconDuration());
		Effects.TryPlayAt(position, "vfx_Potion_health_medium", "fx_summon_start");
		Effects.TryPlayAt(position, "sfx_offering");
	}

	private static void CastSmite(Player player, int level)
	{
		Effects.TryCastAnimation(player, "staff_lightningshot", "gpower");
		// The hit data is fully built, including the attacker, before LaunchProjectile receives
		// it.
		HitData hit = new HitData();
		hit.m_damage.m_spirit = SmiteDamage(level) * TalentSystem.Mult(player, "lbr_smiteforce", 1.4f);
		hit.m_pushForce = 25f;
		hit.SetAttacker(player);
		GameObject projectile = LaunchProjectile(player, "staff_lightning_projectile", AimDirection(player), 38f, hit);
		// The glow is added only when a projectile was actually created.
		if (projectile != null)
		{
			AddProjectileGlow(projectile, new Color(1f, 0.95f, 0.6f));
		}
	}

	private static void CastHolyNova(Player player, int level)
	{
		Effects.TryCastAnimation(player, "gpower", "staff_summon");
		float radius = HolyNovaRadius();
		// The capstone doubles the waves. Both waves run in the same frame, one right after the
		// other.
		int waves = (TalentSystem.Has(player, "lbr_capstone") ? 2 : 1);
		int hits = 0;
		for (int i = 0; i < waves; i++)
		{
			// Hits are summed over the waves, so one enemy struck by both counts twice in the
			// message.
			hits += DamageEnemiesAround(player, player.transform.position, radius, delegate(HitData hit)
			{
				hit.m_damage.m_spirit = HolyNovaDamage(level) * TalentSystem.Mult(player, "lbr_novaforce", 1.5f);
			}, 30f, "vfx_HitSparks", "fx_StaffShield_Hit");
		}
		Effects.TryPlayAtScaled(player.transform.position, radius / 6f, 8f, "vfx_lightningstaff_fire");
		player.Message(MessageHud.MessageType.TopLeft, (hits > 0) ? $"Holy Nova: {hits} foes smitten" : "Holy Nova!");
	}

	private static void CastWrathOfLight(Player player, int level)
	{
		Effects.TryCastAnimation(player, "gpower", "staff_summon");
		float radius = WrathRadius();
		int hits = DamageEnemiesAround(player, player.transform.position, radius, delegate(HitData hit)
		{
			hit.m_damage.m_spirit = WrathDamage(level) * TalentSystem.Mult(player, "lbr_wrathforce", 1.4f);
		}, 60f, "fx_fader_meteor_hit", "vfx_HitSparks");
		// The self-heal equals Heal(6, level) per enemy hit, and it needs the talent plus at least
		// one hit.
		if (TalentSystem.Has(player, "lbr_wrathheal") && hits > 0)
		{
			player.Heal(Progression.Heal(6f, level) * hits, true);
		}
		Effects.TryPlayAtScaled(player.transform.position, radius / 8f, 8f, "fx_eikthyr_stomp");
		Effects.TryPlayAt(player.transform.position, "sfx_thunder");
		player.Message(MessageHud.MessageType.TopLeft, (hits > 0) ? $"Wrath of Light: {hits} foes judged" : "Wrath of Light!");
	}

	private static void CastGjallarhorn(Player player, int level)
	{
		Effects.TryCastAnimation(player, "gpower", "emote_challenge");
		float radius = HornRadius();
		Vector3 position = player.transform.position;
		// Offense raises the damage by 1.5. The spirit part below is half the blunt part.
		float damage = HornDamage(level) * (GuardianOffense(player) ? 1.5f : 1f) * TalentSystem.Mult(player, "gua_hornbreaker", 1.4f);
		// Either hornstun talent raises the stagger from 200 to 400.
		float stagger = (TalentSystem.Has(player, "wrd_hornstun") || TalentSystem.Has(player, "wbr_hornstun") ? 400 : 200);
		int hits = DamageEnemiesAround(player, position, radius, delegate(HitData hit)
		{
			hit.m_damage.m_blunt = damage;
			hit.m_damage.m_spirit = damage / 2f;
		}, stagger, "vfx_clubhit");
		if (!GuardianOffense(player))
		{
			// In defense, Rampart lasts 15 s plus 5 s per hornbrothers rank. At rank 2 that is 25
			// s.
			float duration = 15f + 5f * TalentSystem.Rank(player, "blw_hornbrothers");
			Network.BroadcastBuff(position, radius, "SE_CDV_Rampart", duration);
			Network.BuffLocalPlayer(position, radius, "SE_CDV_Rampart", duration);
		}
		Effects.TryPlayAtScaled(position, radius / 6f, 4f, "fx_eikthyr_stomp");
		Effects.TryPlayAt(position, "sfx_thunder");
		player.Message(MessageHud.MessageType.TopLeft, (hits > 0) ? $"GJALLARHORN! {hits} enemies blasted away" : "GJALLARHORN!");
	}

	private static void CastRegrowth(Player player, int level)
	{
		Effects.TryCastAnimation(player, "gpower", "staff_summon");
		float radius = BlessingRadius();
		int heal = AdjRegrowthHeal(level);
		Vector3 position = player.transform.position;
		Network.BroadcastHeal(position, radius, heal);
		Network.HealLocalPlayer(position, radius, heal);
		if (GuardianOffense(player))
		{
			// In offense, the heal is followed by pierce damage in a fixed 5 m radius around the
			// player. A message appears only if something was hit.
			int hits = DamageEnemiesAround(player, position, 5f, delegate(HitData hit)
			{
				hit.m_damage.m_pierce = ThornSapDamage(level);
			}, 30f, "vfx_bush_destroyed", "vfx_HitSparks");
			if (hits > 0)
			{
				player.Message(MessageHud.MessageType.TopLeft, Loc.F("ui.cast.thornsap.hit", "Thorn Sap: {0} enemies lashed", hits));
			}
		}
		Effects.TryPlayAt(position, "vfx_Potion_health_medium");
		Effects.TryPlayAt(position, "sfx_offering");
	}

	private static void CastThornBurst(Player player, int level)
	{
		Effects.TryCastAnimation(player, "staff_fireball1", "gpower");
		Vector3 center = player.transform.position + AimForward(player) * 3f;
		int hits = DamageEnemiesAround(player, center, 4f, delegate(HitData hit)
		{
			hit.m_damage.m_pierce = ThornDamage(level) * TalentSystem.Mult(player, "dru_sharpthorns", 1.3f) * TalentSystem.Mult(player, "tw_venomtip", 1.2f);
		}, 60f, "vfx_HitSparks");
		Effects.TryPlayAt(center, 5f, "vfx_bush_destroyed", "vfx_HitSparks");
		player.Message(MessageHud.MessageType.TopLeft, (hits > 0) ? $"Thorn Burst: {hits} enemies pierced" : "Thorn Burst: no enemies in range");
	}

	private static void CastForestBlessing(Player player, int level)
	{
		Effects.TryCastAnimation(player, "emote_cheer", "gpower");
		float radius = BlessingRadius();
		Vector3 position = player.transform.position;
		Network.BroadcastBuff(position, radius, "SE_CDV_Inno", ForestBlessingDuration());
		Network.BuffLocalPlayer(position, radius, "SE_CDV_Inno", ForestBlessingDuration());
		Effects.TryPlayAt(position, "vfx_Potion_stamina_medium");
		Effects.TryPlayAt(position, "sfx_offering");
	}

	private static void CastHealingBloom(Player player, int level)
	{
		Effects.TryCastAnimation(player, "staff_summon", "gpower");
		// The bloom is placed 3 m ahead of the player, and both branches use the same centre,
		// radius and duration.
		Vector3 center = player.transform.position + AimForward(player) * 3f;
		float radius = BloomRadius();
		float duration = BloomDuration();
		if (GuardianOffense(player))
		{
			int poison = AdjBloomPoison(level);
			// The extra StylePoison argument marks the ground as a poison zone. The heal branch
			// leaves it out, so it creates a healing zone.
			Network.BroadcastGround(center, radius, duration, poison, SanctuaryZone.StylePoison);
			SanctuaryZone.CreateAt(center, radius, duration, poison, SanctuaryZone.StylePoison);
		}
		else
		{
			// In defense, a healing zone is both broadcast and created locally.
			int heal = AdjBloomHeal(level);
			Network.BroadcastGround(center, radius, duration, heal);
			SanctuaryZone.CreateAt(center, radius, duration, heal);
		}
		Effects.TryPlayAt(center, "vfx_offering");
		Effects.TryPlayAt(center, "sfx_offering");
	}
}
