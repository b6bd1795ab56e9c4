using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

namespace ObleDor.Tests
{
    /// <summary>Loads the plug-in once per test run the way the loader does, starts the world and spawns the player.</summary>
    public sealed class Boot
    {
        public static readonly Boot Instance = new Boot();
        public readonly List<string> Log = new List<string>();
        public readonly string ConfigDir = Path.Combine(Path.GetTempPath(), "obledor-tests-" + Guid.NewGuid().ToString("N"));
        public readonly Player Player;

        Boot()
        {
            Paths.ConfigPath = ConfigDir;
            Debug.Logged += line => { lock (Log) Log.Add(line); };
            Chainloader.LoadAll(typeof(Jotunn.Main).Assembly, typeof(ClassiPlugin).Assembly);
            World.Start();
            Player = World.SpawnPlayer(Vector3.zero);
            Frames(1);
        }

        public string ConfigFile => Path.Combine(ConfigDir, ClassiPlugin.PluginGuid + ".cfg");

        public static void Frames(int n) { for (int i = 0; i < n; i++) EngineLoop.Frame(1f / 30f); }
        public static void Seconds(float s) => Frames((int)Math.Ceiling(s * 30f));
        public static void Press(params KeyCode[] keys) { Input.Press(keys); Frames(1); }
        public List<string> Messages => MessageHud.instance.Shown;
    }

    [CollectionDefinition("Plug-in")]
    public sealed class PluginCollection { }
}
