/*
 * Drives the client's team window, match start, fighting, HUD and end screens against the
 * in-process server that the `server` alias reaches. Each test opens the home screen with
 * Game.Home and often adds a Bot as a second account. It steers the client by clicks, key presses
 * and simulated trigger contacts, then checks UI texts and entity state while the Bot waits for
 * the calls the server forwards to it. Team calls Befriend before it opens the window, because the
 * invite list only offers friends. Start bypasses the team window and asks the server to start the
 * match directly.
 */
extern alias server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FairyGUI;
using KBEngine;
using UnityEngine;
using Xunit;

public class MatchTests : IDisposable
{
    /// <summary>
    /// This is the server's live settings object, so assigning its fields changes the running
    /// server for every later test in the process.
    /// </summary>
    static readonly server::Settings Settings = Game.Server.Settings;
    /// <summary>
    /// xUnit builds a new instance for each test, so these values are captured before each test
    /// that may shrink them.
    /// </summary>
    readonly int _seconds = Settings.MatchSeconds, _winScore = Settings.TeamWinScore;

    public void Dispose()
    {
        // Restoring both values keeps a test that sets, for example, MatchSeconds to 3 from ending
        // later tests' matches early.
        Settings.MatchSeconds = _seconds;
        Settings.TeamWinScore = _winScore;
    }

    static PlayerController Me
    {
        // This is null once the local player has no PlayerController render object; Swing's wait
        // accepts that case for a hit that ends the match.
        get { return Player.Mine.renderObj as PlayerController; }
    }

    static PlayerController Of(int id)
    {
        // The lookup is by entity id in the client's entity table; the cast yields null if that
        // render object is not a PlayerController.
        return KBEngineApp.app.entities[id].renderObj as PlayerController;
    }

    // Friends, then the bot invited into the team window that the button opens. The window's
    // list of online friends, which an earlier test's window may have kept, expires first (10 s).
    static void Team(Game game, Bot bot, string button)
    {
        // Friendship must exist first, because the window lists the bot only as an online friend.
        Befriend(game, bot);
        game.Run(10);
        game.Click(button);
        Assert.Equal(NameOf(bot), game.Text("team/friendsList/0/name"));
        // Pressing btnAA before any friend is chosen brings up the prompt window, which must be
        // confirmed away before a choice can be made.
        game.Click("team/btnAA");
        Assert.Equal("请选择好友", game.Text("window_key_1/title"));
        game.Click("window_key_1/button_confirm");
        game.Click("team/friendsList/0");
        game.Click("team/btnAA");
        // The invite's first argument is the fight mode as a byte, so this ties the bot's invite
        // to the mode of the button that opened the window.
        Assert.Equal((byte)MainUIController.Instance.FightMode, bot.WaitCall("OnInviteIntoTeam")[0]);
        bot.Call("ReqAcceptTeam");
        // Accepting is asynchronous, so the loop waits until the bot's name fills the second slot.
        game.RunUntil(() => game.Text("team/player2/name") == NameOf(bot));
    }

    static void Befriend(Game game, Bot bot)
    {
        // The bot starts the request toward this player's No with flag 0; the client answers it
        // through its own event, sent with flag 1 for the bot's No.
        bot.Call("ReqFriendAdd", Player.Mine.No, (byte)0);
        // The answer is fired only after the request has reached the client cache, so that it
        // refers to a known request.
        game.RunUntil(() => Cache.Instance.Friends.ContainsKey(bot.No));
        KBEngine.Event.fireIn("ReqFriendAdd", bot.No, (byte)1);
    }

    static string NameOf(Bot bot)
    {
        // The server's client table is shared with the server's own threads, so the read happens
        // under the same Sync lock that the server code uses.
        lock (Game.Server.Sync)
        {
            return (string)Game.Server.ClientByNo(bot.No).Player.Props["name"];
        }
    }

    // The first entry of the list that a call carries (OnMemberChange, OnFriends).
    static Dictionary<string, object> First(List<object> args)
    {
        // The cast takes args[0] as a list of dictionaries; an empty list or another shape throws
        // instead of returning null.
        return (Dictionary<string, object>)((List<object>)args[0])[0];
    }

    // A match of these players as the server starts it for a team, the first one steering.
    static void Start(Game game, FightMode mode, params ulong[] nos)
    {
        // The client's mode is set before the server starts, so the match UI built on arrival
        // matches the mode passed to the server.
        MainUIController.Instance.FightMode = mode;
        lock (Game.Server.Sync)
        {
            // Each No is mapped to the server's client; the first one in nos becomes the steering
            // client, as the comment above states.
            Game.Server.StartMatch(nos.Select(Game.Server.ClientByNo).ToList(), (server::FightMode)mode);
        }
        // Unity's implicit bool is false for destroyed objects, so only live giants count; waiting
        // for two of them means the match scene is populated.
        game.RunUntil(() => GameUIController.Instance != null && PlayerController.GiantGos.Count(g => g) == 2);
        game.Run(0.2f);
    }

    // What the physics engine reports: the collider of the object named by the entity id.
    static Collider2D Touch(object id, string tag)
    {
        // For example, an id of 7 gives a tagged object named "7" with a BoxCollider2D, which is
        // passed to a trigger handler as the contact.
        return new GameObject(id.ToString()) { tag = tag }.AddComponent<BoxCollider2D>();
    }

    static void Swing(Game game, int id)
    {
        // A swing starts only while the player can move, so this first waits out any earlier
        // attack, throw or teleport.
        game.RunUntil(() => Me.CanMove);
        Key(game, KeyCode.A);
        Assert.True(Me.IsAttacking);
        // The contact is injected during the swing, which is the only time the hit checks below
        // expect it to count.
        Me._weaponRigidbody.GetComponent<WeaponTrigger>().OnTriggerEnter2D(Touch(id, Const.Enemy));
        // A null Me covers a hit that ends the match and removes the player's render object.
        game.RunUntil(() => Me == null || !Me.IsAttacking);
    }

    static void Key(Game game, KeyCode key)
    {
        Input.PressKey(key);
        // The 0.05 s run gives the game a frame that reads the pressed key before the caller
        // checks its effect.
        game.Run(0.05f);
    }

    [Fact]
    public void TeamWindowInvitesAChosenOnlineFriendWhoFillsASlot()
    {
        Game game = Game.Home();
        using Bot bot = new Bot();
        Team(game, bot, "btnSingle");
        // A refreshed list rebinds its items: the chosen friend is dropped, not swapped for another.
        using Bot other = new Bot();
        Befriend(game, other);
        // Asking for the friend list again while the window is open makes the second friend show
        // up as item 1.
        KBEngine.Event.fireIn("ReqFriends", (byte)2);
        game.RunUntilShown("team/friendsList/1");
        game.Click("team/friendsList/0");
        // Refreshing after choosing item 0 rebinds the list; btnAA then brings up the prompt
        // again, which shows that no friend is chosen.
        KBEngine.Event.fireIn("ReqFriends", (byte)2);
        game.Run(0.5f);
        game.Click("team/btnAA");
        Assert.Equal("请选择好友", game.Text("window_key_1/title"));
        game.Click("window_key_1/button_confirm");
        game.Click("team/btnClose");
        Assert.Null(Commands.Find("team"));
        // After the window closes, the bot receives a member change whose first entry has this
        // player's id and an empty name.
        bot.WaitCall("OnMemberChange", a => (int)First(a)["id"] == Player.Mine.id && (string)First(a)["name"] == "");
    }

    [Fact]
    public void AnInviteOpensTheInviteWindowAndAcceptingJoinsTheTeamUntilTheHostLeaves()
    {
        Game game = Game.Home();
        using Bot bot = new Bot();
        // Here the bot is the inviter, so the player joins the bot's team rather than hosting one.
        bot.Call("ReqInviteTeam", (byte)FightMode.Team, Player.Mine.id);
        Assert.Equal(NameOf(bot), game.Text("window_invite/name"));
        game.Click("window_invite/button_confirm");
        game.RunUntil(() => game.Text("team/player2/name") == NameOf(bot));
        // Only the host gets a start button, so the joined player has none.
        Assert.Null(Commands.Find("team/btnStart"));
        Assert.Equal(FightMode.Team, MainUIController.Instance.FightMode);
        bot.Call("ReqLeaveTeam");
        // When the host leaves, the player's view of the second slot empties.
        game.RunUntil(() => game.Text("team/player2/name") == "");
    }

    [Fact]
    public void StartShowsTheMatchScreenThenTheGameWithAllEntities()
    {
        Game game = Game.Home();
        game.Click("btnSingle");
        Assert.Null(Commands.Click("team/btnStart"));
        Assert.NotNull(Commands.Find("team/math"));
        game.RunUntilShown("gameUI/rank/5");
        Assert.Null(Commands.Find("GameStartPanel"));
        Assert.Null(Commands.Find("team"));
        Assert.NotNull(Commands.Find("GameControlPanel/joystick_touch"));
        // A solo start fills the match with five AI players that have render objects, four kids
        // and two giants.
        Assert.Equal(5, Player.Players.Count(p => !p.IsNotAI && p.renderObj != null));
        Assert.Equal(4, PlayerController.KidGos.Count(g => g));
        Assert.Equal(2, PlayerController.GiantGos.Count(g => g));
    }

    [Fact]
    public void ATeamMatchShowsTheTeamBarsAndTheTeamTogether()
    {
        Game game = Game.Home();
        using Bot bot = new Bot();
        Team(game, bot, "btnTeam");
        game.Click("team/btnStart");
        game.RunUntilShown("gameUI/lengthRed");
        Assert.Equal("达到" + Settings.TeamWinScore + "胜利", game.Text("gameUI/length_title"));
        // A team match renders twelve players across four distinct teams, and the bot shares the
        // player's team.
        game.RunUntil(() => Player.Players.Count(p => p.renderObj != null) == 12);
        Assert.Equal(Player.Mine.TeamID, Player.Players.Single(p => p.id == bot.PlayerId).TeamID);
        Assert.Equal(4, Player.Players.Select(p => p.TeamID).Distinct().Count());
    }

    [Fact]
    public void StickMovesAttackSwingsTeleportDarkensItsMaskAndDThrowsAtFullEnergy()
    {
        Game game = Game.Home();
        using Bot bot = new Bot();
        Start(game, FightMode.Single, Player.Mine.No, bot.No);
        float x = Me.TransForm.position.x;
        // The stick pushes toward the map centre: a start at x = -5 pushes right, and a start at x
        // = 5 pushes left, so the player never runs into an edge.
        Commands.Stick(x < 0 ? 1 : -1, 0);
        game.Run(0.5f);
        Commands.Stick(0, 0);
        game.Run(0.1f);
        x = Me.TransForm.position.x - x;
        // Half a second of full stick should move the player between 1 and 3 units, whichever way
        // it went.
        Assert.InRange(Math.Abs(x), 1, 3);
        // Where it stopped, as the other client gets it (100 added: no prediction).
        float stop = Me.TransForm.position.x;
        // For example, a stop at x = 2.5 arrives as the short 10250, and 10250 / 100 - 100 = 2.5,
        // within 0.02 of the client's position.
        bot.WaitCall("OnNewCoord", a => Math.Abs((short)a[0] / 100f - 100 - stop) < 0.02f);

        Key(game, KeyCode.A);
        Assert.True(Me.IsAttacking);
        game.RunUntil(() => !Me.IsAttacking, 2, "the attack's echo");

        Vector3 before = Me.TransForm.position;
        Key(game, KeyCode.S);
        // Teleporting fills the speed mask at once; after a second it has partly drained, and the
        // player has jumped more than 3 units.
        Assert.True(GameUIController.Instance.SpeedMask.fillAmount > 0.9f);
        game.Run(1);
        Assert.True((Me.TransForm.position - before).magnitude > 3);
        Assert.InRange(GameUIController.Instance.SpeedMask.fillAmount, 0.1f, 0.9f);

        // Without energy, D throws nothing: the brick stays hidden and the brick mask stays full.
        Assert.False(Me._brick.activeSelf);
        Key(game, KeyCode.D);
        Assert.Equal(1, GameUIController.Instance.BrickMask.fillAmount);
        BodyTrigger body = Me._bodyRigidBody.GetComponent<BodyTrigger>();
        for (int i = 0; i < 16; i++)
        {
            body.OnTriggerEnter2D(Touch(i, Const.Food));
        }
        game.Run(0.1f);
        // Sixteen food contacts are expected to leave energy at 15, and the empty brick mask shows
        // that a throw is ready.
        Assert.Equal(15, Player.Mine.Energy);
        Assert.Equal(0, GameUIController.Instance.BrickMask.fillAmount);
        Key(game, KeyCode.D);
        Assert.Equal(1, GameUIController.Instance.BrickMask.fillAmount);
        Assert.False(Me._brick.activeSelf);
        // The throw spends all energy and refills the mask, and the bot is told of a ThrowBrick
        // command.
        Assert.Equal(0, Player.Mine.Energy);
        bot.WaitCall("OnFightCmd", a => (byte)a[0] == (byte)FightCmd.ThrowBrick);
        game.RunUntil(() => Me.CanMove, 2, "the throw's echo");
    }

    [Fact]
    public void AHitGivesTheVictimAHatAndTheAttackerFoodAndTheThirdHatResets()
    {
        Game game = Game.Home();
        using Bot bot = new Bot();
        Start(game, FightMode.Single, Player.Mine.No, bot.No);
        Swing(game, bot.PlayerId);
        // The hit drops three food objects, and the player's length text reads 10.
        game.RunUntil(() => PlayerController.FoodGos.Count(f => f) == 3);
        Assert.Equal("10", game.Text("gameUI/length_txt"));
        Assert.True(Of(bot.PlayerId)._greenHat0.activeSelf);
        Assert.Contains("第一顶绿帽", game.Text("gameUI/title/txtMsg"));

        for (int hat = 1; hat <= 3; hat++)
        {
            bot.Call("ReqFightCmd", (byte)FightCmd.HitSomeOne, Player.Mine.id, 0);
            // For hats 1 and 2 this waits for Hat 1 then 2 with no deaths; for hat 3, 3 % 3 = 0
            // and 3 / 3 = 1, so the third hat resets Hat and counts one death.
            game.RunUntil(() => Player.Mine.Hat == hat % 3 && Player.Mine.DieCount == hat / 3);
            // Each hit leaves the bot as the only entry in the player's hater list.
            Assert.Equal(new List<int> { bot.PlayerId }, Me.Haters);
            game.RunUntilShown("gameUI/enemy1");
            // The server's invincibility after a hit (2 s).
            Thread.Sleep(2100);
        }
        // After the third hat the forgive panel shows a +20 score.
        Assert.Equal("+20", game.Text("gameUI/txtForgive/txtScore"));
        game.RunUntil(() => Me._greenHat2.activeSelf);
        // The third hat shows first, and the reset then clears the hats and empties the hater
        // list.
        game.RunUntil(() => !Me._greenHat0.activeSelf, 5, "the reset");
        Assert.Empty(Me.Haters);
        game.Run(0.6f);
        Assert.Null(Commands.Find("gameUI/enemy1"));
    }

    [Fact]
    public void HitsCountOnlyInASwingOnOthersOutOfTheirInvincibility()
    {
        Game game = Game.Home();
        using Bot bot = new Bot();
        Start(game, FightMode.Single, Player.Mine.No, bot.No);
        WeaponTrigger weapon = Me._weaponRigidbody.GetComponent<WeaponTrigger>();
        // This contact comes outside any swing, so it is expected to count nothing.
        weapon.OnTriggerEnter2D(Touch(bot.PlayerId, Const.Enemy));
        // A swing that touches the player's own id should not count either.
        Swing(game, Player.Mine.id);
        Swing(game, bot.PlayerId);
        // The second swing lands inside the bot's invincibility after the first, so only one hat
        // and 10 points result.
        Swing(game, bot.PlayerId);
        game.Run(0.3f);
        Assert.Equal(1, Player.Players.Single(p => p.id == bot.PlayerId).Hat);
        Assert.Equal(10, Player.Mine.Score);
    }

    [Fact]
    public void TheHudRefreshesTheRanksTimeAndMinimapFlags()
    {
        // At 100 seconds the clock starts as "1:" followed by the seconds.
        Settings.MatchSeconds = 100;
        Game game = Game.Home();
        using Bot bot = new Bot();
        Start(game, FightMode.Single, Player.Mine.No, bot.No);
        string time = game.Text("gameUI/timeLeft_txt");
        Assert.StartsWith("1:", time);
        // The time left counts down in real time.
        Thread.Sleep(1000);
        game.Run(1.1f);
        Assert.NotEqual(time, game.Text("gameUI/timeLeft_txt"));
        bot.Call("ReqFightCmd", (byte)FightCmd.HitSomeOne, Player.Mine.id, 0);
        // After one hit on the player, the bot leads the ranking with a score of 10.
        game.RunUntil(() => game.Text("gameUI/rank/0/n1") == NameOf(bot) && game.Text("gameUI/rank/0/n2") == "10");
        game.Run(0.6f);
        Vector3 me = Me.TransForm.position, first = Of(bot.PlayerId).TransForm.position;
        // The minimap maps x across a 72-unit span onto 300 pixels; for example, x = 18 gives
        // (0.25 + 0.5) * 300 = 225.
        Assert.Equal((me.x / 72 + 0.5f) * 300, Commands.Find("gameUI/meFlag").x, 1);
        // Y is flipped across a 54-unit span onto 216 pixels; for example, y = 0 gives 108, and y
        // = 27 gives 0.
        Assert.Equal((0.5f - first.y / 54) * 216, Commands.Find("gameUI/firstFlag").y, 1);
        // The leader here is the bot, so its enemy marker sits exactly on the first-place flag.
        Assert.Equal(Commands.Find("gameUI/firstFlag").xy, Commands.Find("gameUI/enemy1").xy);
    }

    [Fact]
    public void TeamBarsFillTowardTheWinScoreWhichEndsTheMatch()
    {
        Settings.TeamWinScore = 20;
        Game game = Game.Home();
        Start(game, FightMode.Team, Player.Mine.No);
        // Two hats on team 2's first two members: the other teams tie with it on Score, and
        // team 2's hats (summed, not its last member's) put it last.
        Player[] enemies = Player.Players.Where(p => p.TeamID == 2).ToArray();
        Swing(game, enemies[0].id);
        // One hit adds 10 to the red bar, whose maximum follows TeamWinScore.
        game.RunUntil(() => ((GProgressBar)Commands.Find("gameUI/lengthRed")).value == 10);
        Assert.Equal(20, ((GProgressBar)Commands.Find("gameUI/lengthRed")).max);
        Swing(game, enemies[1].id);
        // The second hit brings the team to 20, which ends the match at once with the player's
        // team ranked first.
        Assert.Equal("1", game.Text("GameOverRank/rank_txt"));
        game.Run(0.6f);
        game.Click("GameOverRank");
        game.Run(0.6f);
        game.Click("GameGreenking");
        // The final ranking lists rows up to index 15; row 5 is expected to hold a team-3 member,
        // and row 13 the third team-2 member.
        game.RunUntilShown("GameOverPanel444/rankList/15");
        Assert.Equal(3, Player.Players.Single(p => p.Name == game.Text("GameOverPanel444/rankList/5/name")).TeamID);
        Assert.Equal(enemies[2].Name, game.Text("GameOverPanel444/rankList/13/name"));
    }

    [Fact]
    public void TheEndShowsRankKingAndRanksWhereAddingAFriendAsksAndReturnGoesHome()
    {
        Settings.MatchSeconds = 3;
        Game game = Game.Home();
        using Bot bot = new Bot();
        Start(game, FightMode.Single, Player.Mine.No, bot.No);
        bot.Call("ReqFightCmd", (byte)FightCmd.HitSomeOne, Player.Mine.id, 0);
        // The server's clock is real time; the game's runs faster.
        game.RunUntil(() => Commands.Find("GameOverRank") != null, 200, "the end");
        // Last: no score, and a hat.
        Assert.Equal("6", game.Text("GameOverRank/rank_txt"));
        game.Run(0.6f);
        game.Click("GameOverRank");
        // The player took the only hat of the match, so the player is shown as the king with a
        // count of 1.
        Assert.Equal(Player.Mine.Name, game.Text("GameGreenking/txtName"));
        Assert.Equal("1", game.Text("GameGreenking/txtKillCount"));
        game.Run(0.6f);
        game.Click("GameGreenking");
        Assert.Equal(NameOf(bot), game.Text("GameOverPanel10/rankList/0/name"));
        Assert.Equal("30", game.Text("GameOverPanel10/rankList/0/score"));
        // Row 5 is the player, marked with no money; adding oneself only brings up an error
        // window.
        Assert.NotNull(Commands.Find("GameOverPanel10/rankList/5/nomoney"));
        game.Click("GameOverPanel10/rankList/5/btnAdd");
        Assert.Equal("不能添加自己为好友", game.Text("window_key_0/title"));
        game.Click("GameOverPanel10/rankList/0/btnAdd");
        // Adding the bot makes the server send the bot a friend list whose first entry carries
        // this player's No.
        Assert.Equal(Player.Mine.No, First(bot.WaitCall("OnFriends"))["no"]);
        game.Click("GameOverPanel10/ReturnBtn");
        game.RunUntilShown("GameStartPanel");
        Assert.Null(Commands.Find("gameUI"));
        Assert.Null(Commands.Find("GameControlPanel"));
        // Returning home tears down the game UI and clears the player list.
        Assert.Empty(Player.Players);
    }

    [Fact]
    public void ThisClientSteersTheAIKidsAndGiantsOfItsMatchOnly()
    {
        Game game = Game.Home();
        using Bot bot = new Bot();
        // With the bot listed first, the bot's client steers, so every kid on this client keeps
        // TargetID 0.
        Start(game, FightMode.Single, bot.No, Player.Mine.No);
        game.Run(2);
        Assert.All(KBEngineApp.app.entities.Values.OfType<Kid>(), k => Assert.Equal(0, k.TargetID));
        // A fresh home and a solo start make this client the steering one.
        game = Game.Home();
        Start(game, FightMode.Single, Player.Mine.No);
        Dictionary<GameObject, Vector3> start = PlayerController.GiantGos.Where(g => g).ToDictionary(g => g, g => g.transform.position);
        game.Run(2);
        Assert.All(KBEngineApp.app.entities.Values.OfType<Kid>(), k =>
            Assert.Same(Of(k.TargetID).TransForm, (k.renderObj as KidController).Target));
        Assert.All(start, g => Assert.NotEqual(g.Value, g.Key.transform.position));
        // Each AI must have left the spot that GetRandomMapPostion gives for its id.
        Assert.All(Player.Players.Where(p => !p.IsNotAI), p => Assert.NotEqual(Player.Mine.GetRandomMapPostion(p.id), (Vector2)Of(p.id).TransForm.position));
        // Late in the game too, an AI waits 10 to 20 s between its teleports.
        game.RunUntil(() => Time.time > 25, 30);
        PlayerController[] ais = Player.Players.Where(p => !p.IsNotAI).Select(p => Of(p.id)).ToArray();
        int[] teleports = new int[ais.Length];
        // Each AI's current state is the starting point, so a teleport already in progress is not
        // counted.
        bool[] was = ais.Select(c => c.IsTeleport).ToArray();
        float end = Time.time + 9;
        game.RunUntil(() =>
        {
            for (int i = 0; i < ais.Length; i++)
            {
                // Only a change from not teleporting to teleporting counts, so one long teleport
                // adds 1; within 9 s, a gap of 10 to 20 s allows at most one.
                teleports[i] += ais[i].IsTeleport && !was[i] ? 1 : 0;
                was[i] = ais[i].IsTeleport;
            }
            return Time.time > end;
        });
        Assert.All(teleports, n => Assert.InRange(n, 0, 1));
    }
}
