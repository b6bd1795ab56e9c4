/*
 * Checks the plug-in's passive status effects, its crafted class items, the Eitr reserve, the cast
 * rules tied to class and equipment, and the class marks on tooltips and icons. BeClass writes
 * class, level, branch and calling straight into the shared player's custom data, and Wield and
 * Drop equip and remove a single item, so each test builds just the state it needs. Several tests
 * then wait 1.1 s so the plug-in's refresh has run before asserting. When the test assembly loads,
 * a module initializer writes a small PNG into an icons folder next to the plug-in DLL; the icon
 * test expects it to be used for the claws and deletes it at the end.
 */
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace ObleDor.Tests
{
    [Collection("Plug-in")]
    public class PassiveItemTests : PluginTest
    {
        readonly Player _player = Boot.Instance.Player;

        /// <summary>
        /// The file sits in an icons folder beside the plug-in's assembly.
        /// </summary>
        static string IconPath => Path.Combine(Path.GetDirectoryName(typeof(ClassiPlugin).Assembly.Location), "icons", "WotG_Druid_ThornboundClaws.png");

        /// <summary>A player's own icon for the claws, dropped next to the DLL before the game starts: a 40×40 PNG header.</summary>
        [ModuleInitializer]
        internal static void PlaceCustomIcon()
        {
            // ModuleInitializer makes this run once, when the test assembly loads, ahead of every
            // test.
            Directory.CreateDirectory(Path.GetDirectoryName(IconPath));
            byte[] png = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 40, 0, 0, 0, 40, 8, 6, 0, 0, 0, 0, 0, 0, 0 };
            File.WriteAllBytes(IconPath, png);
        }

        /// <summary>
        /// Talents are reset, and the level is set by writing its XP threshold directly. A branch
        /// or sub of -1 removes that key. For example, BeClass(Mage) gives a level-10 Mage with no
        /// branch.
        /// </summary>
        void BeClass(PlayerClass cls, int branch = -1, int sub = -1, int level = 10)
        {
            ClassSystem.SetClass(_player, cls);
            TalentSystem.ResetTalents(_player);
            var data = _player.m_customData;
            data["cdv_xp"] = ClassSystem.XpThreshold(level).ToString();
            if (branch >= 0) data[BranchSystem.KeyBranch] = branch.ToString(); else data.Remove(BranchSystem.KeyBranch);
            if (sub >= 0) data[BranchSystem.KeySubSpec] = sub.ToString(); else data.Remove(BranchSystem.KeySubSpec);
        }

        ItemDrop.ItemData Wield(string prefab)
        {
            // Unequips first, so at most this one item is wielded. A null prefab leaves the player
            // bare-handed and returns null.
            _player.UnequipAllItems();
            if (prefab == null) return null;
            ItemDrop.ItemData item = _player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(prefab), 1);
            _player.EquipItem(item);
            return item;
        }

        void Drop(ItemDrop.ItemData item)
        {
            _player.UnequipAllItems();
            // Null is accepted, so the result of Wield(null) can be passed straight in.
            if (item != null) _player.GetInventory().RemoveItem(item);
        }

        /// <summary>
        /// The prefab's shared item data, which recipe lookup, tooltip and icon checks all use.
        /// </summary>
        static ItemDrop.ItemData Shared(string prefab) => ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData;
        static Recipe RecipeOf(string prefab) => ObjectDB.instance.GetRecipe(Shared(prefab));
        static string Hex(Color c) => ColorUtility.ToHtmlStringRGB(c);

        // ---- 1. status effects ----

        [Fact]
        public void ClassPassiveIsKeptOnThePlayerAndSwappedWithTheClass()
        {
            BeClass(PlayerClass.Berserker);
            SEMan seman = _player.GetSEMan();
            seman.RemoveAllStatusEffects();
            Boot.Seconds(1.1f);
            Assert.True(seman.HaveStatusEffect(PassiveEffects.BerserkerName));
            // At level 10 the Berserker effect raises max carry weight by 1.5 × 10 = 15 over the
            // base.
            Assert.Equal(_player.m_maxCarryWeight + 1.5f * 10, _player.GetMaxCarryWeight(), 3);

            BeClass(PlayerClass.Einherjar);
            Boot.Seconds(1.1f);
            Assert.False(seman.HaveStatusEffect(PassiveEffects.BerserkerName));
            Assert.True(seman.HaveStatusEffect(PassiveEffects.EinherjarName));
            // The Einherjar effect adds no carry weight. Jump stamina is scaled by 1 − 0.005 × 10,
            // so a level-10 jump costs 95% of m_jumpStaminaUsage.
            Assert.Equal(_player.m_maxCarryWeight, _player.GetMaxCarryWeight(), 3);
            _player.AddStamina(100f);
            float before = _player.GetStamina();
            Assert.True(_player.Jump());
            Assert.Equal(_player.m_jumpStaminaUsage * (1f - 0.005f * 10), before - _player.GetStamina(), 3);
        }

        [Fact]
        public void TimedBuffHardensArmorUntilItsTimeRunsOut()
        {
            BeClass(PlayerClass.None);
            _player.UnequipAllItems();
            float Taken()
            {
                _player.Heal(1000f);
                float before = _player.GetHealth();
                HitData hit = new HitData();
                hit.m_damage.m_blunt = 20f;
                _player.Damage(hit);
                return before - _player.GetHealth();
            }
            PassiveEffects.ApplyTimedEffect(_player, PassiveEffects.RuneShieldName, 2f);
            // The expected damage is 20² / (4 × armor), with armor 100 + 2 × 10 = 120, which is
            // about 0.83 of the 20 blunt.
            Assert.Equal(20f * 20f / (4f * (100f + 2f * 10)), Taken(), 3);
            // 2.2 s outlasts the 2 s buff. After that, with nothing equipped, the whole 20 gets
            // through.
            Boot.Seconds(2.2f);
            Assert.False(_player.GetSEMan().HaveStatusEffect(PassiveEffects.RuneShieldName));
            Assert.Equal(20f, Taken(), 3);
        }

        [Fact]
        public void ThornplateStrikesBackAtTheAttackerOnlyWhileItLasts()
        {
            BeClass(PlayerClass.None);
            _player.UnequipAllItems();
            _player.Heal(1000f);
            Character troll = Object.Instantiate(ZNetScene.instance.GetPrefab("Troll"), _player.transform.position + new Vector3(1.5f, 0f, 0f), Quaternion.identity).GetComponent<Character>();
            // The player's own hit sets a baseline. With Thornplate active, the troll must lose
            // more health within half a second.
            Assert.True(_player.Attack(troll));
            float afterOwnHit = troll.GetHealth();
            PassiveEffects.ApplyTimedEffect(_player, PassiveEffects.ThornplateName);
            Boot.Seconds(0.5f);
            float afterSpike = troll.GetHealth();
            Assert.True(afterSpike < afterOwnHit);
            // Once the effect is removed, the troll keeps hitting the player for 2.2 s but must
            // take no further damage.
            _player.GetSEMan().RemoveStatusEffect(PassiveEffects.ThornplateName.GetStableHashCode());
            Boot.Seconds(2.2f);
            Assert.True(_player.GetHealth() < _player.GetMaxHealth());
            Assert.Equal(afterSpike, troll.GetHealth());
            Object.Destroy(troll.gameObject);
            // A frame lets the destroyed troll be removed before the next test.
            Boot.Frames(1);
        }

        [Fact]
        public void EffectLabelsFollowTheLanguageSetting()
        {
            // An Italian language file is written in the plug-in's language folder. Any existing
            // file is kept and restored in finally.
            string file = Path.Combine(Loc.FolderPath(), Loc.FileNameFor(ModLanguage.Italian));
            string kept = File.Exists(file) ? File.ReadAllText(file) : null;
            ModLanguage language = ClassiPlugin.Language.Value;
            Directory.CreateDirectory(Loc.FolderPath());
            // Only the name key is translated, so the tooltip must stay in English while the name
            // changes.
            File.WriteAllText(file, "{ \"se.SE_CDV_Scudo.name\": \"Scudo di rune\" }");
            StatusEffect template = ObjectDB.instance.GetStatusEffect(PassiveEffects.RuneShieldName.GetStableHashCode());
            try
            {
                ClassiPlugin.Language.Value = ModLanguage.Italian;
                // Switching the setting must relabel the registered template at once.
                Assert.Equal("Scudo di rune", template.m_name);
                Assert.Equal("A barrier of runes hardens your defense.", template.m_tooltip);
            }
            finally
            {
                if (kept == null) File.Delete(file); else File.WriteAllText(file, kept);
                ClassiPlugin.Language.Value = language;
            }
            // After the original language is restored, the name must read Rune Shield again.
            Assert.Equal("Rune Shield", template.m_name);
        }

        // ---- 2. magic items ----

        [Fact]
        public void MagicItemsAreInObjectDbWithStatsClassTagAndRecipe()
        {
            GameObject[] items = ObjectDB.instance.m_items.Where(i => i.name.StartsWith("WotG_")).ToArray();
            // The item count must be 15 + 5 + 5 + 5 + 5 = 35.
            Assert.Equal(15 + 5 + 5 + 5 + 5, items.Length);
            string[] stations = { "$piece_piece_workbench", "$piece_forge", "$piece_piece_cauldron" };
            // Each item must be crafted at one of the three stations from at least two resources,
            // none of them null.
            foreach (GameObject item in items)
            {
                Recipe recipe = RecipeOf(item.name);
                Assert.Contains(recipe.m_craftingStation.m_name, stations);
                Assert.True(recipe.m_resources.Length >= 2 && recipe.m_resources.All(r => r.m_resItem != null), item.name);
            }

            // Spot checks one staff, food, set of claws, crossbow and bolts.
            ItemDrop.ItemData staff = Shared("WotG_FrostglassStaff");
            Assert.Equal(45f, staff.m_shared.m_damages.m_fire);
            Assert.Equal(14f, staff.m_shared.m_attack.m_attackEitr);
            Assert.StartsWith(ClassEquipment.Tag(PlayerClass.Mage, "catalyst"), staff.m_shared.m_description);
            // The description must start with the Mage catalyst tag and end with the Eitr line.
            Assert.EndsWith("Grants +25 Eitr while wielded.", staff.m_shared.m_description);
            Assert.Equal(("$piece_forge", 3), (RecipeOf("WotG_FrostglassStaff").m_craftingStation.m_name, RecipeOf("WotG_FrostglassStaff").m_minStationLevel));
            Assert.Equal(25f, Shared("WotG_SeersJam").m_shared.m_foodEitr);
            Assert.Equal("$piece_piece_cauldron", RecipeOf("WotG_SeersJam").m_craftingStation.m_name);
            ItemDrop.ItemData claws = Shared("WotG_Druid_FrostfangClaws");
            Assert.Equal((Skills.SkillType.Unarmed, 32f, 10f), (claws.m_shared.m_skillType, claws.m_shared.m_damages.m_blunt, claws.m_shared.m_damages.m_frost));
            Assert.StartsWith(ClassEquipment.Tag(PlayerClass.Druid, "claws"), claws.m_shared.m_description);
            ItemDrop.ItemData crossbow = Shared("WotG_Ranger_Froststring");
            Assert.Equal((Skills.SkillType.Crossbows, 51f), (crossbow.m_shared.m_skillType, crossbow.m_shared.m_damages.m_pierce));
            Assert.Equal(4, RecipeOf("WotG_Ranger_Froststring").m_resources.Length);
            ItemDrop.ItemData bolts = Shared("WotG_Ranger_FroststringBolt");
            Assert.Equal(("Froststring Bolts", 23f, 100), (bolts.m_shared.m_name, bolts.m_shared.m_damages.m_pierce, bolts.m_shared.m_maxStackSize));
            // One bolt recipe yields 20 bolts.
            Assert.Equal(20, RecipeOf("WotG_Ranger_FroststringBolt").m_amount);
        }

        // ---- 3. Eitr reserve ----

        [Fact]
        public void MageEitrPoolGrowsWithLevelWieldedStaffAndFood()
        {
            BeClass(PlayerClass.Mage);
            ItemDrop.ItemData staff = Wield("WotG_FrostglassStaff");
            Boot.Seconds(1.1f);
            // 25 + 10 + 25 = 60 for the level-10 Mage wielding the staff. The jam adds 25 more for
            // 85. Dropping the staff takes away only the staff's share, which leaves 60.
            Assert.Equal(25f + 10f + 25f, _player.GetMaxEitr(), 3);
            ItemDrop.ItemData jam = _player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("WotG_SeersJam"), 1);
            try
            {
                Assert.True(_player.EatFood(jam));
                Assert.Equal(25f + 10f + 25f + 25f, _player.GetMaxEitr(), 3);
                Drop(staff);
                Boot.Seconds(1.1f);
                Assert.Equal(25f + 10f + 25f, _player.GetMaxEitr(), 3);
            }
            finally
            {
                // Clearing m_foods takes away the jam's Eitr, so later tests see no food bonus.
                _player.m_foods.Clear();
                _player.GetInventory().RemoveItem(jam);
            }
        }

        /// <summary>
        /// Rows: a Druid on branch 1 wielding the crook gets 15 + 0.6 × 10 + 20 = 41. A Druid on
        /// branch 0 and a classless player get no reserve.
        /// </summary>
        [Theory]
        [InlineData(PlayerClass.Druid, 1, "WotG_RootboundCrook", 15f + 0.6f * 10 + 20f)]
        [InlineData(PlayerClass.Druid, 0, "WotG_SunrootStaff", 0f)]
        [InlineData(PlayerClass.None, -1, "WotG_EmberwoodWand", 0f)]
        public void EitrReserveFollowsClassAndCalling(PlayerClass cls, int branch, string staff, float expected)
        {
            BeClass(cls, branch);
            ItemDrop.ItemData item = Wield(staff);
            Boot.Seconds(1.1f);
            Assert.Equal(expected, _player.GetMaxEitr(), 3);
            Drop(item);
        }

        /// <summary>
        /// Rows give the class, branch, sub, what is wielded, the spell (null means the first one),
        /// whether Class mode and Branch mode allow it, and the reason expected when Branch mode
        /// refuses.
        /// </summary>
        [Theory]
        [InlineData(PlayerClass.Berserker, 0, -1, "SwordIron", null, true, false, "Requires a two-handed melee weapon")]
        [InlineData(PlayerClass.Ranger, 0, 1, "WotG_Ranger_Flintlock", null, true, true, "")]
        [InlineData(PlayerClass.Mage, -1, -1, "WotG_LivingSprout", null, false, false, "Requires a Mage staff or arcane focus")]
        [InlineData(PlayerClass.Druid, 0, 0, null, "Savage Pounce", false, false, "Requires Wolf Form")]
        public void CastEquipmentRuleFollowsTheRestrictionMode(PlayerClass cls, int branch, int sub, string wielded, string spellName, bool classOk, bool branchOk, string requirement)
        {
            BeClass(cls, branch, sub);
            ItemDrop.ItemData item = Wield(wielded);
            // The preview spells of callings 0 and 1 are merged so the named spell can be found.
            // Math.Max turns a branch of -1 into 0.
            SpellDef[] spells = Abilities.GetPreviewSpells(cls, System.Math.Max(branch, 0), 0).Concat(Abilities.GetPreviewSpells(cls, System.Math.Max(branch, 0), 1)).ToArray();
            SpellDef spell = spellName == null ? spells[0] : spells.First(s => s.RawName == spellName);
            EquipmentRestrictionMode kept = ClassiPlugin.EquipmentRestrictions.Value;
            try
            {
                // With restrictions off, every row must be allowed.
                ClassiPlugin.EquipmentRestrictions.Value = EquipmentRestrictionMode.Off;
                Assert.True(MagicProgression.CanCastWithEquipment(_player, spell, out string none));
                Assert.Equal("", none);
                ClassiPlugin.EquipmentRestrictions.Value = EquipmentRestrictionMode.Class;
                Assert.Equal(classOk, MagicProgression.CanCastWithEquipment(_player, spell, out _));
                ClassiPlugin.EquipmentRestrictions.Value = EquipmentRestrictionMode.Branch;
                Assert.Equal(branchOk, MagicProgression.CanCastWithEquipment(_player, spell, out string need));
                // The reason is only compared when Branch mode refuses.
                if (!branchOk) Assert.Equal(requirement, need);
            }
            finally
            {
                ClassiPlugin.EquipmentRestrictions.Value = kept;
                Drop(item);
            }
        }

        // ---- 4. equipment marks and tooltips ----

        [Fact]
        public void TooltipsTellTheClassAndIconsCarryTheClassColours()
        {
            BeClass(PlayerClass.Mage);
            InventoryGui gui = InventoryGui.instance;
            // Hovering an iron sword as a Mage must name both weapon classes in their colours and
            // add the Mage's cast requirement.
            gui.OnHoverItem(Shared("SwordIron"));
            Assert.Contains("Way of the Gods - <color=#" + Hex(ClassEquipment.ColorOf(PlayerClass.Berserker)) + ">Berserker</color> / <color=#" + Hex(ClassEquipment.ColorOf(PlayerClass.Einherjar)) + ">Einherjar</color> weapon", gui.m_tooltip);
            Assert.Contains("Requires a Mage staff or arcane focus to cast", gui.m_tooltip);
            gui.OnHoverItem(Shared("StaffFireball"));
            Assert.Contains("Channels your Mage abilities", gui.m_tooltip);

            // Waits 1.5 s before the icon marks are read.
            Boot.Seconds(1.5f);
            Texture2D sword = Shared("SwordIron").GetIcon().texture;
            // GetPixel counts y from the bottom. Row height − 2 lies near the top edge and must
            // carry the Berserker colour; row 1, near the bottom, must carry the Einherjar colour.
            Assert.Equal(Hex(ClassEquipment.ColorOf(PlayerClass.Berserker)), Hex(sword.GetPixel(1, sword.height - 2)));
            Assert.Equal(Hex(ClassEquipment.ColorOf(PlayerClass.Einherjar)), Hex(sword.GetPixel(1, 1)));
            Texture2D claws = Shared("WotG_Druid_ThornboundClaws").GetIcon().texture;
            // The claws must use the 40-pixel custom icon, coloured at its left edge. The talons,
            // with no custom file, keep a 128-wide icon.
            Assert.Equal(40, claws.width);
            Assert.Equal(Hex(ClassEquipment.ColorOf(PlayerClass.Druid)), Hex(claws.GetPixel(1, 20)));
            Assert.Equal(128, Shared("WotG_Druid_GreydwarfTalons").GetIcon().texture.width);
            // Removes the custom icon so it doesn't stay next to the DLL.
            File.Delete(IconPath);
        }
    }
}
