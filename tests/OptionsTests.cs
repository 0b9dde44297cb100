/*
 * Drives a table of simulated machines through scripted input lines and checks which named objects
 * are active afterwards. Each line is a machine name followed by a key press or a handler call,
 * sometimes with an argument. Shown and Hidden wrap Table.Shown so that each failing assertion
 * reports the object's name. The tests cover the options menu's panel navigation and its lock
 * against the cheat sheet, the per-machine dark mode setting, the two exit confirmations, and the
 * launcher's round trip, where players leave and then sit at a table again. Most tests end by
 * calling NoErrors on the table.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The options menu that every table has, and the launcher that puts a player at a table.</summary>
    public class OptionsTests
    {
        /// <summary>
        /// Each name is passed as the assertion message, so a failure names the object and not only
        /// its position in the list.
        /// </summary>
        private static void Shown(Table table, string machine, params string[] names) => Assert.All(names, n => Assert.True(table.Shown(machine, n), n));

        private static void Hidden(Table table, string machine, params string[] names) => Assert.All(names, n => Assert.False(table.Shown(machine, n), n));

        [Fact]
        public void Escape_opens_and_closes_the_menu_and_the_panels_step_back_one_level_at_a_time()
        {
            // Ann is the only machine at this President table, so the menu is reached without a
            // second player.
            var table = new Table("President", "Ann");
            table.Do("Ann key Escape");
            // Escape opens the options canvas at its top level, the buttons canvas.
            Shown(table, "Ann", "OptionsCanvas", "ButtonsCanvas");
            table.Do("Ann OnClick_ShowRules");
            Shown(table, "Ann", "RulesCanvas");
            // A panel replaces the buttons canvas rather than stacking over it.
            Hidden(table, "Ann", "ButtonsCanvas");
            table.Do("Ann OnClick_Return", "Ann OnClick_ShowGameOptions", "Ann OnClick_ShowMusicMenu");
            // With no songs in the host's list, the music menu shows NoMusic in place of
            // MusicOptions; the next test checks the opposite case.
            Shown(table, "Ann", "MusicOptionsCanvas", "NoMusic");
            Hidden(table, "Ann", "RulesCanvas", "GameOptionsCanvas", "MusicOptions");
            // Each Return climbs one level: from music to game options, then to the buttons, then
            // out of the menu.
            table.Do("Ann OnClick_Return");
            Shown(table, "Ann", "GameOptionsCanvas");
            table.Do("Ann OnClick_Return");
            Shown(table, "Ann", "ButtonsCanvas");
            table.Do("Ann OnClick_Return");
            Hidden(table, "Ann", "OptionsCanvas");

            // Reopened, the menu starts at the top; the cheat sheet can't be opened over it.
            table.Do("Ann key Escape", "Ann OnClick_ShowExit", "Ann key Escape", "Ann key Escape");
            // The menu was closed with the exit panel open; on reopening it lands on the buttons,
            // and the exit panel is hidden again.
            Shown(table, "Ann", "ButtonsCanvas");
            Hidden(table, "Ann", "ExitCanvas");
            Assert.False(table.Objects("Ann", "CheatSheetButton").Single().GetComponent<Button>().interactable);
            // Escape first closes the menu, so the cheat sheet toggle can be used.
            table.Do("Ann key Escape", "Ann OnClick_ToggleCheatSheet");
            Shown(table, "Ann", "CheatSheet");
            // The lock works both ways: while the cheat sheet is up, the options button is
            // disabled.
            Assert.False(table.Objects("Ann", "OptionsButton").Single().GetComponent<Button>().interactable);
            // Nor Escape the menu over the cheat sheet.
            table.Do("Ann key Escape");
            Shown(table, "Ann", "CheatSheet", "Background");
            Hidden(table, "Ann", "OptionsCanvas");
            table.NoErrors();
        }

        [Fact]
        public void The_music_options_show_only_with_songs_in_the_list()
        {
            var table = new Table("Poker");
            // The song is added to the host before Ann joins, so her table opens with a non-empty
            // list.
            table.Host.Songs.Add("Lounge");
            table.Join("Ann");
            table.Do("Ann key Escape", "Ann OnClick_ShowGameOptions", "Ann OnClick_ShowMusicMenu");
            Shown(table, "Ann", "MusicOptions");
            Hidden(table, "Ann", "NoMusic");
        }

        [Fact]
        public void Dark_mode_is_kept_for_the_machine_and_applied_when_a_table_opens()
        {
            var table = new Table("Poker", "Ann", "Bob");
            table.Do("Ann key Escape", "Ann OnClick_ShowGameOptions", "Ann DarkModeToggle.OnPointerClick");
            // Only Ann's background changes, and Bob's keeps its own green value, so the setting
            // is not shared with other machines.
            Assert.Equal(0.184f, table.Objects("Ann", "GameBackground").Single().GetComponent<RawImage>().color.g);
            Assert.Equal(0.77f, table.Objects("Bob", "GameBackground").Single().GetComponent<RawImage>().color.g);
            // Ann leaves the room through the exit panel; CheckExit false chooses leaving the room
            // over closing the game, as the next test shows.
            table.Do("Ann OnClick_Return", "Ann OnClick_ShowExit", "Ann OnClick_CheckExit false", "Ann OnClick_Leave");
            table.Join("Ann");
            // After Ann rejoins, both the toggle and the background come back dark without any
            // click.
            Assert.True(table.Objects("Ann", "DarkModeToggle").Single().GetComponent<Toggle>().isOn);
            Assert.Equal(0.184f, table.Objects("Ann", "GameBackground").Single().GetComponent<RawImage>().color.g);
            table.NoErrors();
        }

        [Fact]
        public void Leaving_the_room_or_closing_the_game_takes_a_confirmation()
        {
            var table = new Table("Poker", "Ann", "Bob", "Cid");
            table.Do("Ann key Escape", "Ann OnClick_ShowExit", "Ann OnClick_CheckExit false");
            Assert.Equal("Are you sure you want to leave the room?", table.Text("Ann", "LeaveText"));
            // GoBack dismisses the confirmation without acting, so Ann stays in the Poker scene.
            table.Do("Ann OnClick_GoBack");
            Hidden(table, "Ann", "LeaveBackground");
            Assert.Equal("Poker", table.Host["Ann"].SceneName);
            table.Do("Ann OnClick_CheckExit false", "Ann OnClick_Leave");
            Assert.Equal("Launcher", table.Host["Ann"].SceneName);

            // With true, the same panel asks to close the game, and confirming removes Bob's
            // machine from the host entirely.
            table.Do("Bob key Escape", "Bob OnClick_ShowExit", "Bob OnClick_CheckExit true");
            Assert.Equal("Are you sure you want to close the game?", table.Text("Bob", "LeaveText"));
            table.Do("Bob OnClick_Leave");
            Assert.Null(table.Host["Bob"]);

            // Cid is told once the deal is done: two players left end the game.
            table.Wait(1);
            Assert.Equal("Launcher", table.Host["Cid"].SceneName);
            // The flag starts true so that the assertion below still fails if the lambda never
            // runs on Cid's machine.
            var inRoom = true;
            table.Host["Cid"].Do(() => inRoom = PhotonNetwork.InRoom);
            Assert.False(inRoom);
            table.NoErrors();
        }

        [Fact]
        public void The_launcher_puts_the_players_at_the_table_of_their_room_and_takes_them_back()
        {
            var table = new Table("Poker", "Ann", "Bob");
            // The second round proves that players sent back to the launcher can be seated again
            // and dealt a fresh hand.
            for (var round = 0; round < 2; round++)
            {
                table.Wait(1);
                foreach (var machine in new[] {"Ann", "Bob"})
                {
                    // Every machine must show a seat for both players and two cards in each hand.
                    Assert.NotNull(table.Seat(machine, "Ann"));
                    Assert.NotNull(table.Seat(machine, "Bob"));
                    Assert.All(table.Players(machine), p => Assert.Equal(2, p.Hand.Count));
                }

                // Two players left end the game: both go back to the launcher, and can join again.
                table.Leave("Ann");
                table.Wait(1);
                Assert.Equal("Launcher", table.Host["Ann"].SceneName);
                Assert.Equal("Launcher", table.Host["Bob"].SceneName);
                table.Join("Ann");
                table.Join("Bob");
            }
            table.NoErrors();
        }
    }
}
