/*
 * Drives the plug-in end to end through the World test host, one fact per job, each in a fresh
 * World disposed at its end. A test feeds text commands through Run, Click and Restart, then
 * checks what the host recorded: drawn controls and their rects, list rows, the config text and
 * log output, plus static game state such as DiscoveryManager.Entries and the objects Resources
 * finds. Restart is how a test checks that state was saved and read back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DiscoveryJournal.Core;
using DiscoveryJournal.UI;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace DiscoveryJournal.Tests
{
    /// <summary>
    /// One test for each job the plug-in does, through the example host.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The config holds LauncherX = -1 until quit writes 128 and 1030, the launcher start that
        /// the move test drags from; quitting must also drop every patch the plug-in owns.
        /// </summary>
        [Fact]
        public void LoadsWithEveryPatchAndUnloadsSavingPositions()
        {
            using World world = new World();

            Assert.Contains("[Info:Discovery Journal] Discovery Journal loaded successfully!", world.Output);
            Assert.Contains("Discovery session reset.", world.Output);
            Assert.Contains("Harmony patches initialized.", world.Output);
            Assert.DoesNotContain("not found", world.Output);
            Assert.Single(Resources.FindObjectsOfTypeAll<DiscoveryHud>());
            Assert.Equal(35, PatchedByPlugin().Count());
            Assert.Contains("LauncherX = -1", world.Config);

            world.Run("quit");

            Assert.Empty(PatchedByPlugin());
            Assert.Contains("LauncherX = 128", world.Config);
            Assert.Contains("LauncherY = 1030", world.Config);
        }

        [Fact]
        public void UnlockMessagesBecomeEntriesOfTheirType()
        {
            using World world = new World();

            // Per the expected list, a trophy is filed as Item and a dish as BuildPiece, repeated
            // wood as a material is kept once while wood as a recipe is a new entry, and the skill
            // adds nothing.
            world.Run(
                "unlock $msg_newmaterial $item_wood Wood",
                "unlock $msg_newitem $item_club Club",
                "unlock $msg_newtrophy $trophy_boar Boar trophy",
                "unlock $msg_newrecipe $item_axe Axe",
                "unlock $msg_newdish $item_stew Stew",
                "unlock $msg_newpiece $piece_bench Bench",
                "unlock $msg_newmaterial $item_wood Wood",
                "unlock $msg_newrecipe $item_wood Wood",
                "unlock $msg_newskill $skill_run Run");
            // A null first argument with blank text must add no entry either.
            MessageHud.instance.QueueUnlockMsg(null, "$msg_newitem", " ");

            Assert.Equal(
                new[]
                {
                    "Material $item_wood", "Item $item_club", "Item $trophy_boar", "Recipe $item_axe",
                    "BuildPiece $item_stew", "BuildPiece $piece_bench", "Recipe $item_wood"
                },
                DiscoveryManager.Entries.Select(entry => $"{entry.Type} {entry.LocalizationKey}"));
        }

        [Fact]
        public void JournalIsSavedWithTheCharacterAndLoadedWithIcons()
        {
            using World world = new World();
            // J twice opens and closes the window; only the material, whose tab the window showed,
            // ends up read.
            world.Run("unlock $msg_newmaterial $item_wood Wood", "unlock $msg_newpiece $piece_bench Bench", "key J", "key J");

            world.Restart();

            Assert.Equal(
                new[] { "Material $item_wood True Wood icon", "BuildPiece $piece_bench False Bench icon" },
                DiscoveryManager.Entries.Select(e => $"{e.Type} {e.LocalizationKey} {e.IsRead} {e.Icon.name}"));
        }

        [Fact]
        public void LauncherCountsUnreadAndOpensTheWindowWithoutReachingTheGameUi()
        {
            using World world = new World();
            Assert.True(world.Shows("DISCOVERIES"));

            // The inventory frees the cursor; its grid lies under the launcher.
            world.Run("unlock $msg_newmaterial $item_wood Wood", "unlock $msg_newitem $item_club Club", "key Tab");
            // Two unread unlocks make the label NEW DISCOVERIES +2; the empty hit list and the
            // lack of a drag item show the click stopped at the launcher.
            world.Click("NEW DISCOVERIES +2");

            Assert.True(world.Shows("DISCOVERY JOURNAL"));
            Assert.False(world.Shows("NEW DISCOVERIES +2"));
            Assert.Empty(EventSystem.current.LastHits);
            Assert.Null(InventoryGui.instance.m_dragItem);
        }

        [Fact]
        public void JTogglesTheWindowExceptWhileAnotherUiIsUp()
        {
            using World world = new World();

            world.Run("key J");
            Assert.True(world.Shows("DISCOVERY JOURNAL"));
            world.Run("key J");
            Assert.False(world.Shows("DISCOVERY JOURNAL"));

            // J is ignored while the map (M) or Return's UI is up or the build search field has
            // focus, so the window stays closed once they are dismissed.
            world.Run("key M", "key J", "key M");
            Assert.False(world.Shows("DISCOVERY JOURNAL"));
            world.Run("key Return", "key J", "key Return");
            Assert.False(world.Shows("DISCOVERY JOURNAL"));
            Hud.instance.m_buildUi.SearchFieldFocused = true;
            world.Run("key J");
            Hud.instance.m_buildUi.SearchFieldFocused = false;
            world.Run("back");
            Assert.False(world.Shows("DISCOVERY JOURNAL"));

            // J and Shift+J typed into the journal's own search field stay in the field.
            world.Run("key J");
            // The control with empty text is the journal's blank search field.
            world.Click(string.Empty);
            world.Run("type jam", "key J shift");
            Assert.True(world.Shows("jam"));
            Assert.False(world.Shows("MOVE DISCOVERIES"));
        }

        [Fact]
        public void TabsCountEntriesShowRowsAndAreMarkedReadWhenLeft()
        {
            using World world = new World();
            // The two unlocks plus the four in the loop give Materials (5); the window opens on
            // that list in unlock order.
            world.Run("unlock $msg_newmaterial $item_wood Wood", "unlock $msg_newpiece $piece_bench Bench");
            foreach (string material in new[] { "Stone", "Flint", "Resin", "Tin" })
            {
                world.Run($"unlock $msg_newmaterial $item_{material} {material}");
            }

            world.Run("key J");

            Assert.All(new[] { "Recipes (0)", "Build Pieces (1)", "Items (0)", "Materials (5)" }, tab => Assert.True(world.Shows(tab)));
            Assert.Equal(new[] { "Wood", "Stone", "Flint" }, World.Rows);
            Assert.True(world.Shows("NEW"));
            Assert.Contains(Engine.Drawn, control => control.Text == "Wood icon");

            // The wheel turned toward the player scrolls the list down.
            world.Click("Wood");
            // Scrolling by -3 moves the list one row: Wood leaves the top, and Resin and Tin
            // appear.
            world.Run("scroll -3");
            Assert.Equal(new[] { "Stone", "Flint", "Resin", "Tin" }, World.Rows);

            // Leaving the tab marks Wood (Entries[0]) read and saves the character data; closing
            // with X then marks Bench read, changing the saved fragment.
            world.Click("Build Pieces (1)");

            Assert.Equal(new[] { "Bench" }, World.Rows);
            Assert.True(DiscoveryManager.Entries[0].IsRead);
            Assert.Contains("\n1|1|", Player.m_localPlayer.m_customData.Values.Single());

            world.Click("X");

            Assert.True(DiscoveryManager.Entries[1].IsRead);
            Assert.Contains("\n3|1|", Player.m_localPlayer.m_customData.Values.Single());
        }

        [Fact]
        public void RecentlyDiscoveredExpandsToTheTenNewestAndCollapses()
        {
            using World world = new World();
            for (int i = 1; i <= 12; i++)
            {
                world.Run($"unlock $msg_newitem $item_{i} Thing {i}");
            }

            world.Run("key J");
            // Of twelve unlocks the tab keeps the ten newest, Thing 12 down to Thing 3, shown four
            // rows at a time.
            world.Click("Recently Discovered (10)");

            Assert.Equal(new[] { "Thing 12", "Thing 11", "Thing 10", "Thing 9" }, World.Rows);
            // The only drawn Slider is the list's scrollbar; dragging it to its yMax edge shows
            // the last four of the ten.
            Rect scrollbar = Engine.Drawn.Single(control => control.Kind == "Slider").Rect;
            world.Run(FormattableString.Invariant($"drag {scrollbar.x + 5} {scrollbar.y + 5} {scrollbar.x + 5} {scrollbar.yMax}"));
            Assert.Equal(new[] { "Thing 6", "Thing 5", "Thing 4", "Thing 3" }, World.Rows);

            // A second click collapses the tab.
            world.Click("Recently Discovered (10)");

            Assert.True(world.Shows("No discoveries in this category."));
        }

        [Fact]
        public void UiScaleIsSetResetAndReadBackAndFollowsTheResolution()
        {
            using World world = new World();
            world.Run("key J");
            world.Click("UI");

            Assert.All(
                new[] { "Discovery Journal", "Version 1.1.0", "Author: JalleFen", "Framework: BepInEx v5.4.0.0" },
                line => Assert.True(world.Shows(line)));
            Rect slider = world.Find("1.00");
            // A click 1 px from the right end sets 1.5, giving an 810 wide window, which is 540
            // per unit of scale at 1920x1080.
            world.Run(FormattableString.Invariant($"click {slider.xMax - 1} {slider.y + 5}"));
            Assert.Contains("Scale = 1.5", world.Config);
            Assert.Equal(810f, world.Find("DISCOVERY JOURNAL").width);

            world.Click("RESET");
            Assert.Contains("Scale = 1\n", world.Config);

            // Two thirds along the track is 1.25.
            slider = world.Find("1.00");
            // The click skips 9 px at each end of the rect. After the restart the saved 1.25 gives
            // 540 x 1.25 = 675, and 3840x2160, twice the default height, doubles that to 1350.
            world.Run(FormattableString.Invariant($"click {slider.x + 9 + ((slider.width - 18) * 2 / 3)} {slider.y + 5}"));
            world.Restart();
            world.Run("key J");
            Assert.Equal(675f, world.Find("DISCOVERY JOURNAL").width);

            world.Run("screen 3840 2160");
            Assert.Equal(1350f, world.Find("DISCOVERY JOURNAL").width);
        }

        [Fact]
        public void LauncherAndWindowAreMovedRememberedAndKeptOnScreen()
        {
            using World world = new World();

            world.Run("key J shift");
            Assert.True(world.Shows("MOVE DISCOVERIES"));
            Assert.True(world.Shows("Drag with LMB  |  Shift + J: finish"));
            // Shift+J starts and ends move mode; the drag shifts the launcher by (400, -145), from
            // (128, 1030) to (528, 885).
            world.Run("drag 200 1045 600 900", "key J shift");
            Assert.Equal(new Vector2(528, 885), world.Find("DISCOVERIES").position);
            world.Run("key J", "drag 700 340 400 200", "key J");

            world.Restart();

            Assert.Equal(new Vector2(528, 885), world.Find("DISCOVERIES").position);
            world.Run("key J");
            Assert.Equal(new Vector2(350, 185), world.Find("DISCOVERY JOURNAL").position - new Vector2(20, 15));
            // On a 1280x720 screen x stays 528 while y drops from 885 to 696 to fit the shorter
            // screen.
            world.Run("key J", "screen 1280 720");
            Assert.Equal(new Vector2(528, 696), world.Find("DISCOVERIES").position);
        }

        [Fact]
        public void OpenWindowHoldsTheGameBackAndAHigherUiGetsAllButThePlayersInput()
        {
            using World world = new World();
            InventoryGui inventory = InventoryGui.instance;
            Player player = Player.m_localPlayer;
            PlayerController controller = player.gameObject.GetComponent<PlayerController>();
            GameCamera camera = Resources.FindObjectsOfTypeAll<GameCamera>().Single();
            // Tab opens the inventory and the click picks up an item to drag.
            world.Run("key Tab", "click 300 700");
            Assert.NotNull(inventory.m_dragItem);

            // The inventory's Toggle is at (1100, 600), its Slider at (1200, 665), its ScrollRect
            // at (1400, 880) and its Scrollbar at x 1875. A press selects one only while the
            // window is closed.
            string[] pointerInput = { "click 1400 880", "scroll 2", "drag 1875 1000 1875 810" };
            // The Space, the RightArrow, the pointer input and the click, Tab and Return that
            // follow all arrive while the window is open.
            world.Run("click 1100 600", "key J", "key Space", "key J", "click 1200 665", "key J", "key RightArrow");
            world.Run(pointerInput);
            world.Run("click 300 700", "key Tab", "key Return");

            // None of it reached the game: player and controller report InputTaken false, the
            // cursor stays free, the camera stays at 4 despite the scroll, chat is unfocused,
            // hover cues are cleared, the drag is dropped and the controls are untouched.
            Assert.False(player.InputTaken);
            Assert.False(controller.InputTaken);
            Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
            Assert.Equal(4f, camera.m_distance);
            Assert.False(Chat.instance.HasFocus());
            Assert.False(Hud.instance.m_crosshair.activeSelf || Hud.instance.m_crosshairBow.activeSelf || Hud.instance.m_pieceHealthRoot.activeSelf);
            Assert.Equal(string.Empty, Hud.instance.m_hoverName.text);
            Assert.Null(inventory.m_dragItem);
            Assert.Empty(EventSystem.current.LastHits);
            Assert.Equal((false, 0f, 0f, Vector2.zero), Controls(inventory));

            world.Click(string.Empty);
            // An m typed into the search field must not open the map.
            world.Run("type m");
            Assert.Equal(Minimap.MapMode.Small, Minimap.instance.m_mode);

            world.Click("Clear");
            // With the map, a higher UI, open after Clear, the scroll moves the camera from 4 to 2
            // and the crosshair shows, while InputTaken stays false.
            world.Run("key M", "scroll 2");
            Assert.False(player.InputTaken || controller.InputTaken);
            Assert.True(Hud.instance.m_crosshair.activeSelf);
            Assert.Equal(2f, camera.m_distance);

            // With the map and the window closed and Tab pressed, the same input reaches the
            // controls: Space sets the Toggle, one OnMove step of 0.1 from 0 sets the Slider, and
            // OnScroll subtracts the scroll of 2 to give (0, -2).
            world.Run("key M", "key J", "key Tab");
            Assert.True(player.InputTaken && controller.InputTaken);
            world.Run("click 1100 600", "key Space", "click 1200 665", "key RightArrow");
            world.Run(pointerInput);
            Assert.Equal((true, 0.1f, 0.5f, new Vector2(0f, -2f)), Controls(inventory));
        }

        /// <summary>
        /// Bundles the inventory controls that the input test expects the window to shield.
        /// </summary>
        static (bool, float, float, Vector2) Controls(InventoryGui inventory)
        {
            return (inventory.m_toggle.isOn, inventory.m_slider.value, inventory.m_scrollbar.value, inventory.m_scrollRect.contentPosition);
        }

        static IEnumerable<MethodBase> PatchedByPlugin()
        {
            // Keeps the patched methods whose Harmony patch owners include Plugin.PluginGuid.
            return Harmony.GetAllPatchedMethods().Where(method => Harmony.GetPatchInfo(method).Owners.Contains(Plugin.PluginGuid));
        }
    }
}
