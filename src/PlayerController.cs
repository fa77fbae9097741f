/*
 * Drives one on-screen character of a networked arena match. Create spawns the prefab, and the
 * Player setter wires up its name bar and hit triggers. Update then branches three ways. For the
 * joystick-driven character it moves locally and reports coordinates. For entities whose IsNotAI
 * is true it glides toward positions predicted from the network. For the rest it runs AI that
 * seeks targets and requests attack, teleport and brick throws. Server echoes come back through
 * the Do*, Hit*, BeHit* and Death methods. The static lists of bricks, kids, giants and food are
 * shared by every instance, and ClearCache empties them.
 */
using DG.Tweening;
using FairyGUI;
using FairyGUI.Utils;
using KBEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class PlayerController : MonoBehaviour {
    /// <summary>
    /// Shared by every instance. It is looked up once, by the scene object named "Camera", on the
    /// first Create call, and RefreshName uses it to project world positions to the screen.
    /// </summary>
    public static Camera _camera = null;
    static Transform _cameraTransform = null;
    /// <summary>
    /// Parent object for every spawned character. It is created lazily in Create, and
    /// DestroyPlayers tears it down so the next Create builds a fresh one.
    /// </summary>
    static GameObject _allParent = null;
    /// <summary>
    /// Movement speeds in world units per second; _slowSpeed applies while IsSlow is set, for
    /// example after BeHitByKid.
    /// </summary>
    static float _normalSpeed = 4.6f;
    static float _slowSpeed = 2.3f;
    static Color _invicibleColor = ToolSet.ConvertFromHtmlColor("#88e673");
    static Color _slowColor = ToolSet.ConvertFromHtmlColor("#b5b5b5");
    /// <summary>
    /// Thrown brick objects. Each is named by its thrower's player id so DestroyBrick can find it,
    /// and it is removed either on impact or when its flight tween ends.
    /// </summary>
    static List<GameObject> _brickGos = new List<GameObject>();
    /// <summary>
    /// Static holders for the first character to be hit and the current top-death character. They
    /// let each announcement fire once per holder rather than per instance.
    /// </summary>
    static PlayerController _firstBlood = null;
    static PlayerController _greenKing = null;

    /// <summary>
    /// Scene object lists exposed through KidGos, GiantGos and FoodGos and matched by object name.
    /// Hit handlers search them linearly for the object whose name equals an entity id.
    /// </summary>
    static List<GameObject> _kidGos = new List<GameObject>();
    static List<GameObject> _giantGos = new List<GameObject>();
    static List<GameObject> _foodGos = new List<GameObject>();
    /// <summary>
    /// Ids of players who have hit this character since its last respawn. SearchAndResetTarget
    /// skips any character whose list contains the searcher's id, AddHater keeps the relation
    /// one-directional, and Death clears the list.
    /// </summary>
    public List<int> Haters = new List<int>();

    public Transform _weaponTransform;
    public Transform _handWithWeanponTransform;
    public Transform _hatAnchorTransform;
    public Transform _swordTransform;
    public Transform _turnDirectionTransform;
    public Transform _hatTransform;
    public Transform _brickRotatonTransform;
    public GameObject _dizzyEffect;
    public GameObject _dieEffect;
    public GameObject _bodyForDie;
    public GameObject _controlForDie;
    public GameObject _skillForDie;
    public GameObject _faceForDie;
    public GameObject _cryForDie;
    public SpriteRenderer _faceRender;
    public SpriteRenderer _backRender;
    public SpriteRenderer _bodyRender;
    public SpriteRenderer _hand1Render;
    public SpriteRenderer _hand2Render;
    public SpriteRenderer _playerDieBodyRender;
    public GameObject _brick;
    public Rigidbody2D _bodyRigidBody;
    public GameObject _weaponRigidbody;
    public GameObject _greenHat0;
    public GameObject _greenHat1;
    public GameObject _greenHat2;

    /// <summary>
    /// The running tween that rotates the weapon. Each new swing or aim kills it first so two
    /// tweens never write the hand angle at once; ProcessMove replaces it without killing.
    /// </summary>
    Tweener _handTweener = null;
    /// <summary>
    /// While either flag is set, the CanMove setter forces movement off whatever value is assigned.
    /// </summary>
    bool _dizzy = false;
    bool _death = false;

    /// <summary>
    /// Coroutine that instantiates the player prefab under the shared parent and attaches it to the
    /// Player entity through renderObj. A positive TeamID swaps in the team's animator and death
    /// sprite. Only for the locally driven character does it centre the camera, wait frame by frame
    /// until MainUIController.Instance exists, and hand the controller to the joystick. On that
    /// path it also builds the single-mode or team-mode game UI, the latter using the
    /// GameUIController4vs4vs4 subclass, if none exists yet.
    /// </summary>
    public static IEnumerator Create(Player player, Vector2 startPos) {
        if (_allParent == null) {
            _allParent = new GameObject("players");
            _allParent.transform.position = Vector3.zero;
            _allParent.transform.localScale = Vector3.one;
        }

        if (_camera == null) {
            _camera = GameObject.Find("Camera").GetComponent<Camera>();
            _cameraTransform = _camera.transform;
        }

        GameObject playerGo = Instantiate(Resources.Load<GameObject>("Prefab/player"));
        playerGo.transform.parent = _allParent.transform;
        var controller = playerGo.GetComponent<PlayerController>();
        // Setting the position before Player is assigned also seeds _predictPos, so a remote
        // character's first NetUpdate has a valid end point.
        controller.ResetPostion(startPos);
        controller.MyAnimator = playerGo.GetComponent<Animator>();

        if (player.TeamID > 0) {
            controller.MyAnimator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animations/player/team" + player.TeamID);
            controller._playerDieBodyRender.sprite = Resources.Load<Sprite>("Images/playerdie" + player.TeamID);
        }

        // Assigning Player runs the setter below, which needs the prefab fields already present.
        // TransForm is set on the next line, so the setter itself must not read TransForm.
        controller.Player = player;
        controller.TransForm = playerGo.transform;
        player.renderObj = controller;
        if (player.isPlayer() ) {
            _cameraTransform.position = startPos;
            // yield return 1 just resumes on the next frame, so this polls once per frame until
            // the main UI controller registers itself.
            while (MainUIController.Instance == null) {
                yield return 1;
            }

            if (MainUIController.Instance != null && MainUIController.Instance.UI.parent != null) {
                MainUIController.Instance.UI.RemoveFromParent();
            }

            GObject teamUI = GRoot.inst.GetChild("team");
            if (teamUI != null) {
                teamUI.Dispose();
            }
            JoyStickController.Instance.MyController = controller;
            JoyStickController.Instance.Enabled = true;
            // The game UI is built only once; later local spawns (for example a new match) reuse
            // it if GameUIController.Instance is still alive.
            if (GameUIController.Instance == null) {
                GComponent ui = null;
                GameUIController gameUIController = null;
                switch (MainUIController.Instance.FightMode) {
                    case FightMode.Single:
                        ui = UIPackage.CreateObject(Const.MainPackageName, "GameUI").asCom;
                        gameUIController = ui.displayObject.gameObject.AddComponent<GameUIController>();
                        break;
                    case FightMode.Team:
                        ui = UIPackage.CreateObject(Const.MainPackageName, "GameUI444").asCom;
                        gameUIController = ui.displayObject.gameObject.AddComponent<GameUIController4vs4vs4>();
                        break;
                }

                gameUIController.UI = ui;
                Tools.SetComponentFullScreen(ui);
                GRoot.inst.AddChildAt(ui, 0);
                SoundManager.PlayMusic("sound/backexciting");
            }
            // Positions the name bar immediately so it does not flash at its default spot before
            // the first LateUpdate.
            controller.RefreshName();
        }
    }

    public static void DestroyPlayers() {
        Destroy(_allParent);
        _allParent = null;
    }

    GComponent _nameBar = null;
    GGroup _wordGrp = null;


    Player _player;
    public Player Player {
        get {
            return _player;
        }
        // Besides storing the entity, the setter loads custom face and back textures when RoleID
        // is not 1, builds and labels the floating name bar, and tags the body collider. It also
        // chooses which trigger components to attach. Remote characters whose IsNotAI is true lose
        // the weapon's Rigidbody2D and box colliders, so only their body can be hit locally. The
        // local character and AI characters get both weapon and body triggers.
        set {
            _player = value;
            
            if (value.RoleID != 1) {
                FileHelper.GetTexture(value.RoleID + "_1.png", SetFace, string.Empty);
                FileHelper.GetTexture(value.RoleID + "_2.png", SetBack, string.Empty);
            }
            _nameBar = UIPackage.CreateObject(Const.MainPackageName, "name").asCom;
            _nameBar.SetPivot(0.5f, 0.5f, true);

            _wordGrp = _nameBar.GetChild("groWord").asGroup;
            _wordGrp.visible = false;

            if (string.IsNullOrEmpty(value.Name)) {
                // An empty Name falls back to a fixed label for IsNotAI entities, or "AI" plus the
                // entity id otherwise, for example "AI42".
                _nameBar.GetChild("title").text = value.IsNotAI ? "玩家" : ("AI" + value.id);
            }
            else {
                _nameBar.GetChild("title").text = value.Name;
            }           
            GRoot.inst.AddChild(_nameBar);

            if (!value.isPlayer()) {
                _bodyRigidBody.transform.tag = Const.Enemy;
                _bodyRigidBody.gameObject.name = Player.id.ToString();
                if (!Player.IsNotAI) {
                    _weaponRigidbody.gameObject.AddComponent<WeaponTrigger>().PlayerController = this;
                    _bodyRigidBody.gameObject.AddComponent<BodyTrigger>().PlayerController = this;
                }
                else {
                    Destroy(_weaponRigidbody.GetComponent<Rigidbody2D>());
                    var colliders = _weaponRigidbody.GetComponentsInChildren<BoxCollider2D>();
                    for (int i = 0; i < colliders.Length; i++) {
                        Destroy(colliders[i]);
                    }
                    _bodyRigidBody.gameObject.AddComponent<BodyTrigger>().PlayerController = this;
                }
            }
            else {
                _bodyRigidBody.transform.tag = Const.Enemy;
                _bodyRigidBody.gameObject.name = Player.id.ToString();
                _weaponRigidbody.gameObject.AddComponent<WeaponTrigger>().PlayerController = this;
                _bodyRigidBody.gameObject.AddComponent<BodyTrigger>().PlayerController = this;
                ShowLines(LinesType.Born);
            }
            // Applies the current KillCount to sword length and reach right away, since a
            // character can join with kills already counted.
            KillCountChanged();
           
        }
    }
    void SetFace(Texture face) {
        // Wraps the downloaded texture in a sprite covering the whole image, pivoted at its centre
        // with 100 pixels per world unit; SetBack does the same for the back renderer.
        _faceRender.sprite = Sprite.Create(face as Texture2D, new Rect(0, 0, face.width, face.height), new Vector2(0.5f, 0.5f), 100);
    }

    void SetBack(Texture back) {
        _backRender.sprite = Sprite.Create(back as Texture2D, new Rect(0, 0, back.width, back.height), new Vector2(0.5f, 0.5f), 100);
    }

    Animator MyAnimator { get; set; }
    public Transform TransForm { get; set; }

    Vector2 _direction = new Vector2(1f, 0f);
    public Vector2 Direction {
        get {
            return _direction;
        }
        // Only the local character derives _degree and turns the hand here. Remote characters get
        // their angle from NetForecastInfo, and AI from ProcessMove, so those paths set the hand
        // themselves.
        set {
            _direction = value;
            if (Player.isPlayer()) {
                _degree = GetAngleFromDirection(value);
                SetHandDirection(_degree);
            }
        }
    }

    /// <summary>
    /// Converts a direction to a whole-degree angle in 0..359 for the network. Atan2 yields
    /// -180..180 and negative results wrap by adding 360, so (0,-1) gives -90 and then 270. The
    /// short cast truncates toward zero, so 45.9 becomes 45.
    /// </summary>
    short GetAngleFromDirection(Vector2 direction) {
        short degree = (short)(Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
        if (degree < 0) {
            degree += 360;
        }
        return degree;
    }

    void SetHandDirection(float degree) {
        _weaponTransform.localEulerAngles = new Vector3(0, 0, degree);
    }

    /// <summary>
    /// Mirrors the body and the weapon hand horizontally by flipping their X scale, rather than
    /// rotating, so sprites keep their vertical orientation.
    /// </summary>
    public void TurnDirection(bool isRight) {
        if (isRight) {
            _turnDirectionTransform.localScale = Vector3.one;
            _handWithWeanponTransform.localScale = Vector3.one;
        }
        else {
            _turnDirectionTransform.localScale = new Vector3(-1, 1, 1);
            _handWithWeanponTransform.localScale = new Vector3(-1, 1, 1);
        }
    }

    /// <summary>
    /// Called with the joystick state for the local character. Releasing the stick zeroes speed and
    /// raises _sendAfterStopRun so the next PlayerCtrl sends one final snapped position.
    /// </summary>
    public void SetMainPlayerSpeed(bool move) {
        if (move) {
            if (!IsSlow) {
                Speed = _normalSpeed;
            }
            else {
                Speed = _slowSpeed;
            }
        }
        else {
            Speed = 0;
            _sendAfterStopRun = true;
        }
    }

    Vector2 _netMoveDirection = Vector2.zero;
    float _speed = 0;

    float Speed {
        get {
            return _speed;
        }
        // Every speed change also drives the run animation: any non-zero value sets the run flag,
        // zero clears it.
        set {
            _speed = value;
            if (value != 0) {
                if (MyAnimator) {
                    MyAnimator.SetBool(Const.RunValue, true);
                }
            }
            else {
                if (MyAnimator) {
                    MyAnimator.SetBool(Const.RunValue, false);
                }
            }
        }
    }

    PlayState PlayerState { get; set; }

    /// <summary>
    /// Static announcement holders are cleared only when the local character is destroyed, on the
    /// assumption that the match is ending. The name bar lives under GRoot rather than this object,
    /// so it is disposed explicitly.
    /// </summary>
    void OnDestroy() {
        if (Player.isPlayer() && _firstBlood != null) {
            _firstBlood = null;
        }
        if (Player.isPlayer() && _greenKing != null) {
            _greenKing = null;
        }
        if (_nameBar != null) {
            _nameBar.Dispose();
        }
    }

    float _predictLengthLeft = 0;

    /// <summary>
    /// Applies a movement report for another character. For IsNotAI entities it predicts where the
    /// sender will be and sets _netMoveDirection, _predictLengthLeft and Speed so NetUpdate covers
    /// the gap in timeLength seconds. A received x above 60 marks a snapped position, since in-area
    /// x never exceeds 36. In that case 100 is subtracted from both axes, mirroring SendCoord's
    /// non-normal form, and no extrapolation is applied. Other entities are placed directly.
    /// </summary>
    public void NetForecastInfo(Vector2 receivePos, float speed, short angle) {
        if (Player.IsNotAI) {
            float timeLength = 0.25f;
            Direction = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad));

            // Time since the previous report feeds the extrapolation; gaps over 0.3 s are replaced
            // by 0.2 s so a stall does not throw the prediction far ahead.
            float rcvTimeInterval = Time.time - lastRecvInfoTime;
            if (rcvTimeInterval > 0.3) {
                rcvTimeInterval = 0.2f;
            }
            if (receivePos.x > 60) {
                receivePos -= new Vector2(100f, 100f);
                _predictPos = receivePos;
                timeLength = 0.1f;
            }
            else {
                // Extrapolates along the reported heading by round-trip time plus the report gap.
                // With Rtt 0.1, gap 0.2 and speed 4.6, the prediction lies 1.38 units ahead of
                // receivePos.
                _predictPos = receivePos + (global::Player.Mine.Rtt + rcvTimeInterval) * speed * Direction;
            }

            var old = _weaponTransform.localEulerAngles.z;
            this._degree = angle;
            if (_handTweener != null) {
                _handTweener.Kill(false);
            }
            // Tweening across a difference of 180 degrees or more would sweep the long way round
            // (350 to 10 would spin through 340 degrees), so large jumps are applied instantly.
            if (Mathf.Abs(old - _degree) >= 180) {
                SetHandDirection(this._degree);
            }
            else {
                _handTweener = DOTween.To(() => {
                    return old;
                }, d => {
                    SetHandDirection(d);
                }, this._degree, timeLength);
            }
            Vector2 localForecastVector2 = _predictPos - new Vector2(TransForm.position.x, TransForm.position.y);
            _predictLengthLeft = localForecastVector2.magnitude;
            if (Direction.x > 0) {
                TurnDirection(true);
            }
            else if (Direction.x < 0) {
                TurnDirection(false);
            }

            _netMoveDirection = localForecastVector2.normalized;
            // Chooses the speed that reaches the prediction in exactly timeLength. For example
            // 1.15 units over 0.25 s gives 4.6 units/s, or over 0.1 s after a snap gives 11.5.
            Speed = _predictLengthLeft / timeLength;
            lastRecvInfoTime = Time.time;
        }
        else {
            if (receivePos.x > 60) {
                receivePos -= new Vector2(100f, 100f);
            }

            _predictPos = receivePos;
            Direction = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad));
            if (Direction.x > 0) {
                TurnDirection(true);
            }
            else if (Direction.x < 0) {
                TurnDirection(false);
            }
            // Entities whose IsNotAI is false jump straight to the reported spot; _predictPos is
            // kept so DoThrowBrick and DoTeleport can start from it.
            TransForm.position = receivePos;
            SetHandDirection(angle);
        }
    }
    
    internal void ResetPostion(Vector2 resetPos) {
        _predictPos = resetPos;
        gameObject.transform.position = resetPos;
    }

    /// <summary>
    /// Advances a remote character toward _predictPos along _netMoveDirection by Speed times the
    /// frame time. When this frame's step would reach or pass the remaining length, it snaps
    /// exactly onto the prediction and zeroes Speed, which also stops the run animation.
    /// </summary>
    public void NetUpdate() {
        if (Speed == 0) {
            return;
        }
        float move = Speed * Time.deltaTime;
        if (move >= _predictLengthLeft) {
            TransForm.position = _predictPos;
            Speed = 0;
        }
        else {
            _predictLengthLeft -= move;
            Vector3 netMoveThisFrame = _netMoveDirection * move;
            TransForm.position += netMoveThisFrame;
        }
    }

    /// <summary>
    /// Exactly one movement path runs per frame: joystick for the local character, prediction for
    /// IsNotAI entities, decision logic for AI.
    /// </summary>
    void Update() {
        if (Player.isPlayer()) {
            PlayerCtrl();
        }
        else if (Player.IsNotAI) {
            NetUpdate();
        }
        else {
            UpdateForAi();
        }
    }

    private void PlayerCtrl() {
        // Pings at most once every 5 s to keep Rtt current for other clients' extrapolation.
        if (Time.time > _sentRttTime) {
            global::Player.Mine.Ping();
            _sentRttTime = Time.time + 5f;
        }

        if (Speed != 0) {
            Vector3 offset = Time.deltaTime * Speed * Direction;
            Vector3 pos = TransForm.position + offset;

            bool isCorner = false;

            // Movement is clamped to the arena; isCorner reports whether any axis was clamped.
            pos = ClampInArea(pos, ref isCorner);

            TransForm.position = pos;
            _cameraTransform.position = pos;
            // Positions go out at most every 0.2 s. When clamped at an edge the snapped form is
            // sent, so receivers place the character exactly instead of extrapolating into the
            // wall.
            if (Time.time > _nextSendCoordTime) {
                if (!isCorner) {
                    SendCoord(true);
                }
                else {
                    SendCoord(false);
                }
                _nextSendCoordTime = Time.time + 0.2f;
            }
        }
        else {
            // After the stick is released, exactly one snapped position is sent so remote views
            // settle on the stop point.
            if (_sendAfterStopRun) {
                SendCoord(false);
                _sendAfterStopRun = false;
            }
        }
    }

    /// <summary>
    /// Clamps to the arena rectangle x in [-36, 36] and y in [-27, 27]. isCorner becomes true if
    /// either axis was clamped, for example (40, 5) returns (36, 5) with isCorner true.
    /// </summary>
    public static Vector3 ClampInArea(Vector3 pos, ref bool isCorner) {
        isCorner = false;
        if (pos.x < -36) {
            pos.x = -36;
            isCorner = true;
        }
        else if (pos.x > 36) {
            pos.x = 36;
            isCorner = true;
        }

        if (pos.y < -27) {
            pos.y = -27;
            isCorner = true;
        }
        else if (pos.y > 27) {
            pos.y = 27;
            isCorner = true;
        }
        return pos;
    }

    /// <summary>
    /// Encodes the position as hundredths in shorts. The non-normal form first adds 100 to each
    /// axis so receivers can tell a snap from a moving report. For example x = 10.5 sends 1050
    /// normally or 11050 snapped, and 136 × 100 = 13600 stays inside short range. Speed is also
    /// sent in hundredths, with the current network angle.
    /// </summary>
    void SendCoord(bool normal) {
        short posx = 0;
        short posy = 0;
        if (normal) {
            posx = (short)(TransForm.position.x * 100);
            posy = (short)(TransForm.position.y * 100);
        }
        else {
            posx = (short)((TransForm.position.x + 100) * 100);
            posy = (short)((TransForm.position.y + 100) * 100);
        }
        global::Player.Mine.SendCoord(Player, posx, posy, (short)(_speed*100), _degree);
    }

    Vector2 _predictPos = new Vector2();
    /// <summary>
    /// Network facing angle in whole degrees, starting at -90, pointing down.
    /// </summary>
    short _degree = -90;

    private float lastRecvInfoTime = 0f;
    bool _sendAfterStopRun = false;

    float _nextSendCoordTime = -1;

    float _sentRttTime = -1;

    /// <summary>
    /// Seconds between AI target searches while a target is held; after losing or hitting a target
    /// the next search comes 0.5 s later instead.
    /// </summary>
    float _searchTargeInteval = 5f;

    bool _isSlow = false;

    float _nextSearchTargetTime = 0;
    float _nextChangeDirectionTime = 0;

    public bool IsSlow {
        get {
            return _isSlow;
        }
        // Toggles the grey slow tint. Speed itself is not changed here; callers reapply it through
        // SetMainPlayerSpeed or the CanMove setter.
        set {
            _isSlow = value;
            if (value) {
                SetBodyColorForState(ColorState.Slow);
            }
            else {
                SetBodyColorForState(ColorState.Normal);
            }
        }
    }

    internal void OnSlow(bool isSlow) {
        IsSlow = isSlow;
    }

    /// <summary>
    /// Next time the AI may try a teleport, reset to 10–20 s ahead after each attempt or
    /// reposition.
    /// </summary>
    float _nextTelportTime = 0;

    /// <summary>
    /// Destroys every cached brick, giant, kid and food object and empties the shared lists, so
    /// nothing from a finished match survives into the next.
    /// </summary>
    public static void ClearCache() {
        for (int i = 0; i < _brickGos.Count; i++) {
            Destroy(_brickGos[i]);
        }
        for (int i = 0; i < _giantGos.Count; i++) {
            Destroy(_giantGos[i]);
        }
        for (int i = 0; i < _kidGos.Count; i++) {
            Destroy(_kidGos[i]);
        }
        for (int i = 0; i < _foodGos.Count; i++) {
            Destroy(_foodGos[i]);
        }
        _brickGos.Clear();
        _giantGos.Clear();
        _kidGos.Clear();
        _foodGos.Clear();
    }

    /// <summary>
    /// Colours this character's name relative to the local player: blue when the local player has
    /// beaten it, red when it has beaten the local player, black otherwise.
    /// </summary>
    public void ChangeNameColor(NameType nameType) {
        switch (nameType) {
            case NameType.Normal:
                _nameBar.GetChild("title").asTextField.color = Color.black;
                break;
            case NameType.BeatByMe:
                _nameBar.GetChild("title").asTextField.color = Color.blue;
                break;
            case NameType.BeatMe:
                _nameBar.GetChild("title").asTextField.color = Color.red;
                break;
            default:
                break;
        }
    }

    private void LateUpdate() {
        RefreshName();
    }
    /// <summary>
    /// Runs in LateUpdate so the label follows the position after this frame's movement. The bar is
    /// hidden when the character projects outside the screen. Otherwise the Unity screen point,
    /// whose origin is bottom-left, is flipped to the top-left origin GRoot uses. It is then raised
    /// 100 UI units so it sits above the head.
    /// </summary>
    private void RefreshName() {
        Vector3 screenPos = TransForm.position;
        screenPos = _camera.WorldToScreenPoint(screenPos);
        if (screenPos.x < 0 || screenPos.x > Screen.width || screenPos.y < 0 || screenPos .y> Screen.height) {
            _nameBar.visible = false;
        }
        else {
            screenPos.y = Screen.height - screenPos.y;
            
            _nameBar.xy = GRoot.inst.GlobalToLocal(screenPos) + new Vector2(0,-100);
            _nameBar.visible = true;
        }
    }

    /// <summary>
    /// Shows a speech line from the cached player info for the given event, in the bubble above
    /// this character's name. The voice clip plays only if no bubble is already showing, so rapid
    /// events do not stack audio. A one-shot timer hides the bubble 2.5 s after each call.
    /// </summary>
    public void ShowLines(LinesType linesType) {
        string word = string.Empty;
        AudioClip voice = null;
        switch (linesType) {
            case LinesType.Born:
                word = Cache.Instance.PlayerInfo.Word1;
                voice = Cache.Instance.PlayerInfo.Voice1;
                break;
            case LinesType.HitPlayer:
                word = Cache.Instance.PlayerInfo.Word2;
                voice = Cache.Instance.PlayerInfo.Voice2;
                break;
            case LinesType.HitKid:
                word = Cache.Instance.PlayerInfo.Word3;
                voice = Cache.Instance.PlayerInfo.Voice3;
                break;
            case LinesType.UseBrick:
                word = Cache.Instance.PlayerInfo.Word4;
                voice = Cache.Instance.PlayerInfo.Voice4;
                break;
            default:
                break;
        }
        if (!_wordGrp.visible && voice != null) {
            GRoot.inst.PlayOneShotSound(voice);
        }
        _nameBar.GetChild("word").text = word;
        _wordGrp.visible = true;
        Timers.inst.Add(2.5f, 1, (o) => {
            _wordGrp.visible = false;
        });
    }

    /// <summary>
    /// Tints face, body and both hands together; the face renderer's presence is checked as a guard
    /// for the others, which are assumed to exist alongside it. Normal and any unlisted state use
    /// white.
    /// </summary>
    void SetBodyColorForState(ColorState state) {
        Color color = Color.white;
        switch (state) {
            case ColorState.Invincible:
                color = _invicibleColor;
                break;
            case ColorState.Slow:
                color = _slowColor;
                break;
        }
        if (_faceRender) {
            _faceRender.color = color;
            _bodyRender.color = color;
            _hand1Render.color = color;
            _hand2Render.color = color;
        }
    }

    Transform _target = null;

    Transform Target {
        get {
            return _target;
        }
        set {
            _target = value;
        }
    }

    /// <summary>
    /// AI logic, run on every client for each AI character. When the entity signals ResetTarget,
    /// the character tweens over 0.5 s to the reset point, and movement stays off until
    /// TweenMoveComplete. It also resolves TargetID to the transform of a player, kid or giant.
    /// Only the client whose id matches ControllID sends decisions: teleport on timer, brick throw
    /// within 10 units, attack within weapon reach, and periodic re-search. Other clients just move
    /// the character toward its target.
    /// </summary>
    void UpdateForAi() {
        if (Player.ResetTarget) {
            _nextTelportTime = Time.time + Random.Range(10f, 20f);
            CanMove = false;
            if (Player.ResetPosX > TransForm.position.x) {
                TurnDirection(true);
            }
            else {
                TurnDirection(false);
            }
            Direction = new Vector2(Player.ResetPosX - TransForm.position.x, Player.ResetPosY - TransForm.position.y).normalized;
            
            // The hand is set from the raw Atan2 angle here; _degree is updated only later, by
            // ProcessMove, when the direction is refreshed.
            SetHandDirection(Mathf.Atan2(Direction.y, Direction.x) * Mathf.Rad2Deg);

            Target = null;
            if (KBEngineApp.app.entities.ContainsKey(Player.TargetID)) {
                var targetEntity = KBEngineApp.app.entities[Player.TargetID];
                if (targetEntity.renderObj != null) {
                    if (targetEntity.renderObj is PlayerController) {
                        Target = (targetEntity.renderObj as PlayerController).TransForm;
                    }
                    else if (targetEntity.renderObj is KidController) {
                        Target = (targetEntity.renderObj as KidController).TransForm;
                    }
                    else if (targetEntity.renderObj is GiantController) {
                        Target = (targetEntity.renderObj as GiantController).TransForm;
                    }
                }
            }
            TransForm.DOMove(new Vector3(Player.ResetPosX, Player.ResetPosY, 0f), 0.5f).OnComplete(TweenMoveComplete);
            Player.ResetTarget = false;
        }

        // A target whose object is hidden, such as a removed kid or a dead character's parts, is
        // dropped, and the search is retried after 0.5 s.
        if (Target != null && !Target.gameObject.activeInHierarchy) {
            Target = null;
            _nextSearchTargetTime = Time.time + 0.5f;
        }
        
        if (CanMove) {
            ProcessMove();
            if (Player.ControllID == global::Player.Mine.id) {
                if (Target != null) {
                    if (Time.time > _nextTelportTime) {
                        _nextTelportTime = Time.time + Random.Range(10f, 20f);

                        PrepairTeleport();
                    }

                    // Brick range is compared as squared distance: 100 means within 10 world
                    // units.
                    if (_brick.activeSelf &&
                        Vector3.SqrMagnitude(TransForm.position - Target.position) < 100f) {
                        PrepairThrowBrick();
                    }

                    // Attack range is the squared weapon reach from KillCountChanged. After
                    // attacking, the target is cleared so the AI picks again 0.5 s later.
                    if (Vector3.SqrMagnitude(TransForm.position - Target.position) < _weaponSqrLength) {
                        PrepairAttack();
                        Target = null;
                        _nextSearchTargetTime = Time.time + 0.5f;
                    }
                }

                if (CanMove && Time.time > _nextSearchTargetTime) {
                    SearchAndResetTarget();
                    _nextSearchTargetTime = Time.time + _searchTargeInteval;
                }
            }
        }
    }

    void TweenMoveComplete() {
        CanMove = true;
    }

    /// <summary>
    /// Moves an AI character straight toward its target, clamped to the arena. Direction, facing
    /// and hand angle are refreshed at most every 0.5 s and held in between, so movement bends in
    /// steps. Without a target it stands still.
    /// </summary>
    public void ProcessMove() {
        if (Target == null) {
            Speed = 0;
            return;
        }
        if (Time.time > _nextChangeDirectionTime) {
            Direction = (Target.position - TransForm.position).normalized;

            _nextChangeDirectionTime = Time.time + 0.5f;

            if (Direction.x > 0) {
                TurnDirection(true);
            }
            else if (Direction.x < 0) {
                TurnDirection(false);
            }
            _degree = GetAngleFromDirection(Direction);

            var old = _weaponTransform.localEulerAngles.z;
            if (Mathf.Abs(old - _degree) >= 180) {
                SetHandDirection(_degree);
            }
            else {
                _handTweener = DOTween.To(() => {
                    return old;
                }, d => {
                    SetHandDirection(d);
                }, this._degree, 0.5f);
            }
        }

        float moveLength = Speed * Time.deltaTime;

        Vector3 toMove = Direction * moveLength;

        bool isCorner = false;
        TransForm.position = ClampInArea(TransForm.position + toMove, ref isCorner);

    }

    /// <summary>
    /// Picks the nearest eligible entity by squared distance. Players are skipped if they list this
    /// character among their Haters, are invincible or share a positive TeamID. Kids are skipped if
    /// inactive or, while a brick is held, not targeting this character. Giants are skipped while a
    /// brick is held. If the winner is the current target the search ends quietly. Otherwise a
    /// SetTarget request goes out with a point half a second of travel toward it, and movement
    /// stops until the reply drives the ResetTarget path in UpdateForAi.
    /// </summary>
    void SearchAndResetTarget(bool forceSend = false) {
        float minDis = float.MaxValue;
        Entity target = null;
        Transform targetTransform = null;
        foreach (var item in KBEngineApp.app.entities.Values) {
            if (item.renderObj == null) {
                continue;
            }
            if (item.id == Player.id) {
                continue;
            }
            if (item is Player) {
                PlayerController playerController = item.renderObj as PlayerController;
                if (playerController == null) {
                    continue;
                }
                if (playerController.Haters.Contains(Player.id)) {
                    continue;
                }
                if (playerController.Invincible) {
                    continue;
                }
                if (Player.TeamID > 0 && Player.TeamID == playerController.Player.TeamID) {
                    continue;
                }
                float curDis = Vector3.SqrMagnitude(playerController.TransForm.position - this.TransForm.position);
                if (curDis < minDis) {
                    minDis = curDis;
                    target = item;
                    targetTransform = playerController.TransForm;
                }
            }
            else if (item is Kid) {
                KidController kidController = item.renderObj as KidController;
                if (kidController == null || !kidController.gameObject.activeSelf) {
                    continue;
                }
                if (_brick.activeSelf && kidController.Target != TransForm) {
                    continue;
                }
                float curDis = Vector3.SqrMagnitude(kidController.TransForm.position - this.TransForm.position);
                if (curDis < minDis) {
                    minDis = curDis;
                    target = item;
                    targetTransform = kidController.TransForm;
                }
            }
            else if (item is Giant) {
                GiantController giantController = item.renderObj as GiantController;
                if (giantController == null) {
                    continue;
                }
                if (_brick.activeSelf) {
                    continue;
                }
                float curDis = Vector3.SqrMagnitude(giantController.TransForm.position - this.TransForm.position);
                if (curDis < minDis) {
                    minDis = curDis;
                    target = item;
                    targetTransform = giantController.TransForm;
                }
            }
        }
        if (target != null) {
            if (Target == targetTransform && !forceSend) {
                return;
            }

            // The point sent is Speed × 0.5 units from here toward the target. At 4.6 units/s that
            // is 2.3 units, sent in hundredths as shorts.
            Vector3 predictTarget = this.TransForm.position + Speed* 0.5f * (targetTransform.position - this.TransForm.position).normalized;
            global::Player.Mine.SetTarget(Player, (short)(predictTarget.x * 100), (short)(predictTarget.y * 100), target.id);
            CanMove = false;
        }
    }

    /// <summary>
    /// Squared weapon reach used by the AI attack check. KillCountChanged replaces it with (1.5 ×
    /// blade scale)², so at zero kills it becomes 5.0625, a reach of 2.25 units.
    /// </summary>
    float _weaponSqrLength = (1.5f * 1.5f) * (1.5f * 1.5f);

    bool _canMove = true;

    public bool CanMove {
        get {
            return _canMove;
        }
        // Death or dizziness overrides any assignment to false. Turning movement off zeroes Speed.
        // Turning it on restores the normal or slow speed only for entities whose IsNotAI is
        // false; the others get speed from the joystick or NetUpdate instead.
        set {
            if (_death || _dizzy) {
                value = false;
            }
            _canMove = value;
            if (!value) {
                Speed = 0;
            }
            else {
                if (!Player.IsNotAI) {
                    if (IsSlow) {
                        Speed = _slowSpeed;
                    }
                    else {
                        Speed = _normalSpeed;
                    }
                }
            }
        }
    }

    bool _isAttacking = false;
    public bool IsAttacking {
        get {
            return _isAttacking;
        }
        // Starting an attack flushes a snapped position if the character was moving or owed a stop
        // report, then freezes movement. It also pulls the hand back 60 degrees over 0.15 s, and
        // _degree is lowered by the same 60. Ending the attack only re-enables movement; DoAttack
        // restores the angle.
        set {
            _isAttacking = value;
            if (value) {
                if (Speed > 0 || _sendAfterStopRun) {
                    SendCoord(false);
                    _sendAfterStopRun = false;
                    Speed = 0;
                }
                CanMove = false;
                float old = _degree;
                _degree = (short)(_degree - 60);

                if (_handTweener != null) {
                    _handTweener.Kill(false);
                }
                _handTweener = DOTween.To(() => {
                    return old;
                }, d => {
                    SetHandDirection(d);
                }, _degree, 0.15f);
            }
            else {
                CanMove = true;
            }
        }
    }

    /// <summary>
    /// Refuses while already attacking or unable to move. Otherwise it sets IsAttacking first, so
    /// the angle sent is the pulled-back _degree, and returns whether a command went out.
    /// </summary>
    internal bool PrepairAttack() {
        if (IsAttacking || !CanMove) {
            return false;
        }
        IsAttacking = true;
        global::Player.Mine.SendFightCmd(FightCmd.Attack, Player, _degree,0);
        return true;
    }

    /// <summary>
    /// Plays the swing from the given angle through 120 degrees over 0.3 s, then clears IsAttacking
    /// and rests the hand at the given angle plus 60. If called with the value PrepairAttack sent,
    /// for example 30 after a pull-back from 90, it ends back at 90.
    /// </summary>
    internal void DoAttack(short degree) {
        if (_handTweener != null) {
            _handTweener.Kill(false);
        }
        SetHandDirection(degree);
        int targetDegree = degree + 120;

        _handTweener = DOTween.To(() => {
            return degree;
        }, d => {
            SetHandDirection(d);
        }, targetDegree, 0.3f).OnComplete(() => {
            IsAttacking = false;
            this._degree = (short)(degree + 60);
            SetHandDirection(this._degree);

        });
    }

    bool _isTeleport = false;
    float _telePortTime = -1;

    /// <summary>
    /// Starting a teleport sets a 3 s cooldown measured from the start. It also flushes a snapped
    /// position if needed, freezes movement and plays the run animation at 10× speed as the dash
    /// visual. Ending it re-enables movement and, for the local character whose joystick is still
    /// held, restores the run speed.
    /// </summary>
    public bool IsTeleport {
        get {
            return _isTeleport;
        }

        set {
            _isTeleport = value;
            if (value) {
                _telePortTime = Time.time + 3f;

                if (Speed > 0 || _sendAfterStopRun) {
                    SendCoord(false);
                    _sendAfterStopRun = false;
                    Speed = 0;
                    MyAnimator.SetBool(Const.RunValue,true);
                    MyAnimator.speed = 10;
                }
                else {
                    MyAnimator.SetBool(Const.RunValue, true);
                    MyAnimator.speed = 10;
                }

                CanMove = false;
            }
            else {
                CanMove = true;
                if (Player.isPlayer() && JoyStickController.Instance.IsTouching) {
                    if (IsSlow) {
                        Speed = _slowSpeed;
                    }
                    else {
                        Speed = _normalSpeed;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Refuses while teleporting, on cooldown or frozen. Otherwise it aims 9 units along Direction,
    /// clamps that to the arena and sends the destination in hundredths. The move itself waits for
    /// DoTeleport.
    /// </summary>
    internal bool PrepairTeleport() {
        if (IsTeleport || Time.time < _telePortTime || !CanMove) {
            return false;
        }

        IsTeleport = true;
        Vector3 toMove = Direction * 9f;
        Vector2 teleportPos = TransForm.position + toMove;

        bool isCorner = true;
        teleportPos = ClampInArea(teleportPos, ref isCorner);

        global::Player.Mine.SendFightCmd(FightCmd.Teleport, Player, (int)(teleportPos.x * 100), (int)(teleportPos.y * 100));
        return true;
    }

    /// <summary>
    /// Executes a teleport with a 0.3 s tween, then clears IsTeleport and resets animator speed.
    /// The local character's camera follows every tween step. A remote character first stops
    /// prediction and jumps to _predictPos so the tween starts from its last known spot.
    /// </summary>
    internal void DoTeleport(float x, float y) {
        MyAnimator.SetBool(Const.RunValue, false);
        if (Player.isPlayer()) {
            TransForm.DOMove(new Vector3(x, y), 0.3f).OnComplete(() => {
                IsTeleport = false;
                MyAnimator.speed = 1;
            }).OnUpdate(() => {
                _cameraTransform.position = TransForm.position;
            });
        }
        else {
            Speed = 0;
            TransForm.position = _predictPos;
            TransForm.DOMove(new Vector3(x, y), 0.3f).OnComplete(() => {
                IsTeleport = false;
                MyAnimator.speed = 1; 
            });
        }
    }

    bool _isBricking = false;

    /// <summary>
    /// Starting a throw flushes a pending snapped position and freezes movement, then swings the
    /// brick from 0 to 120 degrees over 0.15 s. It shares _handTweener with the weapon, so a throw
    /// cancels any swing in progress.
    /// </summary>
    bool IsBricking {
        get {
            return _isBricking;
        }
        set {
            _isBricking = value;
            if (value) {
                if (Speed > 0 || _sendAfterStopRun) {
                    SendCoord(false);
                    _sendAfterStopRun = false;
                }
                CanMove = false;
                
                if (_handTweener != null) {
                    _handTweener.Kill(false);
                }
                _handTweener = DOTween.To(() => {
                    return 0f;
                }, d => {
                    _brickRotatonTransform.localEulerAngles = new Vector3(0, 0, d);
                }, 120f, 0.15f);
            }
            else {
                CanMove = true;
            }
        }
    }

    /// <summary>
    /// Needs a visible brick, no throw under way and freedom to move. Energy is zeroed locally at
    /// once, and the throw itself waits for DoThrowBrick.
    /// </summary>
    internal bool PrepairThrowBrick() {
        if (!_brick.activeSelf || IsBricking || !CanMove) {
            return false;
        }
        IsBricking = true;
        Player.Energy = 0;
        global::Player.Mine.SendFightCmd(FightCmd.ThrowBrick, Player, 0, 0);
        return true;
    }

    /// <summary>
    /// Launches the brick from the current position (local character) or the last prediction
    /// (others), 20 units along Direction over 2 s. Named by the thrower's id, it is destroyed when
    /// the flight ends unless DestroyBrick already removed it on impact.
    /// </summary>
    public void DoThrowBrick() {
        Vector3 body = Vector3.zero;
        if (Player.isPlayer()) {
            body = TransForm.position;
        }
        else {
            body = _predictPos;
        }

        if (_handTweener != null) {
            _handTweener.Kill(false);
        }
        _brickRotatonTransform.localEulerAngles = new Vector3(0, 0, 0);
        IsBricking = false;
        _brick.SetActive(false);
        var brickGo = Instantiate(Resources.Load<GameObject>("Prefab/flying"));
        brickGo.name = Player.id.ToString();
        brickGo.transform.position = body;
        Vector3 move = 20f * Direction;
        Vector3 endPos = body + move;
        _brickGos.Add(brickGo);
        brickGo.transform.DOMove(endPos, 2f).OnComplete(() => {
            if (_brickGos.Contains(brickGo)) {
                _brickGos.Remove(brickGo);
                Destroy(brickGo);
            }         
        });
    }

    internal void HitBrick(int playerID) {
        DestroyBrick(playerID);
    }

    /// <summary>
    /// Removes the first brick whose name matches the thrower's id, so with two bricks in flight
    /// from one player the older list entry goes first. It does nothing if none matches.
    /// </summary>
    static void DestroyBrick(int playerID) {
        string name = playerID.ToString();
        GameObject go = null;
        for (int i = 0; i < _brickGos.Count; i++) {
            if (_brickGos[i].name == name) {
                go = _brickGos[i];
                break;
            }
        }
        if (go != null) {
            _brickGos.Remove(go);
            Destroy(go);
        }
    }

    /// <summary>
    /// When the local player threw the brick, the local character shows its brick line. The
    /// victim's brick is removed, it turns dizzy and frozen for 2 s with the effect shown, and then
    /// its dizziness clears and movement is re-enabled.
    /// </summary>
    internal void BeHitByBrick(int playerID) {

        if (playerID == global::Player.Mine.id) {
            (global::Player.Mine.renderObj as PlayerController).ShowLines(LinesType.UseBrick);
        }
        DestroyBrick(playerID);
        MyAnimator.SetBool(Const.RunValue, false);
        _dizzy = true;
        CanMove = false;
        _dizzyEffect.SetActive(true);
        Timers.inst.Add(2f, 1, o => {
            if (_dizzyEffect) {
                _dizzyEffect.SetActive(false);
            }
            _dizzy = false;
            CanMove = true;
        });
    }

    /// <summary>
    /// Invincibility is a deadline, not a flag. Setting true extends it to at least 2 s from now
    /// without shortening a longer one, such as the 10 s Death sets. Setting false clears it at
    /// once. Either way the tint is updated.
    /// </summary>
    public bool Invincible {
        get {
            return Time.time < _invincibleTime;
        }
        set {
            if (value) {
                if (_invincibleTime < Time.time + 2f) {
                    _invincibleTime = Time.time + 2f;
                }
                SetBodyColorForState(ColorState.Invincible);

            }
            else {
                _invincibleTime = 0f;
                SetBodyColorForState(ColorState.Normal);
            }
        }
    }
    float _invincibleTime = -1;
    /// <summary>
    /// Reaction to being struck by another player. It ends this character's hit streak, with a
    /// shutdown announcement at 6 or more, and grants 2 s of invincibility. It freezes and shows
    /// the crying face for 1 s, unless death intervenes. The very first hit of the match is
    /// announced once, via the static _firstBlood.
    /// </summary>
    private void BeHit() {

        NotBrokenHit = 0;
        MyAnimator.SetBool(Const.RunValue, false);
        CanMove = false;

        Invincible = true;
        Timers.inst.Add(2, 1, o => {
            Invincible = false;
        });

        _faceForDie.SetActive(false);
        _cryForDie.SetActive(true);

        if (_firstBlood == null) {
            _firstBlood = this;
            GameUIController.Instance.ShowFlagInfo(string.Format("[color=#0000cc]{0}[/color]戴了第一顶绿帽", Player.Name), "喜当爹", "1st Green Hat");
        }

        Timers.inst.Add(1, 1, (o) => {
            CanMove = true;
            if (!_death && _faceForDie) {
                _faceForDie.SetActive(true);
                _cryForDie.SetActive(false);
            }
        });
    }

    int _notBrokenHit = 0;

    int NotBrokenHit {
        get {
            return _notBrokenHit;
        }
        // Consecutive-hit streak. Announcements fire when it reaches exactly 4, 6, 9, 12 or 16.
        // Resetting to 0 from 6 or more fires a shutdown announcement before the value is stored.
        set {
            if (value == 0) {
                if (_notBrokenHit >= 6) {
                    GameUIController.Instance.ShowFlagInfo(string.Format("绿人狂魔[color=#0000cc]{0}[/color]被人绿了", Player.Name), "苍天饶过谁", "Shut Down");
                }
            }
            _notBrokenHit = value;
            switch (value) {
                case 4:
                    GameUIController.Instance.ShowFlagInfo(string.Format("[color=#0000cc]{0}[/color]正在大绿四方！", Player.Name), "臭不要脸", "Greening Spree");
                    break;
                case 6:
                    GameUIController.Instance.ShowFlagInfo(string.Format("[color=#0000cc]{0}[/color]绿人如麻了！", Player.Name), "没羞没臊", "Greening Rampage");
                    break;
                case 9:
                    GameUIController.Instance.ShowFlagInfo(string.Format("[color=#0000cc]{0}[/color]人挡绿人！佛挡绿佛！", Player.Name), "淫荡无耻", "Greening Unstoppable");
                    break;
                case 12:
                    GameUIController.Instance.ShowFlagInfo(string.Format("[color=#0000cc]{0}[/color]主宰了比赛", Player.Name), "骚气逼人", "Greening Dominating");
                    break;
                case 16:
                    GameUIController.Instance.ShowFlagInfo(string.Format("[color=#0000cc]{0}[/color]成为天神了！", Player.Name), "淫荡之王", "Greening Godlike");
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Handles a hit this character scored on a player. It speaks a line if local, extends the
    /// streak and applies BeHit and hater tracking to the victim when the victim has a
    /// PlayerController. It drops foodCount food near this character, using this player's id as
    /// seed. If the victim entity or its view is missing, the method returns before dropping food.
    /// </summary>
    internal void HitSomeOne(int beHitPlayerID, int foodCount) {
        if (Player.isPlayer()) {
            ShowLines(LinesType.HitPlayer);
        }

        NotBrokenHit++;

        Entity hitEntity = null;
        KBEngineApp.app.entities.TryGetValue(beHitPlayerID, out hitEntity);
        if (hitEntity == null || hitEntity.renderObj == null) {
            return;
        }
        PlayerController controller = hitEntity.renderObj as PlayerController;
        if (controller != null) {
            controller.BeHit();
            controller.AddHater(Player.id);
        }
        CreateFood(TransForm.position, Player.id, foodCount);
    }

    /// <summary>
    /// Plays the death sequence. The character is invincible for 10 s, shows three hats and is
    /// frozen. Reaching 3 or more deaths with more deaths than the current holder makes it the new
    /// top-death character with an announcement. After 0.5 s the body swaps to the death effect,
    /// and 3 s later it respawns: hats cleared, name colours reset, Haters emptied, moved to
    /// posx/posy given in hundredths, invincibility ended.
    /// </summary>
    internal void Death(int posx, int posy) {
        _death = true;
        Invincible = true;
        _invincibleTime = Time.time + 10f;
        SetHatCount(3);
        CanMove = false;

        if (Player.DieCount >= 3) {
            if (_greenKing == null || _greenKing.Player.DieCount < Player.DieCount) {
                _greenKing = this;
                GameUIController.Instance.ShowFlagInfo(string.Format("[color=#0000cc]{0}[/color]成为新的绿帽王", Player.Name), "可喜可贺", "Green Hat King");
            }
        }

        Timers.inst.Add(0.5f, 1, o => {
            CanMove = false;
            if (_dieEffect) {
                _dieEffect.SetActive(true);
                _cryForDie.SetActive(true);
                _bodyForDie.SetActive(false);
                _controlForDie.SetActive(false);
                _skillForDie.SetActive(false);
                _faceForDie.SetActive(false);
            }

            Timers.inst.Add(3, 1, o1 => {
                _death = false;
                CanMove = true;
                if (_dieEffect) {
                    _dieEffect.SetActive(false);
                    _cryForDie.SetActive(false);
                    _bodyForDie.SetActive(true);

                    _controlForDie.SetActive(true);
                    _skillForDie.SetActive(true);
                    _faceForDie.SetActive(true);
                    SetHatCount(0);

                    // Respawning ends every grudge. The local character resets the colour of
                    // everyone it had listed, and other characters reset their own colour if the
                    // local player had beaten them.
                    if (Player.isPlayer()) {
                        for (int i = 0; i < Haters.Count; i++) {
                            if (!KBEngineApp.app.entities.ContainsKey(Haters[i])) {
                                continue;
                            }
                            var entity = KBEngineApp.app.entities[Haters[i]];
                            PlayerController controller = entity.renderObj as PlayerController;
                            if (controller != null) {
                                controller.ChangeNameColor(NameType.Normal);
                            }
                        }
                    }
                    else if (Haters.Contains(global::Player.Mine.id)) {
                        ChangeNameColor(NameType.Normal);
                    }
                    Haters.Clear();


                    TransForm.position = new Vector3(posx / 100f, posy / 100f, 0);
                    if (Player.isPlayer()) {
                        _cameraTransform.position = TransForm.position;
                    }
                    Invincible = false;
                    if (Player.isPlayer()) {
                        ShowLines(LinesType.Born);
                    }
                }
            });
        });
    }

    public static List<GameObject> KidGos {
        get {
            return _kidGos;
        }
    }

    internal void HitKid(int kidID, int foodCount) {
        if (Player.isPlayer()) {
            ShowLines(LinesType.HitKid);
        }

        RemoveKid(kidID);
        CreateFood(TransForm.position, Player.id, foodCount);
    }

    /// <summary>
    /// Hides the kid whose object name equals kidID and reactivates it after 6 s at a map position
    /// derived from the kid id. Nothing happens if no kid has that name.
    /// </summary>
    static void RemoveKid(int kidID) {
        string name = kidID.ToString();
        GameObject kidGo = null;
        for (int i = 0; i < _kidGos.Count; i++) {
            if (_kidGos[i].name == name) {
                kidGo = _kidGos[i];
                break;
            }
        }
        if (kidGo != null) {
            kidGo.SetActive(false);

            Timers.inst.Add(6f, 1, o => {
                if (kidGo) {
                    var position = global::Player.Mine.GetRandomMapPostion(kidID);
                    kidGo.transform.position = position;
                    kidGo.SetActive(true);
                }
            });
        }
    }

    /// <summary>
    /// Being hit by a kid removes that kid and slows this character for 2 s. Reassigning CanMove to
    /// itself afterwards reruns the setter, so an AI's speed goes back from slow to normal.
    /// </summary>
    internal void BeHitByKid(int kidId) {
        RemoveKid(kidId);
        IsSlow = true;

        Timers.inst.Add(2f, 1, o => {
            IsSlow = false;
            CanMove = CanMove;
        });
    }

    public static List<GameObject> GiantGos {
        get {
            return _giantGos;
        }
    }

    /// <summary>
    /// Finds the giant whose object name equals the id and lets its controller react. Food is
    /// dropped whether or not the giant was found.
    /// </summary>
    internal void HitGiant(int id, int foodCount) {
        GameObject giantGo = null;
        string name = id.ToString();
        for (int i = 0; i < _giantGos.Count; i++) {
            if (_giantGos[i].name == name) {
                giantGo = _giantGos[i];
                break;
            }
        }
        if (giantGo != null) {
            GiantController controller = giantGo.GetComponent<GiantController>();
            controller.BeHit(this);
        }
        CreateFood(TransForm.position, Player.id, foodCount);
    }

    public static List<GameObject> FoodGos {
        get {
            return _foodGos;
        }
    }

    internal void EatFood(int param1) {
    }

    int foodID;
    /// <summary>
    /// Reseeds Unity's shared random generator with the player id, so every client builds the same
    /// food pattern, and later Random calls anywhere continue from that seed. Each piece is a
    /// random step of up to 1 unit per axis from the previous one, clamped to x in [-35, 35] and y
    /// in [-26, 26]. It uses one of prefabs food0..food6, since the integer range excludes 7. Names
    /// come from a per-instance counter.
    /// </summary>
    private void CreateFood(Vector3 position, int seed, int foodCount) {
        Random.InitState(seed);

        for (int i = 0; i < foodCount; i++) {
            foodID++;

            float x = Random.Range(-1f, 1f);
            float y = Random.Range(-1f, 1f);
            position.x += x;
            position.y += y;
            if (position.x < -35) {
                position.x = -35;
            }
            else if (position.x > 35) {
                position.x = 35;
            }
            if (position.y < -26) {
                position.y = -26;
            }
            else if (position.y > 26) {
                position.y = 26;
            }

            GameObject food = Instantiate(Resources.Load<GameObject>("Prefab/food" + Random.Range(0, 7)));
            food.transform.position = position;
            food.name = foodID.ToString();
            _foodGos.Add(food);
        }
    }

    /// <summary>
    /// Lengthens the sword with kills: scale = 1.5 + 0.15 × KillCount, capped at 4 from 17 kills
    /// on. The squared reach becomes 2.25 × scale², so 10 kills gives scale 3.0 and reach 4.5
    /// units. The hat is moved back onto its anchor, which follows the body.
    /// </summary>
    internal void KillCountChanged() {
        float scaleY = Player.KillCount* 0.15f + 1.5f;
        if (scaleY > 4) {
            scaleY = 4;
        }
        _weaponSqrLength = 2.25f * scaleY * scaleY;
        _swordTransform.localScale = new Vector3(1f, scaleY, 1f);
        _hatTransform.position = _hatAnchorTransform.position;
    }

    internal void HatChanged() {
        SetHatCount(Player.Hat);
    }

    /// <summary>
    /// Shows as many hats as the count for 0–2; any value of 3 or more shows all three.
    /// </summary>
    void SetHatCount(byte count) {
        _greenHat0.SetActive(false);
        _greenHat1.SetActive(false);
        _greenHat2.SetActive(false);
        switch (count) {
            case 0:
                break;
            case 1:
                _greenHat0.SetActive(true);
                break;
            case 2:
                _greenHat0.SetActive(true);
                _greenHat1.SetActive(true);
                break;
            default:
                _greenHat0.SetActive(true);
                _greenHat1.SetActive(true);
                _greenHat2.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// A brick becomes available once Energy reaches 15. For the local character the UI mask shows
    /// the missing share: energy 6 gives fill 1 − 6/15 = 0.6, and a full bar gives 0.
    /// </summary>
    internal void EnegyChanged() {
        if (Player.Energy >= 15) {
            _brick.SetActive(true);
            if (Player.isPlayer()) {
                GameUIController.Instance.BrickMask.fillAmount = 0f;
            }
        }
        else {
            if (Player.isPlayer()) {
                GameUIController.Instance.BrickMask.fillAmount = 1f - Player.Energy / 15f;
            }
            _brick.SetActive(false);
        }
    }

    /// <summary>
    /// Replaces the hater list with up to two ids; zero means no player in that slot.
    /// </summary>
    internal void RefreshHaters(int playerID1, int playerID2) {
        Haters.Clear();
        if (playerID1 != 0) {
            AddHater(playerID1);
        }
        if (playerID2 != 0) {
            AddHater(playerID2);
        }
    }

    /// <summary>
    /// Records that playerID hit this character. Any reverse entry is removed, so two players never
    /// list each other. Name colours follow the local view: the local character marks the hitter
    /// red, and a character hit by the local player marks itself blue. The id must be present in
    /// the entity table, since the indexer lookup throws otherwise.
    /// </summary>
    void AddHater(int playerID) {
        var entity = KBEngineApp.app.entities[playerID];
        PlayerController controller = entity.renderObj as PlayerController;
        if (controller != null && controller.Haters.Contains(Player.id)) {
            controller.Haters.Remove(Player.id);
        }

        if (Player.isPlayer()) {
            if (controller != null) {
                controller.ChangeNameColor(NameType.BeatMe);
            }
        }
        else if (playerID == global::Player.Mine.id) {
            ChangeNameColor(NameType.BeatByMe);
        }

        Haters.Add(playerID);
    }


    /// <summary>
    /// Body tint choices used by SetBodyColorForState.
    /// </summary>
    enum ColorState {
        Normal = 1,
        Invincible = 2,
        Slow = 3,
    }
}
