/*
 * Drives the plug-in from the console. Main reads one command per line from standard input and
 * hands it to GameHost.Run until that returns false, and runs "quit" itself when input ends.
 * GameHost's constructor builds the game's singletons and seeds a hover name, a torch in the
 * player's inventory and the things recorded in earlier runs. It then creates the player, adds
 * every [BepInPlugin] class of the plug-in's assembly to one object, spawns the player and runs a
 * first frame. Each command passes input to Engine or changes the game's state, then runs one
 * frame; a malformed command prints the usage and runs none. The character file and the registry
 * file in the game folder carry state from one run to the next.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using DiscoveryJournal;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DiscoveryJournal.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly one argument, the game folder, is needed; anything else prints the usage and
            // exits with 2.
            if (args.Length != 1)
            {
                System.Console.WriteLine("usage: dotnet run --project example -- <game folder>");
                return 2;
            }

            GameHost host = new GameHost(args[0]);
            string line;
            // ReadLine gives null at the end of input, and that ends the loop.
            while ((line = System.Console.ReadLine()) != null)
            {
                // Run returns false only after quit, which has already saved the character and
                // destroyed the plug-in's object.
                if (!host.Run(line))
                {
                    return 0;
                }
            }

            // When input just ends, quit still runs, so the character is saved and the plug-in's
            // object destroyed as for a typed quit.
            host.Run("quit");
            return 0;
        }
    }

    /// <summary>
    /// Does the loader's and the game's part around the plug-in, on the stand-ins: builds the game's
    /// objects, loads the plug-in, and turns each typed command into input or a call of the game,
    /// then runs one frame.
    /// </summary>
    public sealed class GameHost
    {
        /// <summary>
        /// Printed whenever a command's first word, its word count or its numbers fit no case of
        /// Run.
        /// </summary>
        const string Usage =
            "commands: unlock <topic> <$key> <name...> | key <KeyCode> [shift] | type <text> | back | " +
            "click <x> <y> | drag <x1> <y1> <x2> <y2> | scroll <amount> | screen <w> <h> | show | save | relog | quit";

        /// <summary>
        /// Written by save, relog and quit, and read by Spawn when it exists, so the character
        /// carries over between runs.
        /// </summary>
        readonly string _characterFile;
        /// <summary>
        /// Holds one line per registered thing as "topic key name"; Unlock appends to it and the
        /// constructor reads it back.
        /// </summary>
        readonly string _registryFile;
        /// <summary>
        /// Holds every plug-in component; quit destroys it.
        /// </summary>
        readonly GameObject _pluginObject;
        /// <summary>
        /// Replaced by a new player on relog.
        /// </summary>
        Player _player;

        public GameHost(string gameFolder)
        {
            // Creates the folder when it is missing and does nothing when it exists, so both files
            // can be written there.
            Directory.CreateDirectory(gameFolder);
            Paths.GameRootPath = gameFolder;
            _characterFile = Path.Combine(gameFolder, "character.dat");
            _registryFile = Path.Combine(gameFolder, "registered.txt");

            // Must come before the loop and the registrations below, which call AddWord and
            // Register through Localization.instance.
            Localization.instance = new Localization();
            // Each singleton gets its own object named after its type. The lines after the loop
            // read Hud.instance, InventoryGui.instance and ObjectDB.instance, which
            // Singleton.Awake sets, so the loop must come first.
            foreach (Type type in new[]
            {
                typeof(GameCamera), typeof(Hud), typeof(MessageHud), typeof(Minimap), typeof(Chat),
                typeof(InventoryGui), typeof(ObjectDB), typeof(Menu), typeof(EventSystem)
            })
            {
                new GameObject(type.Name).AddComponent(type);
            }

            // Gives the crosshair's hover name a text, which Status reports.
            Hud.instance.m_hoverTarget = "Beech";
            // The word is keyed without the $ that the item's name carries, so "$item_torch"
            // localizes to Torch. As the first inventory item, the torch is what a press on the
            // inventory grid picks up.
            Localization.instance.AddWord("item_torch", "Torch");
            InventoryGui.instance.m_playerInventory.m_items.Add(
                new ItemDrop.ItemData { m_shared = { m_name = "$item_torch" } });
            // Each line splits into at most three parts, so the name may contain spaces:
            // "$msg_newpiece $piece_wall Stone wall" gives the topic, the key and "Stone wall".
            // When there is no file, nothing is restored.
            foreach (string[] thing in File.Exists(_registryFile)
                ? File.ReadAllLines(_registryFile).Select(l => l.Split(' ', 3))
                : Array.Empty<string[]>())
            {
                // The icon and the result are not needed, because the thing is already in the
                // file.
                Register(thing[0], thing[1], thing[2], out _);
            }

            _player = CreatePlayer();

            // As the loader does: each [BepInPlugin] class of the plug-in's assembly is added to one
            // GameObject.
            _pluginObject = new GameObject("BepInEx_Manager");
            // The plug-in's assembly is reached through its Plugin type. IsDefined with false
            // counts only an attribute declared on the class itself, not one inherited from a base
            // class.
            foreach (Type type in typeof(Plugin).Assembly.GetTypes().Where(t => t.IsDefined(typeof(BepInPlugin), false)))
            {
                _pluginObject.AddComponent(type);
            }

            // Spawn comes after the plug-in is added, and one frame runs before the first command
            // is read.
            Spawn();
            Engine.RunFrame();
        }

        /// <summary>
        /// Runs one command; false once the host has quit.
        /// </summary>
        public bool Run(string line)
        {
            // Empty entries are dropped, so repeated spaces do not make extra words.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Every word after the command is read as an invariant-culture float, or as NaN when
            // it is not a number: "click 10 x" gives [10, NaN].
            float[] numbers = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float n) ? n : float.NaN).ToArray();
            // Also true when there are no arguments, so the guards below check the word count
            // separately.
            bool numeric = numbers.All(n => !float.IsNaN(n));
            // For the key command, the second word is read as a key name; an unknown name gives
            // KeyCode's zero value from ParseKey.
            KeyCode key = words.Length > 1 ? ParseKey(words[1]) : KeyCode.None;

            // A case whose when-guard fails falls to default, which prints the usage and returns
            // without running a frame.
            switch (words.FirstOrDefault())
            {
                case "unlock" when words.Length >= 4:
                    // The name is every word from the fourth on, joined by single spaces, so
                    // "unlock t $k Stone   wall" gives "Stone wall".
                    Unlock(words[1], words[2], string.Join(" ", words.Skip(3)));
                    break;
                case "key" when key != KeyCode.None && (words.Length == 2 || (words.Length == 3 && words[2] == "shift")):
                    // A named key carries no character; the last argument is true only when the
                    // third word is "shift".
                    Engine.QueueKey(key, '\0', words.Length == 3);
                    break;
                case "type" when words.Length >= 2:
                    // The text comes from the raw line, five characters past "type", so inner
                    // spaces survive: "type hi there" sends h, i, a space, t, h, e, r, e. Each
                    // letter goes with its KeyCode, and a character with no key name goes with the
                    // zero value.
                    foreach (char character in line.Substring(line.IndexOf("type", StringComparison.Ordinal) + 5))
                    {
                        Engine.QueueKey(ParseKey(character.ToString()), character);
                    }

                    break;
                case "back" when words.Length == 1:
                    Engine.QueueKey(KeyCode.Backspace);
                    break;
                case "click" when words.Length == 3 && numeric:
                    // The press and the release both go into the one frame that follows.
                    Engine.QueueMouse(EventType.MouseDown, new Vector2(numbers[0], numbers[1]));
                    Engine.QueueMouse(EventType.MouseUp, new Vector2(numbers[0], numbers[1]));
                    break;
                case "drag" when words.Length == 5 && numeric:
                    // Drag runs its own frames, so this case returns before the frame at the end
                    // of Run.
                    Drag(new Vector2(numbers[0], numbers[1]), new Vector2(numbers[2], numbers[3]));
                    return true;
                case "scroll" when words.Length == 2 && numeric:
                    Engine.QueueScroll(numbers[0]);
                    break;
                case "screen" when words.Length == 3 && numeric:
                    // The cast truncates: "screen 1920.7 1080" sets a width of 1920.
                    Screen.width = (int)numbers[0];
                    Screen.height = (int)numbers[1];
                    break;
                case "show" when words.Length == 1:
                    // A frame with no input first, so that what the game does in answer to the
                    // plug-in's last answer is shown too.
                    Engine.RunFrame();
                    // Texture draws are left out of the listing.
                    foreach (DrawnControl control in Engine.Drawn.Where(c => c.Kind != "Texture"))
                    {
                        System.Console.WriteLine(control);
                    }

                    System.Console.WriteLine(Status());
                    return true;
                case "save" when words.Length == 1:
                    _player.Save(_characterFile);
                    break;
                case "relog" when words.Length == 1:
                    // Saving first lets Spawn load the latest state into the new player.
                    _player.Save(_characterFile);
                    UnityEngine.Object.Destroy(_player.gameObject);
                    _player = CreatePlayer();
                    Spawn();
                    break;
                case "quit" when words.Length == 1:
                    // Quit saves as well, then destroys the plug-in's object; no frame runs after
                    // it.
                    _player.Save(_characterFile);
                    UnityEngine.Object.Destroy(_pluginObject);
                    return false;
                default:
                    System.Console.WriteLine(Usage);
                    return true;
            }

            // Every command that reached a case without returning ends with exactly one frame.
            Engine.RunFrame();
            return true;
        }

        /// <summary>
        /// One line of the game's state that the journal's focus affects.
        /// </summary>
        public string Status()
        {
            InventoryGui inventory = InventoryGui.instance;
            ItemDrop.ItemData dragItem = inventory.m_dragItem;
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            // The names of what the last press hit, in the order RaycastAll found them; an empty
            // result prints as "none" below.
            string hits = string.Join(",", EventSystem.current.LastHits.Select(hit => hit.gameObject.name));
            return $"player input: {_player.InputTaken} | controller input: {_player.gameObject.GetComponent<PlayerController>().InputTaken}" +
                $" | cursor: {Cursor.lockState}, visible {Cursor.visible} | crosshair: {Hud.instance.m_crosshair.activeSelf}" +
                $" | hover: \"{Hud.instance.m_hoverName.text}\" | chat focus: {Chat.instance.HasFocus()}" +
                FormattableString.Invariant($" | map: {Minimap.instance.m_mode} | camera distance: {Resources.FindObjectsOfTypeAll<GameCamera>().First().m_distance:0.#}") +
                $" | drag: {(dragItem == null ? "none" : Localization.instance.Localize(dragItem.m_shared.m_name))}" +
                $" | UI hits: {(hits.Length == 0 ? "none" : hits)}" +
                $" | selected: {(selected == null ? "none" : selected.name)} | toggle: {inventory.m_toggle.isOn}" +
                FormattableString.Invariant($" | slider: {inventory.m_slider.value:0.00} | scrollbar: {inventory.m_scrollbar.value:0.00}") +
                FormattableString.Invariant($" | scroll rect: {inventory.m_scrollRect.contentPosition.x:0.#}, {inventory.m_scrollRect.contentPosition.y:0.#}");
        }

        static KeyCode ParseKey(string name)
        {
            // Compares the text with each KeyCode name, ignoring case, so "backspace" gives
            // KeyCode.Backspace; with no match, FirstOrDefault gives the enum's zero value.
            return Enum.GetNames(typeof(KeyCode))
                .Where(n => n.Equals(name, StringComparison.OrdinalIgnoreCase))
                .Select(n => (KeyCode)Enum.Parse(typeof(KeyCode), n))
                .FirstOrDefault();
        }

        static Player CreatePlayer()
        {
            // Player and PlayerController share one object, and Status reads the controller back
            // from the player's object.
            GameObject body = new GameObject("Player");
            body.AddComponent<PlayerController>();
            return body.AddComponent<Player>();
        }

        /// <summary>
        /// As the game does when the character spawns: the player becomes the local one and its
        /// character is loaded, when there is one.
        /// </summary>
        void Spawn()
        {
            Player.m_localPlayer = _player;
            // On a first run there is no file, so the player starts with no loaded data.
            if (File.Exists(_characterFile))
            {
                _player.Load(_characterFile);
            }
        }

        /// <summary>
        /// Registers the thing in the game, or uses what is registered, then shows its unlock
        /// message. What is registered is kept in the game folder, as the game's own data.
        /// </summary>
        void Unlock(string topic, string key, string name)
        {
            // Only a newly registered thing is appended, so the file holds one line per thing.
            if (Register(topic, key, name, out Sprite icon))
            {
                File.AppendAllLines(_registryFile, new[] { $"{topic} {key} {name}" });
            }

            // The message is queued every time, for a known thing too, with its existing icon.
            MessageHud.instance.QueueUnlockMsg(icon, topic, key);
        }

        /// <summary>
        /// An ObjectDB item, or a Piece for pieces and dishes, with a blank placeholder icon; false
        /// when it was registered already.
        /// </summary>
        static bool Register(string topic, string key, string name, out Sprite icon)
        {
            // The word is added every time, before the lookup, with the leading $ stripped from
            // the key.
            Localization.instance.AddWord(key.TrimStart('$'), name);
            // Only these two topics make a Piece; every other topic makes an ObjectDB item.
            if (topic == "$msg_newpiece" || topic == "$msg_newdish")
            {
                Piece piece = Resources.FindObjectsOfTypeAll<Piece>().FirstOrDefault(p => p.m_name == key);
                bool added = piece == null;
                if (added)
                {
                    piece = new GameObject(name).AddComponent<Piece>();
                    piece.m_name = key;
                    piece.m_icon = Placeholder(name);
                }

                icon = piece.m_icon;
                return added;
            }

            // Items are looked up by their shared name through the ItemDrop of each ObjectDB
            // prefab.
            ItemDrop item = ObjectDB.instance.m_items.Select(prefab => prefab.GetComponent<ItemDrop>())
                .FirstOrDefault(i => i.m_itemData.m_shared.m_name == key);
            if (item != null)
            {
                icon = item.m_itemData.GetIcon();
                return false;
            }

            item = new GameObject(name).AddComponent<ItemDrop>();
            item.m_itemData.m_shared.m_name = key;
            // The new placeholder becomes both the item's icon and the icon handed back.
            item.m_itemData.m_shared.m_icon = icon = Placeholder(name);
            // Adding the prefab to ObjectDB is what lets a later call find it and return false.
            ObjectDB.instance.m_items.Add(item.gameObject);
            return true;
        }

        static Sprite Placeholder(string name)
        {
            // A 64 by 64 texture named after the thing; the sprite covers the whole texture, with
            // its pivot at the centre.
            Texture2D blank = new Texture2D(64, 64) { name = name + " icon" };
            return Sprite.Create(blank, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// A press, four moves and a release, a frame each.
        /// </summary>
        static void Drag(Vector2 from, Vector2 to)
        {
            // The press gets a frame of its own before any move.
            Engine.QueueMouse(EventType.MouseDown, from);
            Engine.RunFrame();
            for (int step = 1; step <= 4; step++)
            {
                // Each move covers one more quarter of the way: from (0, 0) to (100, 40), the
                // moves go to (25, 10), (50, 20), (75, 30) and (100, 40).
                Vector2 delta = to - from;
                Engine.QueueMouse(EventType.MouseDrag, new Vector2(from.x + (delta.x * step / 4f), from.y + (delta.y * step / 4f)));
                Engine.RunFrame();
            }

            // The release comes at the end point, which the last move has already reached.
            Engine.QueueMouse(EventType.MouseUp, to);
            Engine.RunFrame();
        }
    }
}
