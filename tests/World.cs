using System;
using System.IO;
using System.Linq;
using DiscoveryJournal.Example;
using UnityEngine;

// The plug-in's state is static, so no two tests may run at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DiscoveryJournal.Tests
{
    /// <summary>
    /// The example host on a temporary game folder, with its output captured. Disposing unloads the
    /// plug-in, destroys the world and deletes the folder.
    /// </summary>
    internal sealed class World : IDisposable
    {
        static readonly string[] TypeNames = { "Recipes", "Build Pieces", "Items", "Materials" };

        readonly StringWriter _output = new StringWriter();
        readonly TextWriter _console = System.Console.Out;

        public World()
        {
            Folder = Path.Combine(Path.GetTempPath(), "discovery-journal-" + Guid.NewGuid().ToString("N"));
            System.Console.SetOut(_output);
            Host = new GameHost(Folder);
        }

        public string Folder { get; }

        public GameHost Host { get; private set; }

        public string Output => _output.ToString();

        public string ConfigPath => Path.Combine(Folder, "BepInEx", "config", "com.JalleFen.discoveryjournal.ui.cfg");

        public string Config => File.ReadAllText(ConfigPath);

        /// <summary>
        /// The names of the journal rows drawn in the last frame, top to bottom.
        /// </summary>
        public static string[] Rows =>
            Engine.Drawn.Zip(Engine.Drawn.Skip(1))
                .Where(pair => pair.First.Kind == "Label" && pair.Second.Kind == "Label" && TypeNames.Contains(pair.Second.Text))
                .Select(pair => pair.First.Text)
                .ToArray();

        public void Run(params string[] commands)
        {
            foreach (string command in commands)
            {
                Host.Run(command);
            }
        }

        public bool Shows(string text)
        {
            return Engine.Drawn.Any(control => control.Kind != "Texture" && control.Text == text);
        }

        public Rect Find(string text)
        {
            return Engine.Drawn.Last(control => control.Kind != "Texture" && control.Text == text).Rect;
        }

        /// <summary>
        /// Clicks the middle of what the last frame drew with this text.
        /// </summary>
        public void Click(string text)
        {
            Rect rect = Find(text);
            Run(FormattableString.Invariant($"click {rect.x + (rect.width / 2f)} {rect.y + (rect.height / 2f)}"));
        }

        /// <summary>
        /// Quits and starts again on the same folder, with the given .cfg text written in between.
        /// </summary>
        public void Restart(string config = null)
        {
            Host.Run("quit");
            DestroyAll();
            if (config != null)
            {
                File.WriteAllText(ConfigPath, config);
            }

            Host = new GameHost(Folder);
        }

        public void Dispose()
        {
            Host.Run("quit");
            DestroyAll();
            GUIUtility.hotControl = 0;
            GUIUtility.keyboardControl = 0;
            Screen.width = 1920;
            Screen.height = 1080;
            System.Console.SetOut(_console);
            Directory.Delete(Folder, true);
        }

        static void DestroyAll()
        {
            foreach (GameObject gameObject in Resources.FindObjectsOfTypeAll<GameObject>())
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }
    }
}
