/*
 * Tests the journal's rules through its public surface: DiscoveryManager's add, read and restore
 * bookkeeping, the saved text format read by DiscoveryPersistence, icon lookup by
 * DiscoveryIconResolver, and the HUD driven through a World harness. The harness runs scripted
 * commands, clicks controls by label and reads back drawn rows, config text and log output. The
 * manager's state is static and is read straight after each step, so every assertion depends on
 * the steps before it in the same test.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DiscoveryJournal.Core;
using DiscoveryJournal.Models;
using DiscoveryJournal.UI;
using UnityEngine;
using Xunit;

namespace DiscoveryJournal.Tests
{
    /// <summary>
    /// The rules the jobs rest on, related cases grouped.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void ManagerRejectsBlankAndRepeatedKeysCountsReadsKeepsTenNewestAndRestoresFirstOfDuplicates()
        {
            // The manager keeps static state, so the test starts from a fresh session so that
            // indices and unread counts begin at known values.
            DiscoveryManager.ResetSession();

            // A key that is only whitespace is refused and does not use up a session index.
            Assert.False(DiscoveryManager.Add(DiscoveryType.Item, " ", null));
            Assert.True(DiscoveryManager.Add(DiscoveryType.Item, "$a", null));
            // Duplicates are judged on type and key together, and case-sensitively, so the same
            // key under Material and the key "$A" are both accepted.
            Assert.False(DiscoveryManager.Add(DiscoveryType.Item, "$a", null));
            Assert.True(DiscoveryManager.Add(DiscoveryType.Material, "$a", null));
            Assert.True(DiscoveryManager.Add(DiscoveryType.Item, "$A", null));
            // Only accepted adds are numbered, counting from 1, which gives 1, 2, 3 for the three
            // accepted entries.
            Assert.Equal(new[] { 1, 2, 3 }, DiscoveryManager.Entries.Select(entry => entry.SessionIndex));

            for (int i = 0; i < 9; i++)
            {
                DiscoveryManager.Add(DiscoveryType.Recipe, "$r" + i, null);
            }

            // Recent entries come newest first and stop at ten: with 12 entries, r8 down to r0
            // then "$A" are listed, and both "$a" entries drop off.
            Assert.Equal(
                Enumerable.Range(0, 9).Reverse().Select(i => "$r" + i).Append("$A"),
                DiscoveryManager.GetRecentEntries().Select(entry => entry.LocalizationKey));
            // Three earlier adds plus nine recipes are all still unread.
            Assert.Equal(12, DiscoveryManager.UnreadCount);
            // MarkTypeRead returns how many entries it newly marked, so repeating it for an
            // already-read type returns 0.
            Assert.Equal(9, DiscoveryManager.MarkTypeRead(DiscoveryType.Recipe));
            Assert.Equal(0, DiscoveryManager.MarkTypeRead(DiscoveryType.Recipe));
            // Only the two Item entries and the Material entry were still unread.
            Assert.Equal(3, DiscoveryManager.MarkAllRead());
            Assert.Equal(0, DiscoveryManager.UnreadCount);

            // Restore replaces the entries. Of two entries with the same type and key, the first
            // one wins and keeps its stored index and read flag. Blank keys and nulls are dropped.
            DiscoveryManager.Restore(new[]
            {
                new DiscoveryEntry(DiscoveryType.Item, "$a", null, 7) { IsRead = true },
                new DiscoveryEntry(DiscoveryType.Item, "$a", null, 8),
                new DiscoveryEntry(DiscoveryType.Item, " ", null, 0),
                null
            });
            // After a restore the session numbering restarts, so the new entry gets index 1 even
            // though a restored entry carries 7.
            Assert.True(DiscoveryManager.Add(DiscoveryType.Item, "$b", null));
            Assert.Equal(
                new[] { "$a 7 True", "$b 1 False" },
                DiscoveryManager.Entries.Select(e => $"{e.LocalizationKey} {e.SessionIndex} {e.IsRead}"));
        }

        [Fact]
        public void PersistenceRoundTripsKeysSkipsDamagedLinesAndIgnoresOtherPlayers()
        {
            using World world = new World();
            Player player = Player.m_localPlayer;
            // The key contains a pipe and a newline, the characters the saved format uses as
            // separators, to show that keys are encoded and survive a save.
            DiscoveryManager.Add(DiscoveryType.Material, "$a|b\nc", null);
            DiscoveryManager.Add(DiscoveryType.BuildPiece, "$p", null);
            DiscoveryManager.MarkTypeRead(DiscoveryType.Material);

            // Relogging saves and reloads, and the read flag set on the Material entry comes back
            // with it.
            world.Run("relog");
            Assert.Equal(
                new[] { "Material $a|b\nc True", "BuildPiece $p False" },
                DiscoveryManager.Entries.Select(e => $"{e.Type} {e.LocalizationKey} {e.IsRead}"));

            // The journal stores all of its data under a single custom-data key.
            string key = Player.m_localPlayer.m_customData.Keys.Single();
            // After the "DJ1" header each line is type|read|base64 key. Only the first line loads.
            // The others have an unknown type code, an invalid base64 key, too few fields, or a
            // type that is not a number, and each is skipped on its own.
            Player.m_localPlayer.m_customData[key] =
                $"DJ1\n1|1|{Base64("$ok")}\n9|0|{Base64("$unknown")}\n2|0|not base64!\n0|0\nx|1|{Base64("$x")}\n";
            DiscoveryPersistence.LoadFromPlayer(Player.m_localPlayer);
            Assert.Equal(new[] { "Material $ok True" }, DiscoveryManager.Entries.Select(e => $"{e.Type} {e.LocalizationKey} {e.IsRead}"));

            // An unrecognised header rejects the whole payload and leaves the journal empty.
            Player.m_localPlayer.m_customData[key] = $"DJ2\n1|1|{Base64("$ok")}\n";
            DiscoveryPersistence.LoadFromPlayer(Player.m_localPlayer);
            Assert.Empty(DiscoveryManager.Entries);

            DiscoveryManager.Add(DiscoveryType.Item, "$i", null);
            // With no saved data, loading clears whatever the session held.
            Player.m_localPlayer.m_customData.Clear();
            DiscoveryPersistence.LoadFromPlayer(Player.m_localPlayer);
            Assert.Empty(DiscoveryManager.Entries);

            DiscoveryManager.Add(DiscoveryType.Item, "$i", null);
            // A player that is not the local player writes no journal data when saved, and loading
            // it leaves the manager's entries alone.
            Player other = new GameObject("Other").AddComponent<Player>();
            string otherFile = Path.Combine(world.Folder, "other.dat");
            other.Save(otherFile);
            other.Load(otherFile);
            Assert.Empty(other.m_customData);
            Assert.Single(DiscoveryManager.Entries);
            // Relogging replaced the local player object captured at the start.
            Assert.NotSame(player, Player.m_localPlayer);
        }

        [Fact]
        public void IconsAreFoundAmongItemsForItemKindsAndAmongPiecesForPieces()
        {
            using World world = new World();
            world.Run("unlock $msg_newrecipe $item_axe Axe", "unlock $msg_newpiece $piece_bench Bench");
            Sprite kept = Sprite.Create(new Texture2D(1, 1) { name = "kept" }, new Rect(0f, 0f, 1f, 1f), Vector2.zero);

            // Material keys are looked up among items and BuildPiece keys among pieces. An Item
            // entry whose key names only a piece finds nothing.
            DiscoveryManager.Restore(new[]
            {
                new DiscoveryEntry(DiscoveryType.Material, "$item_axe", null, 0),
                new DiscoveryEntry(DiscoveryType.BuildPiece, "$piece_bench", null, 0),
                new DiscoveryEntry(DiscoveryType.BuildPiece, "$item_axe", kept, 0),
                new DiscoveryEntry(DiscoveryType.Item, "$piece_bench", null, 0)
            });
            DiscoveryIconResolver.ResolveAll();

            Assert.Equal(new[] { "Axe icon", "Bench icon", "kept", null }, DiscoveryManager.Entries.Select(e => e.Icon?.name));
            // The entry with an icon already set is counted as missing because its lookup failed,
            // but it keeps that icon.
            Assert.Contains("JOURNAL ICONS | Resolved: 2 | Missing: 2", world.Output);

            // With no ObjectDB, resolving leaves icons null instead of throwing.
            UnityEngine.Object.Destroy(ObjectDB.instance.gameObject);
            DiscoveryManager.Restore(new[] { new DiscoveryEntry(DiscoveryType.Item, "$item_axe", null, 0) });
            DiscoveryIconResolver.ResolveAll();
            Assert.Null(DiscoveryManager.Entries[0].Icon);
        }

        [Fact]
        public void FiltersSearchAndSortPickAndOrderTheRows()
        {
            using World world = new World();
            world.Run(
                "unlock $msg_newmaterial $item_stone Stone",
                "unlock $msg_newmaterial $item_wood Wood",
                "unlock $msg_newmaterial $item_flint Flint",
                "unlock $msg_newmaterial $item_resin Resin",
                "key J");

            // Three rows fit; the fourth is scrolled to.
            Assert.Equal(new[] { "Stone", "Wood", "Flint" }, World.Rows);
            // The scroll slider appears only when there are more rows than the three that fit.
            Assert.Contains(Engine.Drawn, control => control.Kind == "Slider");
            // Each click moves the sort to the next mode (ascending, then descending, then
            // default), and the button shows the mode in force before the click.
            world.Click("Sort: Default");
            Assert.Equal(new[] { "Flint", "Resin", "Stone" }, World.Rows);
            world.Click("Sort: Ascending");
            Assert.Equal(new[] { "Wood", "Stone", "Resin" }, World.Rows);
            world.Click("Sort: Descending");
            Assert.Equal(new[] { "Stone", "Wood", "Flint" }, World.Rows);

            world.Click(string.Empty);
            // Search matches substrings case-insensitively, so "sTO" leaves only Stone and one row
            // needs no slider.
            world.Run("type sTO");
            Assert.Equal(new[] { "Stone" }, World.Rows);
            Assert.DoesNotContain(Engine.Drawn, control => control.Kind == "Slider");
            // Typed text is appended, and "sTOx" matches nothing.
            world.Run("type x");
            Assert.True(world.Shows("No search results found."));
            // When the Unread filter and a search are both active, the unread empty message takes
            // precedence.
            world.Click("Unread (4)");
            Assert.True(world.Shows("No unread discoveries in this category."));

            // Clearing the search brings back the four unread materials, of which three fit.
            world.Click("Clear");
            Assert.Equal(3, World.Rows.Length);
            world.Click("Items (0)");
            // Materials is no longer unread after this round trip through Items, although the tab
            // count still shows all four.
            world.Click("Materials (4)");
            Assert.True(world.Shows("No unread discoveries in this category."));
            world.Click("All (4)");
            Assert.Equal(3, World.Rows.Length);
            // When a category has no entries at all, the general empty message is shown.
            world.Click("Items (0)");
            Assert.True(world.Shows("No discoveries in this category."));
        }

        [Fact]
        public void LauncherClickToleratesJitterWhileADragMovesAndMoveModeNeverToggles()
        {
            using World world = new World();

            // A three-pixel press-move-release stays within the click tolerance, so the launcher
            // opens the journal.
            world.Run("key Tab", "drag 200 1045 203 1045");
            Assert.True(world.Shows("DISCOVERY JOURNAL"));

            // A sixty-pixel drag moves the launcher instead of toggling it, from 128 to 188, and
            // the new position is written to config.
            world.Run("key J", "drag 200 1045 260 1045");
            Assert.False(world.Shows("DISCOVERY JOURNAL"));
            Assert.Equal(188f, world.Find("DISCOVERIES").x);
            Assert.Contains("LauncherX = 188", world.Config);

            // In move mode, clicking the launcher does not close the journal.
            world.Run("key J shift");
            world.Click("MOVE DISCOVERIES");
            Assert.True(world.Shows("MOVE DISCOVERIES"));
            Assert.True(world.Shows("DISCOVERY JOURNAL"));
        }

        [Fact]
        public void SavedPositionsAndScaleAreReadBackClampedOrDefaulted()
        {
            using World world = new World();

            // The stored values are out of range. LauncherX 5000 is clamped to 1635, which puts
            // the launcher's 285-wide right edge at 1920. The negative window X sends the window
            // back to its default position.
            world.Restart(
                "[HUD]\nLauncherX = 5000\nLauncherY = 40\n[UI]\nScale = 3\n[Journal Window]\nPositionX = -1\nPositionY = 100\n");

            Assert.Equal(new Rect(1635f, 40f, 285f, 48f), world.Find("DISCOVERIES"));
            world.Run("key J");
            Assert.Equal(new Vector2(525f, 240f), world.Find("DISCOVERY JOURNAL").position);
        }

        [Fact]
        public void ClosingRestoresTheCursorUnlessAHigherUiOrNoPlayerTakesOver()
        {
            using World world = new World();

            // Opening the journal frees and shows the cursor, and closing it locks and hides the
            // cursor again.
            world.Run("key J");
            Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
            world.Run("key J");
            Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));

            world.Run("key J");
            Player player = Player.m_localPlayer;
            // With no local player, going back leaves the HUD not blocking gameplay input.
            Player.m_localPlayer = null;
            world.Run("back");
            Assert.False(DiscoveryHud.BlocksGameplayInput);
            Player.m_localPlayer = player;
            world.Run("back");
            Assert.False(world.Shows("DISCOVERY JOURNAL"));

            // When Escape hands over to the menu and quit follows, the cursor is left free and
            // visible instead of being relocked.
            world.Run("key J", "key Escape", "quit");
            Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
        }

        /// <summary>
        /// Encodes keys the way the saved lines store them, as base64 of their UTF-8 bytes.
        /// </summary>
        static string Base64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
    }
}
