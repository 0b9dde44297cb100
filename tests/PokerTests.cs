/*
 * Plays hands of Poker between simulated machines and checks the tokens, bids, pot, river and
 * dealer that each machine displays; the last tests check the hand ranking in HandCheck directly.
 * Hand builds a table and waits for the first deal. Bet and Command drive the current player's bid
 * panel and the master's console through scripted input lines, and Dealer, Tokens and Bid read the
 * shown state back. Private fields such as Order and _river are read through Table.Field to
 * compare the handler's state with what is displayed. The HandCheck tests build players from short
 * card codes with an empty river, so each hand's own cards are ranked.
 */
using System.Collections.Generic;
using System.Linq;
using Card_Games;
using Card_Games.Poker;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PokerTests
    {
        /// <summary>
        /// Other picks from this list, so it only works in tests that seat exactly these two
        /// players.
        /// </summary>
        private static readonly string[] Names = {"Ann", "Bob"};

        private static Table Hand(params string[] players)
        {
            // An empty argument list falls back to Names; the wait lets the first deal happen
            // before any test reads the table.
            var table = new Table("Poker", players.Length == 0 ? Names : players);
            table.Wait(2);
            return table;
        }

        /// <summary>
        /// Reads the Tokens label inside the player's seat object on the given machine, so each
        /// machine's view is checked on its own.
        /// </summary>
        private static string Tokens(Table table, string machine, string player) => table.Text(machine, "Tokens", table.Seat(machine, player));

        /// <summary>
        /// At showdown the CurrentBid label shows the hand's name in place of the bid, as the river
        /// test checks.
        /// </summary>
        private static string Bid(Table table, string machine, string player) => table.Text(machine, "CurrentBid", table.Seat(machine, player));

        private static string Other(string player) => Names.First(n => n != player);

        /// <summary>The dealer is the last seat in the turn order.</summary>
        private static string Dealer(Table table, string machine) =>
            table.Players(machine)[Table.Field<List<int>>(table.Get<PokerHandler>(machine), "Order").Last()].Name;

        /// <summary>
        /// The console belongs to the master machine, Ann by default; after Ann leaves, the join
        /// test passes Bob.
        /// </summary>
        private static void Command(Table table, string line, string master = "Ann") =>
            table.Do(master + " type Console " + line, master + " OnClick_SendCommand");

        /// <summary>The current player bids what the panel shows, after raising it as many times as asked.</summary>
        private static void Bet(Table table, int raises = 0, string machine = "Ann")
        {
            // The current player is read from the given machine's view, but the clicks go to that
            // player's own machine, the only one that shows the bid panel.
            var player = table.Current(machine);
            for (var i = 0; i < raises; i++)
                table.Do(player + " OnClick_Raise");
            // EndTurn true submits the bid; EndTurn false, used elsewhere, folds.
            table.Do(player + " OnClick_EndTurn true");
        }

        [Fact]
        public void A_hand_starts_when_the_second_player_is_in()
        {
            var table = Hand();
            foreach (var machine in Names)
            {
                var dealer = Dealer(table, machine);
                Assert.True(table.Shown(machine, "DealerToken"));
                Assert.True(table.Objects(machine, "DealerToken").Single(o => o.activeInHierarchy).transform.parent.gameObject.name == table.Seat(machine, dealer));
                // From 10 000 each, the dealer posts 100 and the other player 50, leaving 9 900
                // and 9 950 and a pot of 150.
                Assert.Equal("Tokens : 9 900", Tokens(table, machine, dealer));
                Assert.Equal("Bid : 100", Bid(table, machine, dealer));
                Assert.Equal("Tokens : 9 950", Tokens(table, machine, Other(dealer)));
                Assert.Equal("Bid : 50", Bid(table, machine, Other(dealer)));
                Assert.Equal("Current Pot : 150 Tokens", table.Text(machine, "PotText"));
                foreach (var player in table.Players(machine))
                {
                    Assert.Equal(2, player.Hand.Count);
                    // A machine shows its own player's cards face up, named as value of suit, and
                    // every other hand as a card back.
                    Assert.All(player.Hand, c => Assert.Equal(player.Name == machine ? c.Value + " of " + c.Suit : "Card back", c.GetComponent<SpriteRenderer>().sprite.name));
                }
            }
            table.NoErrors();
        }

        [Fact]
        public void A_bid_goes_from_a_call_by_the_smallest_raise_and_the_step_up_to_all_tokens()
        {
            var table = Hand();
            // The panel opens at 50, the call that matches the dealer's 100, so the player acting
            // first is the non-dealer.
            var player = table.Current("Ann");
            Assert.True(table.Shown(player, "BidPanel"));
            Assert.False(table.Shown(Other(player), "BidPanel"));
            Assert.Equal("50", table.Text(player, "BidText", "BidPanel"));
            // Lower never goes below the call.
            table.Do(player + " OnClick_Lower");
            Assert.Equal("50", table.Text(player, "BidText", "BidPanel"));
            // Two raises give 200: the first adds the smallest raise of 100 to the call, and the
            // second adds a step of 50. Lowering retraces to 150, then drops straight back to the
            // call.
            table.Do(player + " OnClick_Raise", player + " OnClick_Raise");
            Assert.Equal("200", table.Text(player, "BidText", "BidPanel"));
            table.Do(player + " OnClick_Lower");
            Assert.Equal("150", table.Text(player, "BidText", "BidPanel"));
            table.Do(player + " OnClick_Lower");
            Assert.Equal("50", table.Text(player, "BidText", "BidPanel"));
            // The clicks are queued without waiting and then one frame is run, to show that the
            // bid stops at the player's 9 950 tokens.
            for (var i = 0; i < 200; i++)
                table.Host.Click(table.Host[player], "OnClick_Raise");
            table.Host.Frames(1);
            Assert.Equal("9 950", table.Text(player, "BidText", "BidPanel"));
            // Two lowers from 9 950 leave 9 850, so the bid becomes 50 + 9 850 = 9 900, with 100
            // tokens left and a pot of 9 900 + 100 = 10 000.
            table.Do(player + " OnClick_Lower", player + " OnClick_Lower", player + " OnClick_EndTurn true");
            foreach (var machine in Names)
            {
                Assert.Equal("Tokens : 100", Tokens(table, machine, player));
                Assert.Equal("Bid : 9 900", Bid(table, machine, player));
                Assert.Equal("Current Pot : 10 000 Tokens", table.Text(machine, "PotText"));
                Assert.Equal(Other(player), table.Current(machine));
            }
            Assert.False(table.Shown(player, "BidPanel"));

            // The other player folds: the last player left takes the pot.
            table.Do(Other(player) + " OnClick_EndTurn false");
            table.Wait(2);
            foreach (var machine in Names)
            {
                // The winner adds the 10 000 pot to 100 for 10 100; the dealer who folded keeps 10
                // 000 minus the 100 already bid.
                Assert.Equal("Tokens : 10 100", Tokens(table, machine, player));
                Assert.Equal("Tokens : 9 900", Tokens(table, machine, Other(player)));
                Assert.True(table.Shown(machine, "Winner"));
            }
            // NewGame is checked on Ann's machine, the one that clicks it in later tests.
            Assert.True(table.Shown("Ann", "NewGame"));
            table.NoErrors();
        }

        [Fact]
        public void The_river_comes_after_each_round_and_the_showdown_pays_the_best_hand()
        {
            var table = Hand();
            // The first player calls 50 and the dealer bids what its panel shows; the pot stays at
            // 200 on every street, so no later bet adds to it.
            Bet(table);
            Bet(table);
            // The river holds 3, then 4, then 5 visible cards; the Where drops the empty slots.
            foreach (var cards in new[] {3, 4, 5})
            {
                table.Wait(4);
                foreach (var machine in Names)
                {
                    var river = Table.Field<Card[]>(table.Get<PokerHandler>(machine), "_river").Where(c => c != null).ToList();
                    Assert.Equal(cards, river.Count);
                    Assert.All(river, c => Assert.NotEqual("Card back", c.GetComponent<SpriteRenderer>().sprite.name));
                    Assert.Equal("Current Pot : 200 Tokens", table.Text(machine, "PotText"));
                }
                Bet(table);
                Bet(table);
            }
            table.Wait(3);
            foreach (var machine in Names)
            {
                // CheckWinner fills best with one hand code per player, in the order of the
                // players list, and returns the winners' indexes.
                var best = new List<HandCheck.HandCode>();
                var winners = HandCheck.CheckWinner(table.Players(machine), Table.Field<Card[]>(table.Get<PokerHandler>(machine), "_river"), best);
                foreach (var player in table.Players(machine))
                {
                    var index = table.Players(machine).IndexOf(player);
                    // Each hand code is shown under its enum name, except DoublePair, which is
                    // displayed as Double Pair.
                    var shown = best[index] == HandCheck.HandCode.DoublePair ? "Double Pair" : best[index].ToString();
                    Assert.Equal(shown, Bid(table, machine, player.Name));
                    Assert.All(player.Hand, c => Assert.NotEqual("Card back", c.GetComponent<SpriteRenderer>().sprite.name));
                    // Each player paid 100 into the 200 pot, so a sole winner ends at 9 900 + 200
                    // = 10 100 and a split pays 100 each, back to 10 000.
                    var expected = 9900 + (winners.Contains(index) ? 200 / winners.Count : 0);
                    Assert.Equal("Tokens : " + Utilities.FormatNum.Format((uint) expected), Tokens(table, machine, player.Name));
                }
            }
            table.NoErrors();
        }

        [Fact]
        public void The_next_hand_moves_the_dealer_keeps_the_tokens_and_leaves_out_broke_players()
        {
            var players = new[] {"Ann", "Bob", "Cid", "Dan"};
            var table = new Table("Poker", players);
            table.Wait(3);
            // Three console folds leave one player, which ends the hand.
            for (var i = 1; i < players.Length; i++)
                Command(table, "fold");
            table.Wait(2);

            // The two seats after the dealer are broke: the dealer token and the blinds go to players who hold tokens.
            var order = Table.Field<List<int>>(table.Get<PokerHandler>("Ann"), "Order").Select(s => table.Players("Ann")[s].Name).ToList();
            Command(table, "set " + order[0] + " 0");
            Command(table, "set " + order[1] + " 0");
            // Tokens are read before the new hand so that the blinds can be traced: each player's
            // new tokens plus what they paid must equal this value.
            var before = table.Players("Ann").ToDictionary(p => p.Name, p => ((PokerPlayer) p).Tokens);
            table.Do("Ann OnClick_NewGame", "Ann SwitchBack");
            table.Wait(2);
            Assert.False(table.Shown("Ann", "NewGame"));
            foreach (var machine in players)
            {
                // The two broke seats are skipped, so the dealer token goes to the third seat of
                // the old order.
                Assert.Equal(order[2], Dealer(table, machine));
                Assert.All(table.Players(machine).Where(p => order.IndexOf(p.Name) < 2), p => Assert.Empty(p.Hand));
                foreach (PokerPlayer player in table.Players(machine))
                    Assert.Equal(before[player.Name], player.Tokens + player.Paid);
                // Only the two blinds, 50 and 100, are paid at the start, whoever holds them.
                Assert.Equal(150, table.Players(machine).Sum(p => ((PokerPlayer) p).Paid));
            }
            table.NoErrors();
        }

        [Fact]
        public void A_player_joins_with_the_tokens_kept_and_two_players_left_end_the_game()
        {
            var table = Hand();
            // The first player raises twice, bidding 50 + 200, and the other folds, so the tokens
            // differ when the second hand starts.
            Bet(table, 2);
            table.Do(table.Current("Ann") + " OnClick_EndTurn false");
            table.Wait(2);
            table.Do("Ann OnClick_NewGame", "Ann SwitchBack");
            table.Wait(2);
            Bet(table);
            Bet(table);
            table.Wait(4);
            // The flop has been dealt before Cid joins, as the first river card shows.
            Assert.NotNull(Table.Field<Card[]>(table.Get<PokerHandler>("Ann"), "_river")[0]);

            // Cid joins after the flop: the hand starts over with the tokens everyone had at its start.
            var tokens = table.Players("Ann").ToDictionary(p => p.Name, p => ((PokerPlayer) p).TurnTokens);
            tokens["Cid"] = 10000;
            table.Join("Cid");
            table.Wait(3);
            foreach (var machine in tokens.Keys)
            {
                // Every machine lists the players in the same order as Ann's.
                Assert.Equal(table.Players("Ann").Select(p => p.Name), table.Players(machine).Select(p => p.Name));
                foreach (PokerPlayer player in table.Players(machine))
                {
                    Assert.Equal(2, player.Hand.Count);
                    Assert.Equal(tokens[player.Name], player.Tokens + player.Paid);
                }
            }

            // The first to act calls, the next raises, and the first leaves: the turn stays with the third, whose call ends the round.
            var leaver = table.Current("Cid");
            Bet(table, 0, "Cid");
            var raiser = table.Current("Cid");
            Bet(table, 1, "Cid");
            var next = table.Current("Cid");
            // The raiser has already acted, so after the leaver goes the turn stays with next, who
            // only has to call the raise.
            table.Leave(leaver);
            table.Wait(1);
            Assert.Equal("Launcher", table.Host[leaver].SceneName);
            var rest = new List<string> {raiser, next};
            Assert.All(rest, m => Assert.Equal(next, table.Current(m)));
            table.Do(next + " OnClick_EndTurn true");
            table.Wait(3);
            // The hand started over when Cid joined, so closing this first round deals the flop of
            // 3 cards.
            Assert.All(rest, m => Assert.Equal(3, Table.Field<Card[]>(table.Get<PokerHandler>(m), "_river").Count(c => c != null)));
            // The master console moves to Bob only if Ann was the one who left.
            Assert.Equal(leaver == "Ann", table.Shown("Bob", "MasterConsole"));

            // The console passes over the empty seat: a name nobody has changes nothing, a player's tokens change.
            var master = leaver == "Ann" ? "Bob" : "Ann";
            // The ?. skips the empty seat, which is left as null in the players list.
            var tokensOf = (string m) => ((PokerPlayer) table.Players(m).Single(p => p?.Name == next)).Tokens;
            var had = tokensOf(master);
            // Zed holds no seat, so only the second command changes tokens: next ends one above
            // what the master saw.
            Command(table, "add Zed 1", master);
            Command(table, "add " + next + " 1", master);
            Assert.All(rest, m => Assert.Equal(had + 1, tokensOf(m)));

            // Once next leaves, the raiser is alone at the table and is sent back to the launcher.
            table.Leave(next);
            table.Wait(2);
            Assert.Equal("Launcher", table.Host[raiser].SceneName);
            table.NoErrors();
        }

        //-------------------------- HandCheck

        /// <summary>Cards such as "Ah Td 2c": the value, then the suit.</summary>
        private static CardPlayer Holding(string cards)
        {
            // The player is built outside any table, because HandCheck only needs its hand.
            var player = new PokerPlayer("p", "p", 0);
            foreach (var code in cards.Split(' '))
            {
                var card = new GameObject("card").AddComponent<Card>();
                // The index of the value character is cast to EValue, so the enum has to list the
                // values from 2 up to the ace in this order; the suit index follows h, d, s, c in
                // the same way.
                card.Value = (EValue) "23456789TJQKA".IndexOf(code[0]);
                card.Suit = (ESuit) "hdsc".IndexOf(code[1]);
                player.Hand.Add(card);
            }
            return player;
        }

        /// <summary>
        /// A null hand stands for an empty seat, and the empty river means each seven-card hand is
        /// ranked on its own.
        /// </summary>
        private static List<int> Winners(List<HandCheck.HandCode> best, params string[] hands) =>
            HandCheck.CheckWinner(hands.Select(h => h == null ? null : Holding(h)).ToList(), new Card[0], best);

        [Fact]
        public void Each_hand_beats_the_one_below_it()
        {
            string[] hands =
            {
                "2h 4d 6s 8c Th Qd Ks",
                "2h 2d 6s 8c Th Qd Ks",
                "2h 2d 6s 6c Th Qd Ks",
                "2h 2d 2s 8c Th Qd Ks",
                "2h 3d 4s 5c 6h Qd Ks",
                "2h 4h 6h 8h Th Qd Ks",
                "2h 2d 2s Kc Th Qd Ks",
                "2h 2d 2s 2c Th Qd Ks",
                "9h Th Jh Qh Kh 2d 3s"
            };
            // The hands rise from high card to straight flush, each one code higher than the last,
            // so the second of each pair wins; for i = 0, best holds codes 1 and 2.
            for (var i = 0; i + 1 < hands.Length; i++)
            {
                var best = new List<HandCheck.HandCode>();
                Assert.Equal(new[] {1}, Winners(best, hands[i], hands[i + 1]));
                Assert.Equal(new[] {(HandCheck.HandCode) (i + 1), (HandCheck.HandCode) (i + 2)}, best);
            }
        }

        [Fact]
        public void Ties_are_broken_by_the_cards_that_count_and_a_true_tie_splits()
        {
            var best = new List<HandCheck.HandCode>();
            // Both players hold a pair of kings, and the third player's ten beats the nine; the
            // null seat is ranked Unknown and does not win.
            Assert.Equal(new[] {2}, Winners(best, "Kh Kd 9s 7c 5h 3d 2s", null, "Kc Ks Ts 7h 5c 3h 2d"));
            Assert.Equal(HandCheck.HandCode.Unknown, best[1]);
            // The top pairs are both nines, so the second pair decides: fours beat threes.
            Assert.Equal(new[] {0}, Winners(new List<HandCheck.HandCode>(), "9h 9d 4s 4c Ah 3d 2s", "9c 9s 3h 3c Ad Kd Qs"));
            // Only the best five cards count, A K 9 7 5 on both sides, so the three against the
            // four does not break the tie.
            Assert.Equal(new[] {0, 1}, Winners(new List<HandCheck.HandCode>(), "Ah Kd 9s 7c 5h 3d 2s", "Ad Kc 9h 7s 5c 4d 2h"));

            // Ace to Five is the lowest straight.
            best.Clear();
            // Ace to five is still a straight, but it loses to two to six.
            Assert.Equal(new[] {1}, Winners(best, "Ah 2d 3s 4c 5h 9d Js", "2h 3d 4s 5c 6h 9c Jh"));
            Assert.Equal(HandCheck.HandCode.Straight, best[0]);
            best.Clear();
            // The low straight still beats three kings.
            Assert.Equal(new[] {0}, Winners(best, "Ah 2d 3s 4c 5h 9d Js", "Kh Kd Ks 8c 5d 9c 2h"));
            Assert.Equal(new[] {HandCheck.HandCode.Straight, HandCheck.HandCode.Triple}, best);
            // Ace to five in hearts is a straight flush, and it beats four kings.
            Assert.Equal(new[] {0}, Winners(new List<HandCheck.HandCode>(), "Ah 2h 3h 4h 5h Kd Ks", "Kh Kd Ks Kc 5d 9c 2h"));
        }
    }
}
