/*
 * Builds one shared game session for all tests and gives them helpers to drive it. Boot.Instance
 * is created on first use: it points the config path at a fresh temporary folder, collects debug
 * log lines, loads the plug-ins through the Chainloader, starts the world, spawns the player and
 * runs one frame. Frames and Seconds advance the engine at a fixed 1/30 s step. Each PluginTest
 * calls Reset from its constructor, then finds buttons, texts and sprites among the active
 * children of GUIManager.CustomGUIFront. Every class in the "Plug-in" collection shares this one
 * player, and xUnit runs tests of one collection one after another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ObleDor.Tests
{
    /// <summary>Loads the plug-in once per test run the way the loader does, starts the world and spawns the player.</summary>
    public sealed class Boot
    {
        public static readonly Boot Instance = new Boot();
        public readonly List<string> Log = new List<string>();
        /// <summary>
        /// The folder name carries a new GUID, so each test run starts with no config file from an
        /// earlier run.
        /// </summary>
        public readonly string ConfigDir = Path.Combine(Path.GetTempPath(), "obledor-tests-" + Guid.NewGuid().ToString("N"));
        public readonly Player Player;

        Boot()
        {
            // This is set before LoadAll, so the loaded plug-in's config is written under
            // ConfigDir, where ConfigFile looks.
            Paths.ConfigPath = ConfigDir;
            // Lines are added under a lock on Log, so a reader should also lock Log.
            Debug.Logged += line => { lock (Log) Log.Add(line); };
            Chainloader.LoadAll(typeof(Jotunn.Main).Assembly, typeof(ClassiPlugin).Assembly);
            World.Start();
            Player = World.SpawnPlayer(Vector3.zero);
            Frames(1);
        }

        public string ConfigFile => Path.Combine(ConfigDir, ClassiPlugin.PluginGuid + ".cfg");

        public static void Frames(int n) { for (int i = 0; i < n; i++) EngineLoop.Frame(1f / 30f); }
        /// <summary>
        /// Rounds up to whole frames: 1 s gives 30 frames, and 0.05 s gives ceil(1.5) = 2 frames.
        /// </summary>
        public static void Seconds(float s) => Frames((int)Math.Ceiling(s * 30f));
        /// <summary>
        /// One frame runs after the press, so the keys are seen during that frame's update.
        /// </summary>
        public static void Press(params KeyCode[] keys) { Input.Press(keys); Frames(1); }
        public List<string> Messages => MessageHud.instance.Shown;

        /// <summary>A fresh character at the origin: no class, panel, form, hall, equipment, food, effects or other creatures.</summary>
        public static void Reset()
        {
            Player p = Instance.Player;
            // The panels, the hall and the trial are ended first, before the class and the custom
            // data are cleared below.
            if (TalentGUI.IsOpen) TalentGUI.Close();
            if (ClassGUI.IsOpen) ClassGUI.Close();
            if (TrainingHall.IsActive) TrainingHall.AbortForLogout(p);
            if (ClassTrialSystem.IsActive) ClassTrialSystem.AbortForLogout(p);
            ShapeshiftSystem.ExitForm(p, silent: true);
            ClassSystem.SetClass(p, PlayerClass.None);
            p.m_customData.Clear();
            Abilities.ClearCooldowns();
            // The creatures are copied with ToList before any is destroyed, so the loop does not
            // run over the collection it changes.
            foreach (Character c in Character.GetAllCharacters().Where(c => c != p).ToList()) UnityEngine.Object.Destroy(c.gameObject);
            p.UnequipAllItems();
            p.GetInventory().RemoveAll();
            p.m_foods.Clear();
            p.GetSEMan().RemoveAllStatusEffects();
            p.transform.position = Vector3.zero;
            p.m_body.velocity = Vector3.zero;
            ZInput.GamepadActive = false;
            Frames(1);
            // Health and stamina are refilled only after a frame, so the maxima are read with the
            // food and effects already cleared.
            p.SetHealth(p.GetMaxHealth());
            p.AddStamina(p.GetMaxStamina());
        }
    }

    /// <summary>Each test starts from <see cref="Boot.Reset"/>; the panels are driven through their buttons as the host's click does.</summary>
    [Collection("Plug-in")]
    public abstract class PluginTest
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test that derives from this class
        /// starts from Reset.
        /// </summary>
        protected PluginTest() { Boot.Reset(); }

        /// <summary>
        /// Only active buttons are searched. The first one whose GameObject name or child Text
        /// equals the label wins, and null is returned when none matches.
        /// </summary>
        protected static Button FindButton(string label) => GUIManager.CustomGUIFront.GetComponentsInChildren<Button>(false)
            .FirstOrDefault(b => b.gameObject.name == label || b.GetComponentInChildren<Text>()?.text == label);

        /// <summary>Presses the active button with this label or GameObject name.</summary>
        protected static void Click(string label)
        {
            Button button = FindButton(label);
            // The test fails with the label named in the message if no button matched.
            Assert.True(button != null, "no active button " + label);
            button.onClick.Invoke();
            // One frame runs after the listeners, so the panel changes they start are in place
            // before the test goes on.
            Boot.Frames(1);
        }

        protected static string[] Texts() => GUIManager.CustomGUIFront.GetComponentsInChildren<Text>(false).Select(t => t.text).ToArray();
        protected static string PanelText => string.Join("\n", Texts());
        /// <summary>The names of the pictures the open panels show.</summary>
        protected static string[] Pictures() => GUIManager.CustomGUIFront.GetComponentsInChildren<Image>(false)
            .Where(i => !string.IsNullOrEmpty(i.sprite?.name)).Select(i => i.sprite.name).ToArray();
    }

    /// <summary>
    /// This definition groups every class tagged "Plug-in" into one collection. They share
    /// Boot.Instance, so they must not run in parallel.
    /// </summary>
    [CollectionDefinition("Plug-in")]
    public sealed class PluginCollection { }
}
