/*
 * Drives the in-match HUD for a four-team mode and builds the end-of-match ranking panel. Init
 * binds the UI children and sets up the buttons. Update calls RefreshPositionAndRank every half
 * second. That method totals each team's Score and a combined Hat figure, then sorts the teams and
 * fills four ranked slots with a flag and a progress bar, plus markers for the local player and up
 * to two haters. ShowFightEndRanks repeats the same per-team totals, keeping each team's full
 * player list, and fills a ranked list window. Both sorts use the same ordering: higher Score
 * first, then lower Hat.
 */
using System.Collections.Generic;
using UnityEngine;
using FairyGUI;

public class GameUIController4vs4vs4 : GameUIController
{
    /// <summary>
    /// Text fields for length and kills, and the local player's on-screen marker.
    /// </summary>
    GObject _txtLength;
    GObject _txtKillNum;
    GObject _meFlag;
    /// <summary>
    /// The four loaders are slots by rank, not by team. The first shows whichever team currently
    /// leads, and its url is swapped to that team's ColorUrl on each refresh.
    /// </summary>
    GLoader _firstFlag;
    GLoader _secondFlag;
    GLoader _thirdFlag;
    GLoader _fourthFlag;
    /// <summary>
    /// Markers for the first and second entries of the local PlayerController's Haters list. They
    /// start hidden in Init.
    /// </summary>
    GObject _enemy1Flag;
    GObject _enemy2Flag;

    /// <summary>
    /// Progress bars by rank, in the same order as the flag slots. Their max is the team win score,
    /// and their bar colour is repainted each refresh to match the team in that slot.
    /// </summary>
    GProgressBar _firstProgress;
    GProgressBar _secondProgress;
    GProgressBar _thirdProgress;
    GProgressBar _fourthProgress;

    GObject _txtFps;

    /// <summary>
    /// Starting at -1 means the first Update always passes the time check, since
    /// realtimeSinceStartup is never negative, so the HUD refreshes at once.
    /// </summary>
    float _nextProcessTime = -1;

    /// <summary>
    /// A per-team summary used by the HUD. Score and Hat are team totals, and First is the team
    /// member with the highest individual Score.
    /// </summary>
    private struct PlayerScore
    {
        public uint Score;
        public uint Hat;
        public Player First;
    }
    /// <summary>
    /// A per-team summary for the end-of-match panel. It keeps every member and the team id instead
    /// of a single representative player.
    /// </summary>
    struct TeamScores
    {
        public uint Score;
        public uint Hat;
        public List<Player> players;
        public uint TeamID;
    }


    /// <summary>
    /// Reused across refreshes to avoid allocating a list every half second. It is cleared at the
    /// start of each rebuild.
    /// </summary>
    private List<PlayerScore> _scores = new List<PlayerScore>();

    /// <summary>
    /// Sort order: higher Score first, then lower Hat, then lower First.id. Example: teams at 40/6
    /// and 40/4 have equal scores, so the 40/4 team ranks ahead. The id tiebreak keeps the order
    /// stable between refreshes.
    /// </summary>
    int ScoreCompare(PlayerScore a, PlayerScore b)
    {
        if (a.Score != b.Score)
        {
            return -a.Score.CompareTo(b.Score);
        }
        else if (a.Hat != b.Hat)
        {
            return a.Hat.CompareTo(b.Hat);
        }
        else
            return a.First.id.CompareTo(b.First.id);
    }

    /// <summary>
    /// Same ordering as ScoreCompare, except the final tiebreak is the lower TeamID.
    /// </summary>
    int TeamScoreCompare(TeamScores a, TeamScores b)
    {
        if (a.Score != b.Score)
        {
            return -a.Score.CompareTo(b.Score);
        }
        else if (a.Hat != b.Hat)
        {
            return a.Hat.CompareTo(b.Hat);
        }
        else
            return a.TeamID.CompareTo(b.TeamID);
    }

    public override void Init()
    {
        _txtFps = UI.GetChild("txtFps");
        _txtLength = UI.GetChild("length_txt");
        _txtKillNum = UI.GetChild("kills_txt");
        _meFlag = UI.GetChild("meFlag");

        _enemy1Flag = UI.GetChild("enemy1");
        _enemy1Flag.visible = false;
        _enemy2Flag = UI.GetChild("enemy2");
        _enemy2Flag.visible = false;

        // Loaders are fetched by their colour names but are used as the 1st to 4th rank slots.
        // RefreshPositionAndRank overwrites their urls.
        _firstFlag = UI.GetChild("redFlag").asLoader;
        _secondFlag = UI.GetChild("greenFlag").asLoader;
        _thirdFlag = UI.GetChild("yellowFlag").asLoader;
        _fourthFlag = UI.GetChild("pinkFlag").asLoader;
        GObject button = UI.GetChild("btnAttack");
        _title = UI.GetChild("title").asCom;
        _title.visible = false;


        button.onClick.Add(OnBtnAttack);
        // Clearing sound turns off the button's click sound. The same is done for all three action
        // buttons.
        button.asButton.sound = null;

        button = UI.GetChild("btnBrick");
        button.onClick.Add(OnBtnBrick);
        button.asButton.sound = null;
        // The "black" child loader acts as a fill mask. Starting its fillAmount at 0 below leaves
        // it empty.
        BrickMask = button.asCom.GetChild("black").asLoader;

        button = UI.GetChild("btnSpeed");
        button.onClick.Add(OnBtnSpeed);
        button.asButton.sound = null;
        SpeedMask = button.asCom.GetChild("black").asLoader;

        this.BrickMask.fillAmount = 0;
        this.SpeedMask.fillAmount = 0;

        _firstProgress = UI.GetChild("lengthRed").asProgress;
        _secondProgress = UI.GetChild("lengthGreen").asProgress;
        _thirdProgress = UI.GetChild("lengthYellow").asProgress;
        _fourthProgress = UI.GetChild("lengthPink").asProgress;

        // One shared target for all four bars, so a bar fills as its team's total approaches the
        // win score.
        int winScore = Cache.Instance.PlayerInfo.TeamWinScore;
        _firstProgress.max = winScore;
        _secondProgress.max = winScore;
        _thirdProgress.max = winScore;
        _fourthProgress.max = winScore;

        // The label reads as the win condition with the target score inserted.
        UI.GetChild("length_title").text = "达到" + winScore + "胜利";

        _scoreBonusCom = UI.GetChild("txtForgive").asCom;
        _scoreBonusCom.visible = false;

        // Seeds the length text with the local player's Score before any update arrives.
        DisplayLength(Player.Mine.Score);
    }

    public override void Start()
        {
        }

        /// <summary>
        /// Runs every frame. The rank refresh is throttled to once per 0.5 s of real time, which is
        /// unaffected by Time.timeScale, while the keyboard shortcuts are checked on every frame.
        /// </summary>
        public override void Update()
        {
            if (Time.realtimeSinceStartup > _nextProcessTime)
            {
                _nextProcessTime = Time.realtimeSinceStartup + 0.5f;
		RefreshPositionAndRank();
	    }
            // The A, S and D keys mirror the attack, speed and brick buttons, passing a null event
            // context.
            if (Input.GetKeyDown(KeyCode.A))
            {
                OnBtnAttack(null);
            }
            if (Input.GetKeyDown(KeyCode.S))
            {
                OnBtnSpeed(null);
            }
            if (Input.GetKeyDown(KeyCode.D))
            {
                OnBtnBrick(null);
            }
        }

        /// <summary>
        /// Rebuilds the ranked HUD from Player.Players. When returnRank is true, it returns the
        /// local team's 1-based place, or 0 if that team is not listed. Otherwise it always returns
        /// 0.
        /// </summary>
        public int RefreshPositionAndRank(bool returnRank = false)
        {
            Player maxFirst = null;
            Player maxSecond = null;
            Player maxThird = null;
            Player maxFourth = null;
            uint firstScore = 0;
            uint secondScore = 0;
            uint thirdScore = 0;
            uint fourthScore = 0;
            uint firstHats = 0;
            uint secondHats = 0;
            uint thirdHats = 0;
            uint fourthHats = 0;
            // Only TeamIDs 1 to 4 are counted; players with any other id are ignored. Example:
            // team 1 members with Score 10 (DieCount 1, Hat 2) and Score 30 (DieCount 0, Hat 1)
            // give Score 40, Hat (3+2)+(0+1)=6, and representative = the Score 30 player.
            for (int i = 0; i < Player.Players.Count; i++)
            {
                Player t = Player.Players[i];
                if (t.TeamID == 1)
                {
                    firstScore += t.Score;
                    firstHats += (uint)(t.DieCount * 3 + t.Hat);
                    if (maxFirst == null)
                    {
                        maxFirst = t;
                    }
                    else
                    {
                        // The strict > means the earliest member in list order keeps the
                        // representative role when scores tie.
                        if (t.Score > maxFirst.Score)
                        {
                            maxFirst = t;
                        }
                    }
                }
                else if (t.TeamID == 2)
                {
                    secondScore += t.Score;
                    secondHats += (uint)(t.DieCount * 3 + t.Hat);
                    if (maxSecond == null)
                    {
                        maxSecond = t;
                    }
                    else
                    {
                        if (t.Score > maxSecond.Score)
                        {
                            maxSecond = t;
                        }
                    }
                }
                else if (t.TeamID == 3)
                {
                    thirdScore += t.Score;
                    thirdHats += (uint)(t.DieCount * 3 + t.Hat);
                    if (maxThird == null)
                    {
                        maxThird = t;
                    }
                    else
                    {
                        if (t.Score > maxThird.Score)
                        {
                            maxThird = t;
                        }
                    }
                }
                else if (t.TeamID == 4)
                {
                    fourthScore += t.Score;
                    fourthHats += (uint)(t.DieCount * 3 + t.Hat);
                    if (maxFourth == null)
                    {
                        maxFourth = t;
                    }
                    else
                    {
                        if (t.Score > maxFourth.Score)
                        {
                            maxFourth = t;
                        }
                    }
                }
            }
            _scores.Clear();
            // A team with no members gets no entry, so _scores may hold fewer than four items.
            if (maxFirst != null)
            {
                _scores.Add(new PlayerScore { Score = firstScore, Hat = firstHats, First = maxFirst });
            }
            if (maxSecond != null)
            {
                _scores.Add(new PlayerScore { Score = secondScore, Hat = secondHats, First = maxSecond });
            }
            if (maxThird != null)
            {
                _scores.Add(new PlayerScore { Score = thirdScore, Hat = thirdHats, First = maxThird });
            }
            if (maxFourth != null)
            {
                _scores.Add(new PlayerScore { Score = fourthScore, Hat = fourthHats, First = maxFourth });
            }
            // After sorting, index 0 is the leading team.
            _scores.Sort(ScoreCompare);

            // Each slot is updated only when a team exists for that rank. Slots beyond
            // _scores.Count are not touched and keep whatever they last showed.
            if (_scores.Count > 0)
            {
                Player p = _scores[0].First;
                Color color = p.Color;
                // The flag is shown over the representative only when isPlayer() returns false.
                // Otherwise it is hidden, but the progress bar is still updated.
                if (!p.isPlayer())
                {
                    _firstFlag.visible = true;
                    _firstFlag.url = p.ColorUrl;
                    if (p.renderObj != null)
                    {
                        ShowPostion(p.renderObj as PlayerController, _firstFlag);
                    }
                }
                else
                {
                    _firstFlag.visible = false;
                }

                // The bar is tinted with the representative player's Color so it matches the flag.
                _firstProgress.GetChild("bar").asImage.color = color;
                _firstProgress.value = _scores[0].Score;
            }

            if (_scores.Count > 1)
            {
                Player p = _scores[1].First;
                Color color = p.Color;
                if (!p.isPlayer())
                {
                    _secondFlag.visible = true;
                    _secondFlag.url = p.ColorUrl;
                    if (p.renderObj != null)
                    {
                        ShowPostion(p.renderObj as PlayerController, _secondFlag);
                    }
                }
                else
                {
                    _secondFlag.visible = false;
                }

                _secondProgress.GetChild("bar").asImage.color = color;
                _secondProgress.value = _scores[1].Score;
            }

            if (_scores.Count > 2)
            {
                Player p = _scores[2].First;
                Color color = p.Color;
                if (!p.isPlayer())
                {
                    _thirdFlag.visible = true;
                    _thirdFlag.url = p.ColorUrl;
                    if (p.renderObj != null)
                    {
                        ShowPostion(p.renderObj as PlayerController, _thirdFlag);
                    }
                }
                else
                {
                    _thirdFlag.visible = false;
                }

                _thirdProgress.GetChild("bar").asImage.color = color;
                _thirdProgress.value = _scores[2].Score;
            }

            if (_scores.Count > 3)
            {
                Player p = _scores[3].First;
                Color color = p.Color;
                if (!p.isPlayer())
                {
                    _fourthFlag.visible = true;
                    _fourthFlag.url = p.ColorUrl;
                    if (p.renderObj != null)
                    {
                        ShowPostion(p.renderObj as PlayerController, _fourthFlag);
                    }
                }
                else
                {
                    _fourthFlag.visible = false;
                }

                _fourthProgress.GetChild("bar").asImage.color = color;
                _fourthProgress.value = _scores[3].Score;
            }


            // Positions of the local player's own marker and the hater markers are refreshed only
            // while the local player has a render object. Otherwise all three markers are hidden.
            if (Player.Mine.renderObj != null)
            {
                _meFlag.visible = true;
                ShowPostion(Player.Mine.renderObj as PlayerController, _meFlag);

                PlayerController p = Player.Mine.renderObj as PlayerController;
                if (p != null)
                {
                    // Each branch below first hides both markers, then shows each one only if its
                    // hater entity resolves to a render object. Counts above two match no branch,
                    // so both markers keep their state from the previous refresh.
                    if (p.Haters.Count == 0)
                    {
                        _enemy1Flag.visible = false;
                        _enemy2Flag.visible = false;
                    }
                    else if (p.Haters.Count == 1)
                    {
                        _enemy1Flag.visible = false;
                        _enemy2Flag.visible = false;
                        KBEngine.Entity hater;
                        // If the entity is not found, hater stays null and the marker remains hidden.
                        KBEngine.KBEngineApp.app.entities.TryGetValue(p.Haters[0], out hater);
                        if (hater != null && hater.renderObj != null)
                        {
                            ShowPostion(hater.renderObj as PlayerController, _enemy1Flag);
                            _enemy1Flag.visible = true;
                        }
                    }
                    else if (p.Haters.Count == 2)
                    {
                        _enemy1Flag.visible = false;
                        _enemy2Flag.visible = false;
                        KBEngine.Entity hater;
                        // Looks up the first hater's entity by its id in the KBEngine entity
                        // table.
                        KBEngine.KBEngineApp.app.entities.TryGetValue(p.Haters[0], out hater);
                        if (hater != null && hater.renderObj != null)
                        {
                            ShowPostion(hater.renderObj as PlayerController, _enemy1Flag);
                            _enemy1Flag.visible = true;
                        }
                        // The same out variable is reused. A failed lookup reassigns it to null,
                        // so a result from the first hater cannot leak into the second marker.
                        KBEngine.KBEngineApp.app.entities.TryGetValue(p.Haters[1], out hater);
                        if (hater != null && hater.renderObj != null)
                        {
                            ShowPostion(hater.renderObj as PlayerController, _enemy2Flag);
                            _enemy2Flag.visible = true;
                        }
                    }
                }

            }
            else
            {
                _meFlag.visible = false;
                _enemy1Flag.visible = false;
                _enemy2Flag.visible = false;
            }
            // Places come from the sorted _scores, matched by the representative's TeamID.
            if (returnRank)
            {
                if (_scores.Count > 0)
                {
                    if (_scores[0].First.TeamID == Player.Mine.TeamID)
                        return 1;
                }
                if (_scores.Count > 1)
                {
                    if (_scores[1].First.TeamID == Player.Mine.TeamID)
                        return 2;
                }
                if (_scores.Count > 2)
                {
                    if (_scores[2].First.TeamID == Player.Mine.TeamID)
                        return 3;
                }
                if (_scores.Count > 3)
                {
                    if (_scores[3].First.TeamID == Player.Mine.TeamID)
                        return 4;
                }
                return 0;
            }
	    return 0;
        }


        /// <summary>
        /// Shows the given value as plain text in the length field.
        /// </summary>
        public override void DisplayLength(uint length)
        {
            _txtLength.text = length.ToString();
        }

        /// <summary>
        /// Builds and shows the end-of-match ranking window. mvp and greenKing are only passed
        /// through to ShowRankItem for each player row.
        /// </summary>
        public override void ShowFightEndRanks(Player mvp, Player greenKing)
        {

            List<TeamScores> teamScores = new List<TeamScores>();
            uint firstScore = 0, secondScore = 0, thirdScore = 0, fourthScore = 0;
            uint firstHats = 0, secondHats = 0, thirdHats = 0, fourthHats = 0;
            List<Player> firstPlayers = null;
            List<Player> secondPlayers = null;
            List<Player> thirdPlayers = null;
            List<Player> fourthPlayers = null;
            // Same TeamID 1 to 4 grouping and Score/Hat totals as the HUD refresh, but every
            // member is kept in a per-team list. Each list is created lazily, so a null list means
            // the team had no players.
            for (int i = 0; i < Player.Players.Count; i++)
            {
                Player t = Player.Players[i];
                if (t.TeamID == 1)
                {
                    if (firstPlayers == null)
                    {
                        firstPlayers = new List<Player>();
                    }
                    firstPlayers.Add(t);
                    firstScore += t.Score;
                    firstHats += (uint)(t.DieCount * 3 + t.Hat);
                }
                else if (t.TeamID == 2)
                {
                    if (secondPlayers == null)
                    {
                        secondPlayers = new List<Player>();
                    }
                    secondPlayers.Add(t);
                    secondScore += t.Score;
                    secondHats += (uint)(t.DieCount * 3 + t.Hat);
                }
                else if (t.TeamID == 3)
                {
                    if (thirdPlayers == null)
                    {
                        thirdPlayers = new List<Player>();
                    }
                    thirdPlayers.Add(t);
                    thirdScore += t.Score;
                    thirdHats += (uint)(t.DieCount * 3 + t.Hat);
                }
                else if (t.TeamID == 4)
                {
                    if (fourthPlayers == null)
                    {
                        fourthPlayers = new List<Player>();
                    }
                    fourthPlayers.Add(t);
                    fourthScore += t.Score;
                    fourthHats += (uint)(t.DieCount * 3 + t.Hat);
                }
            }
            if (firstPlayers != null)
            {
                teamScores.Add(new TeamScores { Score = firstScore, Hat = firstHats, players = firstPlayers, TeamID = 1 });
            }
            if (secondPlayers != null)
            {
                teamScores.Add(new TeamScores { Score = secondScore, Hat = secondHats, players = secondPlayers, TeamID = 2 });
            }
            if (thirdPlayers != null)
            {
                teamScores.Add(new TeamScores { Score = thirdScore, Hat = thirdHats, players = thirdPlayers, TeamID = 3 });
            }
            if (fourthPlayers != null)
            {
                teamScores.Add(new TeamScores { Score = fourthScore, Hat = fourthHats, players = fourthPlayers, TeamID = 4 });
            }

            // Orders teams by Score, then lower Hat, then lower TeamID.
            teamScores.Sort(TeamScoreCompare);

            var rankWindow = UIPackage.CreateObject(Const.MainPackageName, "GameOverPanel444").asCom;
            Tools.SetComponentFullScreen(rankWindow);
            var rankList = rankWindow.GetChild("rankList").asList;
            // Up to four ranks. If fewer teams exist, the remaining iterations skip both the
            // header row and the player rows.
            for (int i = 0; i < 4; i++)
            {
                // The rank label is built from the 1-based place. It is also used as the name of
                // the package item for the rank icon.
                string mingci = "第" + (i + 1) + "名";
                if (teamScores.Count <= i)
                    continue;
                {
                    //排名
                    var headItem = rankList.AddItemFromPool(UIPackage.GetItemURL(Const.MainPackageName, "444排名条目"));
                    // The header row's icon is resolved from the rank label in the main package.
                    headItem.asCom.GetChild("icon").asLoader.url = UIPackage.GetItemURL(Const.MainPackageName, mingci);
                }
                // Positions are numbered from 1 within each team, not across the whole list.
                int index = 1;
                // Sorts the team's own player list in place with the inherited Compare before rows
                // are added.
                teamScores[i].players.Sort(Compare);
                foreach (var s in teamScores[i].players)
                {
                    // Rows come from the list's default item, unlike the header row, which uses an
                    // explicit item URL.
                    var item = rankList.AddItemFromPool().asCom;
                    ShowRankItem(item, s, index, mvp, greenKing, false);
                    index += 1;
                }
            }

            //返回
            rankWindow.GetChild("ReturnBtn").onClick.Add(() =>
            {
                // Passes the window itself so it can be removed before returning home.
                GameUIController.ClearAndBackHome(rankWindow);
            });
            // The window is only displayed once all rows and the button handler are in place.
            GRoot.inst.AddChild(rankWindow);
        }
    }
