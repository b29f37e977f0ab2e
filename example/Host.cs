// The host's part, as Unity's player plays it for the game's scripts: it builds each scene as its scene file would
// hold it (objects named after the fields they fill, inspector events wired), sets the screen, starts at Splash,
// runs frames and reads the typed commands of README.md.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Ixmelix.PrizeSpinner.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Plays the host's part from the console. Main feeds typed lines to Do, and Start rebuilds the
/// game at Splash. The scene methods below build each scene from the helpers and name every object
/// after the field it fills, so that click and type can find it by that name.
/// </summary>
public static class Host
{
    /// <summary>
    /// Set by the quit command and cleared by Start. Main checks it before taking each line or
    /// running each frame.
    /// </summary>
    static bool quit;

    /// <summary>
    /// Standard input is read on a background thread into a blocking queue, so the main thread
    /// keeps running frames while no line is waiting. The reader thread is a background thread, so
    /// a pending ReadLine does not keep the process alive once Main returns.
    /// </summary>
    public static void Main()
    {
        // The first scene is built before the reader starts, so the first command already meets
        // Splash.
        Start();
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            // When input ends, CompleteAdding is called. IsCompleted turns true only once the
            // queue is also empty, so lines typed before the end still run.
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        while (!quit && !lines.IsCompleted)
        {
            // TryTake does not block. With no line waiting, a frame runs instead, so between
            // commands frames follow one another with no fixed rate.
            if (lines.TryTake(out var line)) Console.Write(Do(line));
            else PlayerLoop.Frame();
        }
    }

    /// <summary>Starts the game afresh at Splash.</summary>
    public static void Start()
    {
        // PlayerLoop is reset before anything is registered, so a restart drops the previous run's
        // scenes and objects along with quit.
        PlayerLoop.Reset();
        quit = false;
        // This is a 2436 by 1125 landscape screen. The safe area starts 88 from the left and is
        // 2260 wide, so it ends at 2348 and leaves 88 on the right as well.
        Screen.width = 2436;
        Screen.height = 1125;
        Screen.safeArea = new Rect(88, 0, 2260, 1125);
        // Scene builders are keyed by the names the scripts use: Login is the Splash loader's
        // sceneToLoad, GameSelection is what Login loads and the game's gameSelectionSceneName,
        // and FunTarget is a lobby game's sceneToLoad.
        PlayerLoop.scenes["Splash"] = Splash;
        PlayerLoop.scenes["Login"] = LoginScene;
        PlayerLoop.scenes["GameSelection"] = GameSelectionScene;
        PlayerLoop.scenes["FunTarget"] = FunTargetScene;
        SceneManager.LoadScene("Splash");
        // One frame runs before any command, so the first command already finds Splash's objects.
        PlayerLoop.Frame();
    }

    /// <summary>Runs one typed command, then a frame; returns what it prints.</summary>
    public static string Do(string line)
    {
        // The split is limited to three parts, so typed text keeps its spaces. For example, "type
        // usernameIF a b" gives ["type", "usernameIF", "a b"].
        var words = line.Trim().Split(' ', 3);
        try
        {
            switch (words[0])
            {
                case "click":
                    var button = Find<Button>(words[1]);
                    // This returns early, so a refused click runs no frame.
                    if (button == null || !button.interactable) return "no active, interactable button " + words[1] + "\n";
                    button.onClick.Invoke();
                    break;
                case "type":
                    var input = Find<TMP_InputField>(words[1]);
                    if (input == null) return "no active input field " + words[1] + "\n";
                    // "type NAME" with nothing after it empties the field.
                    input.text = words.Length > 2 ? words[2] : "";
                    break;
                case "wait":
                    // The invariant culture makes "0.5" mean half a second whatever the machine's
                    // locale. A bad number throws, and the catch below logs it.
                    var seconds = double.Parse(words[1], CultureInfo.InvariantCulture);
                    var clock = Stopwatch.StartNew();
                    while (clock.Elapsed.TotalSeconds < seconds) PlayerLoop.Frame();
                    break;
                case "show":
                    // Show returns straight away and runs no frame.
                    return Show();
                case "pause":
                case "resume":
                    // pause passes true and resume passes false.
                    PlayerLoop.ApplicationPause(words[0] == "pause");
                    break;
                case "quit":
                    // The frame below still runs. Main then stops before reading the next line.
                    quit = true;
                    break;
                default:
                    // An unknown or empty command prints the help text and runs no frame.
                    return "commands: click NAME, type NAME TEXT, wait SECONDS, show, pause, resume, quit\n";
            }
        }
        catch (Exception e)
        {
            // A command without its name, such as a bare "click", throws IndexOutOfRangeException
            // on words[1]. Like any other exception, it is logged, then the frame runs and nothing
            // is printed.
            UnityEngine.Debug.LogException(e);
        }
        PlayerLoop.Frame();
        return "";
    }

    /// <summary>Active objects, one a line: name, then text, input text, sprite, a hidden image and the button state.</summary>
    public static string Show()
    {
        var output = new StringBuilder();
        foreach (var go in Active())
        {
            output.Append(go.name);
            // A UI Text wins over a TMP_Text on the same object. The TMP text is read only when
            // there is no Text.
            var text = go.GetComponent<Text>()?.text ?? go.GetComponent<TMP_Text>()?.text;
            // Newlines are escaped so that each object stays on one output line.
            if (text != null) output.Append(" text=\"" + text.Replace("\n", "\\n") + "\"");
            var input = go.GetComponent<TMP_InputField>();
            if (input != null) output.Append(" input=\"" + input.text + "\"");
            var image = go.GetComponent<Image>();
            if (image != null && image.sprite != null) output.Append(" sprite=" + image.sprite.name);
            // image=off marks an Image component that is present but disabled. A sprite name still
            // prints before it if one is set.
            if (image != null && !image.enabled) output.Append(" image=off");
            var button = go.GetComponent<Button>();
            // A plain "button" means interactable. "button=off" means click will refuse it.
            if (button != null) output.Append(button.interactable ? " button" : " button=off");
            output.AppendLine();
        }
        return output.ToString();
    }

    /// <summary>
    /// The root list is copied when enumeration starts, so the walk reads a snapshot rather than
    /// the live list.
    /// </summary>
    static IEnumerable<GameObject> Active() => PlayerLoop.roots.ToArray().SelectMany(root => Tree(root.transform));

    static IEnumerable<GameObject> Tree(Transform t)
    {
        // The walk stops at any object whose own active flag is off, so an inactive parent hides
        // all of its children, even active ones.
        if (!t.gameObject.activeSelf) yield break;
        yield return t.gameObject;
        for (int i = 0; i < t.childCount; i++)
            foreach (var go in Tree(t.GetChild(i))) yield return go;
    }

    /// <summary>
    /// This returns the first active object in tree order whose name matches and that has a T
    /// component. Same-named objects without T, such as the many "Text" labels, are skipped. It
    /// gives null when none matches.
    /// </summary>
    static T Find<T>(string name) => Active().Where(go => go.name == name).Select(go => go.GetComponent<T>()).FirstOrDefault(c => c != null);

    // Scene building blocks.

    static GameObject Make(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name);
        // The parent is set before the active flag. A null parent makes the object a scene root.
        go.transform.parent = parent;
        go.SetActive(active);
        return go;
    }

    static T Add<T>(string name, Transform parent) where T : Component, new() => Make(name, parent).AddComponent<T>();

    static TMP_Text Tmp(string name, Transform parent, string text = "")
    {
        var label = Add<TextMeshProUGUI>(name, parent);
        label.text = text;
        return label;
    }

    static Text Txt(string name, Transform parent, string text = "")
    {
        var label = Add<Text>(name, parent);
        label.text = text;
        return label;
    }

    static TMP_InputField Input(string name, Transform parent, params UnityAction[] onValueChanged)
    {
        var input = Add<TMP_InputField>(name, parent);
        // Listeners are added as persistent ones, as an inspector would wire them, and in the
        // order they are passed.
        foreach (var call in onValueChanged) input.onValueChanged.AddPersistentListener(call);
        return input;
    }

    /// <summary>A button with its label as a TMP child, or a UI Text child where the scripts read one.</summary>
    static Button Btn(string name, Transform parent, string label, bool textLabel, params UnityAction[] onClick)
    {
        var button = Add<Button>(name, parent);
        // The label child is named "Text" either way. With textLabel false and a null label, the
        // button gets no child at all, as the chips do.
        if (textLabel) Txt("Text", button.transform, label);
        else if (label != null) Tmp("Text", button.transform, label);
        foreach (var call in onClick) button.onClick.AddPersistentListener(call);
        return button;
    }

    /// <summary>
    /// This reaches private instance fields by name. A misspelt name makes GetField return null,
    /// and the call then throws NullReferenceException.
    /// </summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>
    /// Each call makes a new root Canvas with a SafeArea child and returns that child as the
    /// scene's panel.
    /// </summary>
    static Transform MainPanel(string name) => Add<SafeArea>(name, Make("Canvas", null).AddComponent<Canvas>().transform).transform;

    /// <summary>
    /// The Prefabs root is inactive, so templates kept under it never show up in show, click or
    /// type.
    /// </summary>
    static Transform Prefabs() => Make("Prefabs", null, false).transform;

    /// <summary>
    /// Clips and sprites carry only a name, which is what show prints for a sprite.
    /// </summary>
    static AudioClip Clip(string name) => new AudioClip { name = name };

    static Sprite Sprite(string name) => new Sprite { name = name };

    static void Sounds()
    {
        var go = Make("AudioClipsSource", null);
        var clips = go.AddComponent<AudioClipsSource>();
        go.AddComponent<AudioSource>();
        go.AddComponent<SoundManager>();
        // Every public AudioClip field of AudioClipsSource gets a clip named after that field.
        foreach (var field in typeof(AudioClipsSource).GetFields().Where(f => f.FieldType == typeof(AudioClip)))
            field.SetValue(clips, Clip(field.Name));
    }

    static GameObject DialogueBoxPrefab(Transform prefabs)
    {
        // The dialogue box is built under the given templates root, and its four fields are filled
        // with its own children.
        var box = Add<DialogueBox>("DialogueBox", prefabs);
        box.title = Tmp("title", box.transform);
        box.message = Tmp("message", box.transform);
        box.closeDialogueBtn = Btn("closeDialogueBtn", box.transform, "Close", false);
        box.forceLogoutButton = Btn("forceLogoutButton", box.transform, "Force Logout", false);
        return box.gameObject;
    }

    static Image Bar(string name, Transform parent)
    {
        var bar = Add<Image>(name, parent);
        // The bar starts empty.
        bar.fillAmount = 0;
        return bar;
    }

    // The scenes.

    static void Splash()
    {
        var panel = MainPanel("SplashPanel");
        var loader = Add<AsyncLevelLoader>("AsyncLevelLoader", panel);
        loader.loadingbarFG = Bar("loadingbarFG", panel);
        loader.loadingText = Tmp("loadingText", panel);
        loader.sceneToLoad = "Login";
        var network = Make("_NetworkManager", null).AddComponent<_NetworkManager>();
        // Any number of trailing slashes on the URL becomes exactly one, so baseUrl plus a path
        // such as "login" forms a proper address.
        network.baseUrl = (Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://localhost:5080/").TrimEnd('/') + "/";
    }

    static void LoginScene()
    {
        var panel = MainPanel("LoginPanel");
        var login = Add<Login>("Login", panel);
        login.usernameIF = Input("usernameIF", panel);
        login.passwordIF = Input("passwordIF", panel);
        login.loginBtn = Btn("loginBtn", panel, "Login", false);
        // The Login script keeps the dialogue box template and instantiates copies of it on the
        // Canvas.
        login.dialogueBox = DialogueBoxPrefab(Prefabs());
    }

    static void GameSelectionScene()
    {
        // GameSelection takes the first AudioSource in the scene as its game launch sound.
        Make("launchSound", null).AddComponent<AudioSource>().clip = Clip("openGameButtonClip");
        // Sounds comes after the launch sound's AudioSource, so that AudioSource is the first one
        // in the scene.
        Sounds();
        var panel = MainPanel("LobbyPanel");
        var prefabs = Prefabs();
        var g = Add<GameSelection>("GameSelection", panel);
        var bar = Make("header", panel);
        bar.AddComponent<UIScaler>();
        g.totalChipsBalanceText_Main = Tmp("totalChipsBalanceText_Main", bar.transform);
        g.usernameText = Tmp("usernameText", bar.transform);
        g.myAccountBtn = Btn("myAccountBtn", bar.transform, "My Account", false);
        g.logoutBtn = Btn("logoutBtn", bar.transform, "Log Out", false);
        g.buttonSelectionColor = new Color(1, 0.8f, 0);
        g.dialogueBox = DialogueBoxPrefab(prefabs);
        g.ResponseText = Txt("ResponseText", panel);
        var screens = new List<GameObject>();
        var header = new List<GameObject>();
        for (int i = 0; i < 3; i++)
        {
            // The loop variable is copied because a lambda captures the variable itself. Capturing
            // i would give every menu button the value 3 that i holds after the loop.
            int index = i;
            header.Add(Btn("topMenu" + i, bar.transform, "Menu " + i, false, () => g.OnClickTopMenuItems(index)).gameObject);
            screens.Add(Make("topMenuScreen" + i, panel, false));
            Btn("crossBtn" + i, screens[i].transform, "X", false, g.OnClickCrossButton);
        }
        // screens and header are private fields of GameSelection. Both lists hold three entries in
        // the same order, so topMenu1 goes with topMenuScreen1.
        Set(g, "screens", screens);
        Set(g, "header", header);
        // The Coming Soon game has an empty scene name.
        g.games = new List<GameSelection._Games>
        {
            new GameSelection._Games { _btn = Btn("FunTargetBtn", panel, "Fun Target", false), sceneToLoad = "FunTarget" },
            new GameSelection._Games { _btn = Btn("comingSoonBtn", panel, "Coming Soon", false), sceneToLoad = "" },
        };

        // The account panel starts inactive. Everything under it, including the active
        // pointTransferPanel, is therefore hidden from show and click until the panel is switched
        // on.
        var account = Make("myyAccountMainPanelObject", panel, false).transform;
        g.myyAccountMainPanelObject = account.gameObject;
        g.totalChipsBalanceText_AccountPanel = Tmp("totalChipsBalanceText_AccountPanel", account);
        g.closeAccountsPanelBtn = Btn("closeAccountsPanelBtn", account, "X", false);
        g.pointTransferBtn = Btn("pointTransferBtn", account, "Point Transfer", false);
        g.changePasswordBtn = Btn("changePasswordBtn", account, "Change Password", false);
        g.transactionsPanelBtn = Btn("transactionsPanelBtn", account, "Transactions", false);

        var transfer = Make("pointTransferPanel", account).transform;
        g.pointTransferPanel = transfer.gameObject;
        // All three transfer fields call the same lobby handler on every change.
        g.pointTransferToAccountIf = Input("pointTransferToAccountIf", transfer, g.OnPointTransferAbleValueChanged);
        g.pointTransferPasswordIf = Input("pointTransferPasswordIf", transfer, g.OnPointTransferAbleValueChanged);
        g.pointTransferAmountIf = Input("pointTransferAmountIf", transfer, g.OnPointTransferAbleValueChanged);
        g.pointTransferOkayBtn = Btn("pointTransferOkayBtn", transfer, "Ok", true);
        g.pointTransferMessageText = Txt("pointTransferMessageText", transfer);

        var password = Make("changePasswordPanel", account, false).transform;
        g.changePasswordPanel = password.gameObject;
        var passwordForm = Add<ChangePassword>("passwordForm", password);
        passwordForm.isPassword = true;
        var pinForm = Add<ChangePassword>("pinForm", password);
        // Each password or pin field fires its form's OnChangeValues first and the lobby's handler
        // second, in the order given to Input.
        g.changePasswordOldIf = Input("changePasswordOldIf", password, passwordForm.OnChangeValues, g.OnPasswordValueChanged);
        g.changePasswordNewIf = Input("changePasswordNewIf", password, passwordForm.OnChangeValues, g.OnPasswordValueChanged);
        g.changePasswordConfirmIf = Input("changePasswordConfirmIf", password, passwordForm.OnChangeValues, g.OnPasswordValueChanged);
        g.changePasswordOkayBtn = Btn("changePasswordOkayBtn", password, "Ok", true, passwordForm.OnClickChangePasswordButton);
        g.changePinOldIf = Input("changePinOldIf", password, pinForm.OnChangeValues, g.OnPinValueChanged);
        g.changePinNewIf = Input("changePinNewIf", password, pinForm.OnChangeValues, g.OnPinValueChanged);
        g.changePinConfirmIf = Input("changePinConfirmIf", password, pinForm.OnChangeValues, g.OnPinValueChanged);
        g.changePinOkayBtn = Btn("changePinOkayBtn", password, "Ok", true, pinForm.OnClickChangePasswordButton);
        // One table wires the private fields of both ChangePassword forms. The three inputs go to
        // old, new and confirm in that order. Each form gets its own message Text, named by its
        // isPassword flag.
        foreach (var (form, inputs, okButton) in new[] {
            (passwordForm, new[] { g.changePasswordOldIf, g.changePasswordNewIf, g.changePasswordConfirmIf }, g.changePasswordOkayBtn),
            (pinForm, new[] { g.changePinOldIf, g.changePinNewIf, g.changePinConfirmIf }, g.changePinOkayBtn) })
        {
            Set(form, "passwordInput", inputs[0]);
            Set(form, "newPasswordInput", inputs[1]);
            Set(form, "confirmPasswordInput", inputs[2]);
            Set(form, "messageText", Txt(form.isPassword ? "passwordMessageText" : "pinMessageText", password));
            Set(form, "okButton", okButton);
        }
        g.sendOtpBtn = Btn("sendOtpBtn", password, "Send OTP", false);
        // Send OTP starts non-interactable, so click refuses it until a script enables it.
        g.sendOtpBtn.interactable = false;
        g.validateOtpBtn = Btn("validateOtpBtn", password, "Validate OTP", false);
        g.changeEmailOldIf = Input("changeEmailOldIf", password, g.OnEmailValueChanged);
        g.changeEmailNewIf = Input("changeEmailNewIf", password, g.OnEmailValueChanged);
        g.changeEmailConfirmIf = Input("changeEmailConfirmIf", password);

        var transactions = Make("transactionsPanel", account, false).transform;
        g.transactionsPanel = transactions.gameObject;
        g.listContentPanel = Make("listContentPanel", transactions);
        // listObject is a row template under the inactive Prefabs root, with five TMP columns.
        // listElements starts empty.
        g.listObject = Make("listObject", prefabs);
        foreach (var column in new[] { "date", "type", "sender", "recipient", "amount" }) Tmp(column, g.listObject.transform);
        g.listElements = new List<GameObject>();

        var loading = Make("loadingScreen", panel, false);
        var loader = loading.AddComponent<Loading>();
        loader.loadingbarFG = Bar("loadingbarFG", loading.transform);
        loader.loadingText = Tmp("loadingText", loading.transform);
        var gif = Add<GifPlayer>("gif", loading.transform);
        gif.gameObject.AddComponent<Image>();
        // gifFrames is private. It is given three named frames, and an Image sits on the same
        // object.
        Set(gif, "gifFrames", new List<Sprite> { Sprite("gif0"), Sprite("gif1"), Sprite("gif2") });
        g.loadingScreen = loading;
    }

    static void FunTargetScene()
    {
        Sounds();
        var panel = MainPanel("GamePanel");
        var prefabs = Prefabs();
        var go = Make("FunTargetTimer", panel);
        // PrizeSpinnerController's Awake looks up FunTargetTimer on its own object, so the timer
        // must already be on it. The controller is then put into the timer's private _PrizeSpinner
        // field.
        var t = go.AddComponent<FunTargetTimer>();
        go.AddComponent<AudioSource>();
        Set(t, "_PrizeSpinner", go.AddComponent<PrizeSpinnerController>());

        // The chips, then the remove chip (-1).
        t.coinButtons = new[] { 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, -1 }.Select(value =>
        {
            // Chips are named chip10 to chip10000, plus chipRemove. They have no label child, and
            // each gets an Image.
            var chip = Btn(value < 0 ? "chipRemove" : "chip" + value, panel, null, false, t.OnClickChipsButton);
            chip.gameObject.AddComponent<Image>();
            return new _Coins { coinBtn = chip, coinAmount = value };
        }).ToList();
        // Child 1 of a slot holds its stake.
        t.numberSlots = Enumerable.Range(0, 10).Select(i =>
        {
            // Slots are named "0" to "9", so "click 3" clicks slot 3. The number is a UI Text at
            // child 0, and the stake Text sits at child 1.
            var slot = Btn(i.ToString(), panel, i.ToString(), true, t.OnClickBottonNumbers);
            Txt("stake" + i, slot.transform);
            return new NumberSlot { slotBtn = slot, slotIndex = i };
        }).ToList();
        t.preiousButton = Btn("preiousButton", panel, "Repeat", false);
        t.betOkButton = Btn("betOkButton", panel, "OK", false, t.OnClick_BetOkay);
        t.previousButtonBorder = Make("previousButtonBorder", panel, false);
        t.resetBtn = Btn("resetBtn", panel, "Reset", false);
        t.doubleBtn = Btn("doubleBtn", panel, "Double", false);
        t.timer = Tmp("timer", panel);
        t.timerCircle = Make("timerCircle", panel, false);
        t.userBalanceAmountText = Tmp("userBalanceAmountText", panel);
        t.userNameText = Txt("userNameText", panel);
        t.totalBetText = Tmp("totalBetText", panel);
        t.winningText = Tmp("winningText", panel);
        t.amusementText = Tmp("amusementText", panel);
        t.metDataText = Tmp("metDataText", panel);
        t.gameIdText = Tmp("gameIdText", panel);
        t.closeBtn = Btn("closeBtn", panel, "Close", false, t.OnClickGameCrossButton);
        t.gameSelectionSceneName = "GameSelection";
        // There are twenty history texts and twenty empty history strings, one string per text.
        t.spinnerHostoryText = Enumerable.Range(0, 20).Select(i => Txt("history" + i, panel)).ToList();
        t.historyResponse = Enumerable.Repeat("", 20).ToList();
        t.greenWheel = Make("greenWheel", panel).transform;
        // PrizeSpinnerController turns the wheel for spinTime seconds of frame time, easing from
        // the start angle to the target angle plus 1080 degrees.
        t.spinTime = 5;
        t.defaultSpeedIncrementFactor = 1;
        t.lerpTotalTime = 1;
        Set(t, "yellowImg", Make("yellowImg", panel));
        t.lastWinImage = Add<Image>("lastWinImage", panel);
        // PrizeSpinnerController picks from this list by the drawn number, so the ten sprites
        // cover numbers 0 to 9.
        t.lastWinImages = Enumerable.Range(0, 10).Select(i => Sprite("win" + i)).ToList();
        t.timerAudioSource = Add<AudioSource>("timerAudioSource", panel);
        t.timerAudioSource.clip = Clip("timerClip");
        t.audioClips = new[] { "gameClip0", "gameClip1", "prevDoubleButtonClip", "spinWheelClip" }.Select(Clip).ToList();
        t.dialogueBox = DialogueBoxPrefab(prefabs);
        // The two-button box is a template under Prefabs, like the other dialogue box.
        var box = Add<TwoButtonDialogueBox>("TwoButtonDialogueBox", prefabs);
        box.title = Tmp("title", box.transform);
        box.message = Tmp("message", box.transform);
        box.leaveBtn = Btn("leaveBtn", box.transform, "Leave", false);
        box.cancelBtn = Btn("cancelBtn", box.transform, "Stay", false);
        t.twoBtnDialogueBox = box.gameObject;
    }
}
