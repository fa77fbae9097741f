/*
 * Drives the friends screens of a real game session against the test server, with bots as the
 * other players. Each test starts from Game.Home and befriends or challenges the game's player
 * from a bot over the wire. It then checks both sides: the game through its UI paths, and the bot
 * through the OnFriends and OnMsg calls the server makes on it. The helpers are built in order:
 * NewBot names the player, Befriend sends a request and accepts it on the bubble, and most tests
 * begin from Befriend.
 */
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using Xunit;

public class FriendsTests
{
    static void OpenFriends(Game game)
    {
        game.Click("btnFriends");
        // The list only counts as open once no modal wait remains. Clicks made earlier could land
        // while a modal wait is still active.
        game.RunUntil(() => Commands.Find("friendui") != null && !GRoot.inst.modalWaiting, 5, "the friend list");
    }

    /// <summary>
    /// The friends in a list the server sent, as (no, name, online, invite, msg).
    /// </summary>
    static List<Dictionary<string, object>> Infos(List<object> args)
    {
        // The first argument is the whole friend list, with each entry a dictionary. An empty list
        // gives an empty result, which the removal and rejection tests assert.
        return ((List<object>)args[0]).Cast<Dictionary<string, object>>().ToList();
    }

    /// <summary>
    /// A bot whose player is named as its account, as the game shows it.
    /// </summary>
    static Bot NewBot()
    {
        Bot bot = new Bot();
        // The game shows names through this nickname. Without this call, asserts comparing list
        // titles with bot.Name would not match.
        bot.Call("ReqSetInfo", (byte)SetInfoHead.NickName, bot.Name);
        return bot;
    }

    /// <summary>
    /// A bot whose request the game accepts on its bubble.
    /// </summary>
    static Bot Befriend(Game game)
    {
        Bot bot = NewBot();
        // Flag 0 makes a request, which the game shows as the talk_2 bubble. Flag 1 accepts a
        // request, as in the first test.
        bot.Call("ReqFriendAdd", Player.Mine.No, (byte)0);
        game.Click("talk_2/button_yes");
        // Waiting for the bot's list to hold the game's player ensures the friendship is stored
        // before the test goes on.
        bot.WaitCall("OnFriends", a => Infos(a)[0]["name"].Equals(Player.Mine.Name));
        return bot;
    }

    static string Tr(string key, params object[] args)
    {
        return string.Format(I18NResource.GetText(key), args);
    }

    [Fact]
    public void AddByNumberRefusesABadNumberAndTheAcceptedFriendIsListed()
    {
        Game game = Game.Home();
        using (Bot bot = NewBot())
        {
            OpenFriends(game);
            game.Click("button_add");
            game.Click("window_friends_add/button_confirm");
            // An empty number is refused with the same message as a malformed one.
            Assert.Equal(Tr("Please Input the Right No."), game.Text("window_key_0/title"));
            // Game time passes before the next try.
            game.Run(2.5f);
            game.Type("window_friends_add/txtNo", "12x");
            game.Click("window_friends_add/button_confirm");
            Assert.Equal(Tr("Please Input the Right No."), game.Text("window_key_0/title"));
            // Padding spaces around the number are still accepted, so the input is trimmed before
            // it is checked.
            game.Type("window_friends_add/txtNo", " " + bot.No + " ");
            game.Click("window_friends_add/button_confirm");
            Assert.Null(Commands.Find("window_friends_add"));
            Dictionary<string, object> request = Infos(bot.WaitCall("OnFriends"))[0];
            Assert.Equal(Player.Mine.No, request["no"]);
            // On the bot's side, the game's player arrives with invite 1, meaning a pending
            // request, until the bot answers with flag 1.
            Assert.Equal((byte)1, request["invite"]);
            bot.Call("ReqFriendAdd", Player.Mine.No, (byte)1);
            game.RunUntil(() => Commands.Find("friends_list/0/title")?.text == bot.Name, 5, "the new friend");
            Assert.Equal("No." + bot.No, game.Text("friends_list/0/word_identifier"));
            Assert.Equal(Tr("fight"), game.Text("friends_list/0/button_fight/title"));
        }
    }

    [Fact]
    public void ARequestBubbleAcceptsAndAnotherRejects()
    {
        Game game = Game.Home();
        using (Bot friend = Befriend(game))
        using (Bot stranger = NewBot())
        {
            // Befriend has already answered its own bubble, so the stranger's request is the only
            // one showing.
            Assert.Null(Commands.Find("talk_2"));
            stranger.Call("ReqFriendAdd", Player.Mine.No, (byte)0);
            Assert.Equal(Tr("Accept Add Friend Request from {0}", stranger.Name), game.Text("talk_2/title"));
            game.Click("talk_2/button_no");
            Assert.Null(Commands.Find("talk_2"));
            stranger.Call("ReqFriends", (byte)1);
            Assert.Empty(Infos(stranger.WaitCall("OnFriends")));
            friend.Call("ReqFriends", (byte)1);
            // Single checks that the friend has exactly the game's player. The rejected stranger
            // was not added anywhere.
            Assert.Equal(Player.Mine.No, Infos(friend.WaitCall("OnFriends")).Single()["no"]);
            OpenFriends(game);
            Assert.Equal(friend.Name, game.Text("friends_list/0/title"));
            Assert.Null(Commands.Find("friends_list/1"));
        }
    }

    [Fact]
    public void ChatIsSentMaskedAndAChatBubbleOpensTheChatWindow()
    {
        Game game = Game.Home();
        using (Bot bot = Befriend(game))
        {
            OpenFriends(game);
            game.Click("friends_list/0/title");
            Assert.Equal(bot.Name, game.Text("chatui/word_state"));
            game.Type("chatui/button_input", "you shit 傻瓜");
            game.Click("chatui/button_send");
            // Masking keeps word lengths. The four-letter word and the two characters each become
            // that many asterisks, and other text is left as it is.
            Assert.Equal("you **** **", game.Text("chatui/list_talking/0/title_1"));
            Assert.Equal(string.Empty, game.Text("chatui/button_input"));
            // The bot receives the masked text, never the typed one, in the msg field of
            // OnFriends.
            Assert.Equal("you **** **", Infos(bot.WaitCall("OnFriends"))[0]["msg"]);
            game.Click("chatui/button_back");
            bot.Call("ReqChatSend", Player.Mine.No, "hi there");
            Assert.Equal("hi there", game.Text("talk_1/title"));
            Assert.Equal(bot.Name, game.Text("talk_1/word_name"));
            // The incoming chat both raises the talk_1 bubble and marks the sender's row in the
            // friend list as new.
            Assert.NotNull(Commands.Find("friendui/friends_list/0/new"));
            game.Click("talk_1");
            // Row 1 holds the incoming line, because row 0 is the line the game's player sent
            // earlier.
            Assert.Equal("hi there", game.Text("chatui/list_talking/1/title"));
            game.Run(3);
            Assert.Null(Commands.Find("talk_1"));
        }
    }

    [Fact]
    public void RemoveModeAndItsConfirmRemoveTheFriend()
    {
        Game game = Game.Home();
        using (Bot bot = Befriend(game))
        {
            OpenFriends(game);
            game.Click("button_remove");
            // Remove mode reuses each row's fight button, relabelled.
            Assert.Equal(Tr("remove"), game.Text("friends_list/0/button_fight/title"));
            game.Click("friends_list/0/button_fight");
            Assert.Equal(Tr("Are you sure you want to remove {0}", bot.Name), game.Text("window_key_2/title"));
            game.Click("window_key_2/button_cancel");
            Assert.NotNull(Commands.Find("friends_list/0"));
            game.Click("friends_list/0/button_fight");
            game.Click("window_key_2/button_confirm");
            Assert.Null(Commands.Find("friends_list/0"));
            bot.Call("ReqFriends", (byte)1);
            Assert.Empty(Infos(bot.WaitCall("OnFriends")));
        }
    }

    [Fact]
    public void AChallengeWaitsAndIsRefusedCancelledOrAccepted()
    {
        Game game = Game.Home();
        using (Bot bot = Befriend(game))
        {
            OpenFriends(game);
            game.Click("friends_list/0/button_fight");
            Assert.Equal(Tr("Waiting for accept."), game.Text("window_key_1/title"));
            // The bot gets the challenge as OnMsg code 1, whose text is "no:name" of the
            // challenger.
            Assert.Equal(Player.Mine.No + ":" + Player.Mine.Name, bot.WaitCall("OnMsg", a => (ushort)a[0] == 1)[1]);
            bot.Call("ReqFightWithFriend", Player.Mine.No, (byte)4);
            game.RunUntil(() => game.Text("window_key_1/title").Contains(bot.Name), 5, "the refusal");
            game.Click("window_key_1/button_confirm");
            // Click waits for its path to show. So this second confirm needs a window_key_1 again
            // after the first one closes.
            game.Click("window_key_1/button_confirm");
            game.Click("friends_list/0/button_fight");
            bot.WaitCall("OnMsg", a => (ushort)a[0] == 1);
            // Confirming the waiting window cancels the challenge.
            game.Click("window_key_1/button_confirm");
            Assert.Null(Commands.Find("window_key_1"));
            game.Run(0.3f);
            // This acceptance comes after the cancel, and the next assert shows it starts no
            // match.
            bot.Call("ReqFightWithFriend", Player.Mine.No, (byte)3);
            game.Run(1);
            Assert.False(Player.Mine.IsFighting);
            game.Click("friends_list/0/button_fight");
            bot.WaitCall("OnMsg", a => (ushort)a[0] == 1);
            bot.Call("ReqFightWithFriend", Player.Mine.No, (byte)3);
            // Only an acceptance made while the challenge is still waiting starts the match. The
            // match closes the friend list and the waiting window.
            game.RunUntil(() => Player.Mine.IsFighting && Commands.Find("gameUI") != null, 10, "the match");
            Assert.Null(Commands.Find("friendui"));
            Assert.Null(Commands.Find("window_key_1"));
        }
    }

    [Fact]
    public void AChallengeBubbleRefusesOrAcceptsAMatch()
    {
        Game game = Game.Home();
        using (Bot bot = Befriend(game))
        {
            bot.Call("ReqFightWithFriend", Player.Mine.No, (byte)1);
            Assert.Equal(Tr("Accept challenge from {0} ?", bot.Name), game.Text("talk_2/title"));
            game.Click("talk_2/button_no");
            // A refused bubble reaches the challenger as OnMsg code 5, with the refuser's name in
            // its text.
            Assert.Contains(Player.Mine.Name, (string)bot.WaitCall("OnMsg", a => (ushort)a[0] == 5)[1]);
            bot.Call("ReqFightWithFriend", Player.Mine.No, (byte)1);
            game.Click("talk_2/button_yes");
            game.RunUntil(() => Player.Mine.IsFighting && Commands.Find("gameUI") != null, 10, "the match");
            // OnLeftTime reaching the bot shows it is in the same match.
            bot.WaitCall("OnLeftTime");
            Assert.Null(Commands.Find("talk_2"));
        }
    }

    [Fact]
    public void BubblesComeOneAtATimeAndARepeatedInviteIsDropped()
    {
        Game game = Game.Home();
        using (Bot bot = Befriend(game))
        {
            // These server commands send challenges in the "no:name" form seen by the bot above.
            // The second amy line repeats the first.
            foreach (string line in new[] { "msg {0} 1 7:amy", "msg {0} 1 7:amy", "msg {0} 1 8:ben" })
            {
                Game.Server.Command(string.Format(line, Player.Mine.No));
            }
            bot.Call("ReqChatSend", Player.Mine.No, "one");
            // The chat arrives while challenge bubbles are queued, so it waits behind them rather
            // than showing.
            game.Run(0.5f);
            Assert.Contains("amy", game.Text("talk_2/title"));
            Assert.Null(Commands.Find("talk_1"));
            // A further repeat, sent while amy's bubble is showing, is dropped as well. After amy,
            // the next bubble is ben.
            Game.Server.Command(string.Format("msg {0} 1 7:amy", Player.Mine.No));
            game.Run(0.3f);
            game.Click("talk_2/button_no");
            Assert.Contains("ben", game.Text("talk_2/title"));
            game.Click("talk_2/button_no");
            // The chat bubble shows only once every challenge bubble is answered.
            Assert.Equal("one", game.Text("talk_1/title"));
            Assert.Null(Commands.Find("talk_2"));
            game.Run(3);
            Assert.Null(Commands.Find("talk_1"));
            Assert.Null(Commands.Find("talk_2"));
        }
    }

    [Fact]
    public void TheListShowsInvitesThenOnlineThenOfflineFriends()
    {
        Game game = Game.Home();
        string offline;
        ulong offlineNo;
        using (Bot bot = Befriend(game))
        {
            offline = bot.Name;
            offlineNo = bot.No;
        }
        // The server must have logged the first bot out before the list is read. Otherwise it
        // could still count as online rather than offline.
        game.RunUntil(() => { lock (Game.Server.Sync) { return Game.Server.ClientByNo(offlineNo) == null; } }, 5, "the logout");
        using (Bot online = Befriend(game))
        using (Bot invite = NewBot())
        {
            invite.Call("ReqFriendAdd", Player.Mine.No, (byte)0);
            // Waiting for the bubble ensures the request has reached the game before the list is
            // opened.
            game.RunUntilShown("talk_2");
            OpenFriends(game);
            // A pending invite uses title_1 rather than title, and sorts first. Online friends
            // come next and offline friends last, and only online friends can be challenged.
            Assert.Equal(invite.Name, game.Text("friends_list/0/title_1"));
            Assert.Equal(online.Name, game.Text("friends_list/1/title"));
            Assert.Equal(offline, game.Text("friends_list/2/title"));
            Assert.True(Commands.Find("friends_list/1/button_fight").enabled);
            Assert.False(Commands.Find("friends_list/2/button_fight").enabled);
            game.Click("friends_list/0/button_yes");
            // Once the invite is accepted, the two online friends may be listed in either order,
            // so the names are compared sorted.
            Assert.Equal(new[] { invite.Name, online.Name }.OrderBy(n => n), new[] { game.Text("friends_list/0/title"), game.Text("friends_list/1/title") }.OrderBy(n => n));
            Assert.Equal(Player.Mine.No, Infos(invite.WaitCall("OnFriends"))[0]["no"]);
        }
    }
}
