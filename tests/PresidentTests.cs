using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Card_Games;
using Card_Games.President;
using UnityEngine;
using Xunit;
using static Card_Games.EValue;

namespace Tests
{
    public class PresidentTests
    {
        private static readonly string[] Three = {"Ann", "Bob", "Cid"};

        /// <summary>A round dealt to the players; with more than two, the master restarts once all are in.</summary>
        private static Table Round(params string[] players)
        {
            var table = new Table("President", players.Length == 0 ? new[] {"Ann", "Bob"} : players);
            if (players.Length > 2)
                Command(table, "new");
            table.Wait(12);
            return table;
        }

        private static void Command(Table table, string line, string master = "Ann")
        {
            if (!table.Shown(master, "ConsoleObject"))
                table.Do(master + " OnClick_OpenConsole");
            table.Do(master + " type Console " + line, master + " OnClick_SendCommand");
        }

        private static string Next(Table table, string player) => table.Players(player).Select(p => p.Name).First(n => n != player);

        private static string Count(Table table, string machine, string player) => table.Text(machine, "NbCards", table.Seat(machine, player));

        /// <summary>The round ends at once: the player plays a whole hand of Sevens, or of the value given.</summary>
        private static void Finish(Table table, string player, EValue value = Seven)
        {
            var cards = table.Hand(player).Count;
            table.Rig(player, Enumerable.Repeat(value, cards).ToArray());
            table.Play(player, value, cards);
            table.Wait(2);
        }

        [Fact]
        public void A_game_deals_the_whole_pack_alike_on_every_table()
        {
            var table = Round(Three);
            foreach (var player in Three)
            {
                Assert.Equal(18, table.Hand(player).Count);
                var hand = table.Hand(player).Select(c => (c.Id, (EValue) c.Value)).OrderBy(c => c.Id);
                foreach (var machine in Three)
                {
                    Assert.Equal("18\nCards", Count(table, machine, player));
                    Assert.Equal(hand, table.Players(machine).Single(p => p.Name == player).Hand.Select(c => (c.Uid, c.Value)).OrderBy(c => c.Uid));
                }
            }
            Assert.Equal(2, Three.SelectMany(table.Hand).Count(c => c.Value == (int) Joker));
            Assert.All(table.Players("Ann").SelectMany(p => p.Hand), c =>
                Assert.Equal("Dragons Den " + (c.Value == Joker ? "Joker" : c.Value + " of " + c.Suit), c.GetSprite().name));

            Command(table, "double");
            Command(table, "new");
            table.Wait(14);
            Assert.All(Three, p => Assert.Equal(36, table.Hand(p).Count));
            table.NoErrors();
        }

        [Fact]
        public void A_turn_is_played_by_dragging_cards_to_the_middle_and_confirming_or_by_passing()
        {
            var table = Round();
            var first = table.Current("Ann");
            var second = Next(table, first);
            Assert.True(table.Shown(first, "MiddleIndicator"));
            Assert.False(table.Shown(first, "Pass"));
            Assert.False(table.Shown(second, "MiddleIndicator"));
            var last = table.Hand(first).Last();
            table.Do(first + " drag " + table.Hand(first).Count + " 960 540");
            Assert.True(last.IsInMiddle());
            table.Do(first + " ReplaceMiddle");
            table.Rig(first, Nine, Nine, Four);
            table.Rig(second, Ten, Ten, Five, Eight);

            table.Place(first, Nine, 1);
            Assert.Equal(new[] {Nine, Nine}, table.Lit(first));
            Assert.True(table.Shown(first, "Confirm"));
            table.Place(first, Nine, 1);
            table.Do(first + " OnClick_EndTurn false");
            table.Wait(1);
            foreach (var machine in new[] {first, second})
            {
                Assert.Equal("25\nCards", Count(table, machine, first));
                Assert.Equal(second, table.Current(machine));
                Assert.Equal(2, Table.Field<List<Card>>(table.Get<PresidentHandler>(machine), "_middle").Count(c => c.Value == Nine));
            }

            // The next play takes as many cards, of a value as high or higher.
            Assert.Contains(Ten, table.Lit(second));
            Assert.DoesNotContain(Five, table.Lit(second));
            Assert.DoesNotContain(Eight, table.Lit(second));
            Assert.True(table.Shown(second, "Pass"));
            table.Place(second, Ten, 1);
            table.Do(second + " OnClick_EndTurn true");
            table.Wait(1);
            Assert.False(table.Shown(second, "Pass"));
            Assert.Equal(first, table.Current(second));
            Assert.False(table.Players(second).Single(p => p.Name == second).IsPlaying);

            // A card left in the middle by the Pass goes back to its slot on the next turn.
            table.Do(first + " OnClick_EndTurn true");
            table.Wait(1);
            table.Play(first, Four);
            var index = table.Hand(second).FindIndex(c => c.IsInMiddle());
            var ten = table.Hand(second)[index];
            table.Do(second + " drag " + (index + 1) + " 960 1000");
            Assert.False(ten.IsInMiddle());
            Assert.Equal(index, table.Hand(second).IndexOf(ten));
            table.NoErrors();
        }

        [Fact]
        public void A_full_set_reverses_the_order_of_values()
        {
            var table = Round();
            var first = table.Current("Ann");
            var second = Next(table, first);
            table.Rig(first, Seven, Seven, Seven, Seven, Six, Six, Six, Six);
            table.Rig(second, Five, Five, Five, Five, Nine, Nine, Nine, Nine);
            table.Play(first, Seven, 4);
            Assert.Contains(Five, table.Lit(second));
            Assert.DoesNotContain(Nine, table.Lit(second));

            // Reversed once more: Sixes follow the Fives, Threes don't.
            table.Play(second, Five, 4);
            Assert.Equal(new[] {Six}, table.Lit(first).Distinct());
            table.NoErrors();
        }

        [Fact]
        public void A_square_a_Two_and_a_Joker_close_the_trick_and_a_second_same_value_skips()
        {
            var table = Round();
            var first = table.Current("Ann");
            var second = Next(table, first);
            table.Rig(first, Nine, Nine, Ace, Five, Jack, Two);
            table.Rig(second, Nine, Nine, Two, King, Joker);
            table.Play(first, Nine);
            table.Play(second, Nine);

            // Skipped unless the same value again, or a Two.
            Assert.Equal(new[] {Nine, Two}, table.Lit(first).Distinct());
            table.Play(first, Nine);
            table.Play(second, Nine);
            Assert.Equal(second, table.Current(first));
            Assert.False(table.Shown(second, "Pass"));
            Assert.Empty(Table.Field<List<Card>>(table.Get<PresidentHandler>(first), "_middle"));

            table.Play(second, King);
            Assert.Equal(new[] {Ace, Two}, table.Lit(first).Distinct());
            table.Play(first, Two);
            Assert.Equal(first, table.Current(second));
            table.Play(first, Ace);
            Assert.Equal(new[] {Two}, table.Lit(second));
            table.Play(second, Two);
            Assert.Equal(second, table.Current(first));

            table.Play(second, Joker);
            Assert.Equal(second, table.Current(first));
            Assert.False(table.Shown(second, "Pass"));
            table.NoErrors();
        }

        [Fact]
        public void The_first_to_finish_is_President_and_the_next_round_starts_with_the_exchange()
        {
            var table = Round();
            var president = table.Current("Ann");
            var scum = Next(table, president);
            Finish(table, president);
            foreach (var machine in new[] {president, scum})
            {
                Assert.Equal("President", table.Text(machine, "WinnerText", table.Seat(machine, president)));
                Assert.Equal("Scum", table.Text(machine, "WinnerText", table.Seat(machine, scum)));
            }
            Assert.True(table.Shown("Ann", "NewGame"));
            Assert.False(table.Shown("Bob", "NewGame"));

            // With more ranks on, the President and the Scum give three cards each.
            Command(table, "more");
            table.Do("Ann OnClick_NewGame", "Ann SwitchBack");
            table.Wait(12);
            Assert.All(new[] {president, scum}, m => Assert.Equal("President", table.Text(m, "Rank", table.Seat(m, president))));
            var best = Table.Field<List<int>>(table.Get<InteractiveCardCanvas>(scum), "_middle").ToList();
            Assert.Equal(3, best.Count);
            var given = Give(table, president, 3);
            table.Wait(3);
            foreach (var machine in new[] {president, scum})
            {
                var hands = table.Players(machine).ToDictionary(p => p.Name, p => p.Hand.Select(c => c.Uid).ToList());
                Assert.All(given, id => Assert.Contains(id, hands[scum]));
                Assert.All(best, id => Assert.Contains(id, hands[president]));
            }
            Assert.All(best, id => Assert.Contains(id, table.Hand(president).Select(c => c.Id)));
            Assert.All(given, id => Assert.DoesNotContain(id, table.Hand(president).Select(c => c.Id)));
            Assert.Equal(27, table.Hand(scum).Count);
            table.NoErrors();
        }

        /// <summary>The player drags the first cards of the hand to the middle and gives them.</summary>
        private static List<int> Give(Table table, string player, int count)
        {
            var given = table.Hand(player).Take(count).Select(c => c.Id).ToList();
            foreach (var id in given)
                table.Do(player + " drag " + (table.Hand(player).FindIndex(c => c.Id == id) + 1) + " 960 540");
            table.Do(player + " OnClick_GiveCards");
            return given;
        }

        [Fact]
        public void With_six_players_and_more_ranks_the_Minister_swaps_one_card_with_the_HigherScum()
        {
            var six = new[] {"Ann", "Bob", "Cid", "Dan", "Eve", "Fay"};
            var table = Round(six);
            Command(table, "more");
            // The players finish in turn; from the second on, the ones still holding cards pass to close the trick.
            var ranked = new List<string>();
            foreach (var left in new[] {6, 5, 4, 3, 2})
            {
                ranked.Add(table.Current("Ann"));
                Finish(table, ranked.Last());
                for (var i = 1; left > 2 && left < 6 && i < left; i++)
                    table.Do(table.Current("Ann") + " OnClick_EndTurn true");
            }
            table.Do("Ann OnClick_NewGame", "Ann SwitchBack");
            table.Wait(12);
            var best = Table.Field<List<int>>(table.Get<InteractiveCardCanvas>(ranked[3]), "_middle").ToList();
            Assert.Single(best);
            Give(table, ranked[0], 3);
            Give(table, ranked[1], 2);
            var given = Give(table, ranked[2], 1);
            table.Wait(3);
            foreach (var machine in six)
            {
                var hands = table.Players(machine).ToDictionary(p => p.Name, p => p.Hand.Select(c => c.Uid).ToList());
                Assert.All(hands.Values, h => Assert.Equal(9, h.Count));
                Assert.Equal(given, hands[ranked[3]].Intersect(given));
                Assert.Equal(best, hands[ranked[2]].Intersect(best));
            }
            table.NoErrors();
        }

        [Fact]
        public void Finishing_on_a_Two_makes_Scum()
        {
            var table = Round();
            var first = table.Current("Ann");
            Finish(table, first, Two);
            Assert.Equal("Scum", table.Text(first, "WinnerText", table.Seat(first, first)));
            Assert.Equal("President", table.Text(first, "WinnerText", table.Seat(first, Next(table, first))));
            table.NoErrors();
        }

        [Fact]
        public void The_console_skips_a_turn_and_starts_anew_with_everyone_in_the_room()
        {
            var table = Round();
            // Cid joins while the order runs the other way round, as a round with a Scum may leave it.
            foreach (var machine in new[] {"Ann", "Bob"})
                typeof(PresidentHandler).GetField("_reversed", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(table.Get<PresidentHandler>(machine), true);
            table.Join("Cid");
            table.Wait(2);
            var first = table.Current("Ann");
            var other = first == "Ann" ? "Bob" : "Ann";
            table.Rig(first, Nine);
            table.Play(first, Nine);
            Command(table, "skip");
            Assert.All(new[] {"Ann", "Bob"}, m => Assert.Equal(first, table.Current(m)));
            Assert.False(table.Shown(other, "MiddleIndicator"));
            Assert.False(table.Shown("Bob", "ConsoleObject"));

            // The Nine is still in the middle on Ann's and Bob's tables, not on Cid's, who joined since.
            Command(table, "new");
            table.Wait(12);
            foreach (var machine in Three)
            foreach (var player in table.Players(machine))
            {
                Assert.Equal(table.Players("Ann").Select(p => p.Name), table.Players(machine).Select(p => p.Name));
                Assert.Equal(18, player.Hand.Count);
                Assert.Equal(table.Hand(player.Name).Select(c => c.Id).OrderBy(i => i), player.Hand.Select(c => c.Uid).OrderBy(i => i));
            }
            table.NoErrors();
        }

        [Fact]
        public void A_player_who_joins_sits_out_the_round_and_a_leave_restarts_the_game()
        {
            var table = Round();
            table.Join("Cid");
            table.Wait(2);
            foreach (var machine in Three)
                Assert.Equal(3, table.Players(machine).Count(p => p != null));
            Assert.Empty(table.Hand("Cid"));
            var first = table.Current("Ann");
            table.Rig(first, Nine);
            table.Play(first, Nine);
            Assert.All(new[] {"Ann", "Bob"}, m => Assert.Equal(first == "Ann" ? "Bob" : "Ann", table.Current(m)));

            // Cid is dealt into the next round.
            table.Do(table.Current("Ann") + " OnClick_EndTurn true", first + " OnClick_EndTurn true");
            table.Wait(1);
            Finish(table, first);
            table.Do("Ann OnClick_NewGame", "Ann SwitchBack");
            table.Wait(14);
            Assert.All(Three, p => Assert.Equal(18, table.Hand(p).Count));

            // The master leaves: Bob gets the console, and the game starts over without Ann.
            table.Leave("Ann");
            table.Wait(12);
            Assert.Equal("Launcher", table.Host["Ann"].SceneName);
            Assert.True(table.Shown("Bob", "MasterConsole"));
            Assert.All(new[] {"Bob", "Cid"}, p => Assert.Equal(27, table.Hand(p).Count));

            // Ann comes back and sits out the round; Cid's leave starts it over with Bob and her.
            table.Join("Ann");
            table.Wait(2);
            table.Leave("Cid");
            table.Wait(12);
            Assert.All(new[] {"Ann", "Bob"}, p => Assert.Equal(27, table.Hand(p).Count));

            table.Leave("Ann");
            table.Wait(2);
            Assert.Equal("Launcher", table.Host["Bob"].SceneName);
            table.NoErrors();
        }

        [Fact]
        public void The_hand_reorders_zooms_takes_back_the_middle_hides_and_opens_its_panels()
        {
            var table = Round();
            var first = table.Current("Ann");
            var moved = table.Hand(first)[0].Id;
            table.Do(first + " drag 1 " + table.Hand(first)[3].transform.position.x + " 60");
            Assert.Equal(moved, table.Hand(first)[3].Id);

            var card = table.Hand(first)[0];
            var scale = card.transform.localScale.x;
            table.Host[first].Do(() => card.OnPointerEnter(null));
            Assert.Equal(scale * 1.25f, card.transform.localScale.x, 3);
            table.Host[first].Do(() => card.OnPointerExit(null));
            Assert.Equal(scale, card.transform.localScale.x, 3);

            // Taken back, the cards are out of the play: nothing to confirm, and every card lit again.
            table.Do(first + " drag 1 960 540");
            Assert.True(table.Shown(first, "Confirm"));
            table.Do(first + " ReplaceMiddle");
            Assert.DoesNotContain(table.Hand(first), c => c.IsInMiddle());
            Assert.False(table.Shown(first, "Confirm"));
            Assert.Equal(table.Hand(first).Count, table.Lit(first).Count);

            table.Do(first + " OnClick_ToggleHand true");
            Assert.All(table.Hand(first), c => Assert.False(c.GetComponent<UnityEngine.UI.Image>().enabled));
            Assert.True(table.Shown(first, "ShowButton"));
            table.Do(first + " OnClick_ToggleHand false");
            Assert.All(table.Hand(first), c => Assert.True(c.GetComponent<UnityEngine.UI.Image>().enabled));

            table.Do("Ann OnClick_OpenConsole");
            Assert.True(table.Shown("Ann", "ConsoleObject"));
            table.Do("Ann OnClick_CloseConsole");
            Assert.False(table.Shown("Ann", "ConsoleObject"));

            // An emote shows on the sender's seat, on every table.
            table.Do("Bob OnClick_OpenEmotes", "Bob OnClick_Emote 1", "Bob OnClick_CloseEmote");
            Assert.False(table.Shown("Bob", "Emotes"));
            var emote = table.Objects("Ann", "Emote").Single(o => o.transform.parent.parent.gameObject.name == table.Seat("Ann", "Bob"));
            Assert.Equal("Thumbs up", emote.GetComponent<UnityEngine.UI.Image>().sprite.name);
            table.NoErrors();
        }
    }
}
