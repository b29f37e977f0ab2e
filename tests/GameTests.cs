/*
 * Drives the game through Host's static command interface and reads the text that `show` returns.
 * Screen lines have the form `name kind attr="value"`, and the helpers depend on that form. Value
 * pulls one attribute out with a regex, and WaitFor polls the screen while advancing frames. Do
 * requires every command to return an empty string. LogIn and OpenGame chain these helpers into
 * the common opening steps. Server state such as balances, passwords and PINs is checked directly
 * through server.accounts. Test parallelization is turned off for the assembly because Host,
 * Console.Out and the environment variable are shared process-wide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using GameServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the server stand-in on a free port and the game at Splash, then plays it with the typed
/// commands of the host example and reads what `show` prints.
/// </summary>
public class GameTests : IDisposable
{
    /// <summary>
    /// A new Server runs for each test, because xUnit builds a fresh class instance per test and
    /// calls Dispose afterwards.
    /// </summary>
    readonly Server server;
    readonly string url;

    public GameTests()
    {
        // Binding to port 0 makes the OS choose a free port. The probe is stopped right away so
        // that Server can bind that same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        url = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        server = new Server(url);
        // The variable and the server are both in place before Host.Start is called.
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
        Host.Start();
    }

    public void Dispose() => server.Stop();

    /// <summary>
    /// First throws if no account has the username alice. Tests use this property both to read and
    /// to set her account fields.
    /// </summary>
    Account Alice => server.accounts.First(a => a.username == "alice");

    static string Show() => Host.Do("show");

    static void Do(params string[] commands)
    {
        // Any output from a command, such as an error message, fails the test at once.
        foreach (var command in commands) Assert.Equal("", Host.Do(command));
    }

    /// <summary>
    /// The multiline ^ anchors the name at the start of a screen line, and name is used as a regex
    /// pattern. When nothing matches, Groups[1].Value is "", so a missing element reads the same as
    /// empty text.
    /// </summary>
    static string Value(string name) => Regex.Match(Show(), "(?m)^" + name + " text=\"([^\"]*)\"").Groups[1].Value;

    /// <summary>Runs frames until a line of the screen holds this text.</summary>
    static string WaitFor(string part, double seconds = 10)
    {
        // The deadline is wall-clock time, not game time. Each pass runs "wait 0.1", so 10 seconds
        // allows about a hundred polls.
        var end = DateTime.UtcNow.AddSeconds(seconds);
        string screen;
        while (!(screen = Show()).Contains(part))
        {
            // The failure message carries the last screen, so the test output shows what was
            // visible instead.
            Assert.True(DateTime.UtcNow < end, "not shown: " + part + "\n" + screen);
            Host.Do("wait 0.1");
        }
        return screen;
    }

    static void LogIn()
    {
        // The trailing newline matches only an enabled button. A disabled one is printed as
        // "button=off", as BothEmailFieldsEnableSendOtp shows.
        WaitFor("loginBtn button\n");
        Do("type usernameIF alice", "type passwordIF alice123", "click loginBtn");
        WaitFor("usernameText text=\"FUNalice\"");
    }

    /// <summary>Opens the game and waits for a round with this many seconds of betting left.</summary>
    static void OpenGame(int secondsToBet)
    {
        Do("click FunTargetBtn");
        WaitFor("gameIdText text=\"ID: ");
        var end = DateTime.UtcNow.AddSeconds(75);
        // The loop waits until slot 0 is enabled and the current UTC second is below 50 minus
        // secondsToBet. For example, with secondsToBet 8, second 40 passes (10 > 8) and second 43
        // does not (7 > 8 is false). The 75-second limit spans more than one minute, so a round
        // that qualifies comes up.
        while (!(Show().Contains("\n0 button\n") && 50 - DateTime.UtcNow.Second > secondsToBet))
        {
            Assert.True(DateTime.UtcNow < end, "no round opened for bets");
            Host.Do("wait 0.5");
        }
    }

    static string Sounds(params string[] commands)
    {
        // Sound cues appear as "sound: ..." lines on the console. Console.Out is swapped so they
        // can be captured, and the finally block restores it even when Do fails an assertion.
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            Do(commands);
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    [Fact]
    public void SplashFillsItsBarAndOpensLogin()
    {
        WaitFor("loadingText text=\"Loading....");
        Assert.Contains("SplashPanel", Show());
        WaitFor("loginBtn button\n");
        Assert.DoesNotContain("SplashPanel", Show());
    }

    [Fact]
    public void LoginOpensTheLobbyWithNameAndBalance()
    {
        LogIn();
        // The account starts with a balance of 50000.
        Assert.Equal("50000", Value("totalChipsBalanceText_Main"));
    }

    [Fact]
    public void RefusedLoginsShowADialogueBoxAndForceLogoutLetsTheNextLoginIn()
    {
        WaitFor("loginBtn button\n");
        Do("click loginBtn");
        WaitFor("message text=\"One or some fields were empty\"");
        Do("wait 0.1", "click closeDialogueBtn", "type usernameIF alice", "type passwordIF wrong", "click loginBtn");
        WaitFor("message text=\"Invalid username or password\"");
        Do("wait 0.1", "click closeDialogueBtn");
        Assert.DoesNotContain("DialogueBox", Show());

        // alice's session is open elsewhere
        using (var client = new HttpClient())
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = "alice", ["password"] = "alice123" });
            // Logging alice in directly over HTTP leaves a session open, so the game's next login
            // for her is refused.
            client.PostAsync(url + "login", form).Result.EnsureSuccessStatusCode();
        }
        Do("type passwordIF alice123", "click loginBtn");
        var screen = WaitFor("message text=\"Already Logged in\"");
        // This dialogue offers only forceLogoutButton, with no close button.
        Assert.DoesNotContain("closeDialogueBtn", screen);
        Do("click forceLogoutButton", "wait 0.3", "click loginBtn");
        WaitFor("usernameText text=\"FUNalice\"");
    }

    [Fact]
    public void TopMenuScreensOpenAndClose()
    {
        LogIn();
        Do("click topMenu1");
        Assert.Contains("\ntopMenuScreen1\n", Show());
        Do("click crossBtn1");
        Assert.DoesNotContain("topMenuScreen", Show());
    }

    [Fact]
    public void AccountPanelOpensOnPointTransferAndItsTabsSwitch()
    {
        LogIn();
        Do("click myAccountBtn");
        Assert.Contains("\npointTransferPanel\n", Show());
        Do("click changePasswordBtn");
        Assert.Contains("\nchangePasswordPanel\n", Show());
        Assert.DoesNotContain("pointTransferPanel", Show());
        Do("click transactionsPanelBtn");
        Assert.Contains("\ntransactionsPanel\n", Show());
        Assert.DoesNotContain("changePasswordPanel", Show());
        Do("click closeAccountsPanelBtn");
        // The panel name is matched exactly as printed, spelling included.
        Assert.DoesNotContain("myyAccountMainPanelObject", Show());
    }

    [Fact]
    public void PointTransferMovesPointsAndIsListedInTransactions()
    {
        LogIn();
        Do("click myAccountBtn", "click pointTransferOkayBtn");
        // The screen prints a line break as the two characters backslash and n, which is why the
        // expected string contains "\\n".
        Assert.Equal("Empty Fields\\nOne or some fields were empty", Value("pointTransferMessageText"));
        Do("type pointTransferToAccountIf bob", "type pointTransferPasswordIf alice123", "type pointTransferAmountIf 300", "click pointTransferOkayBtn");
        WaitFor("ResponseText text=\"Transaction successful!\"");
        WaitFor("totalChipsBalanceText_Main text=\"49700\"");
        // The accounts are listed as alice, then bob. Alice is debited 300 and bob is credited
        // 300.
        Assert.Equal(new[] { 49700, 50300 }, server.accounts.Select(a => a.balance));

        Do("click transactionsPanelBtn");
        var screen = WaitFor("sender text=\"alice\"");
        Assert.Contains("recipient text=\"bob\"", screen);
        Assert.Contains("amount text=\"300\"", screen);
    }

    [Fact]
    public void PointTransferRefusalsShowTheServersMessageAndMoveNothing()
    {
        LogIn();
        Do("click myAccountBtn");
        foreach (var (to, password, amount, message) in new[] {
            ("bob", "wrong", "300", "Wrong password"),
            ("nobody", "alice123", "300", "Recipient not found"),
            ("bob", "alice123", "60000", "Not enough balance") })
        {
            Do("type pointTransferToAccountIf " + to, "type pointTransferPasswordIf " + password, "type pointTransferAmountIf " + amount, "click pointTransferOkayBtn");
            WaitFor("ResponseText text=\"" + message + "\"");
            // the fields clear two seconds after a reply
            WaitFor("pointTransferAmountIf input=\"\"");
        }
        Assert.All(server.accounts, a => Assert.Equal(50000, a.balance));
    }

    [Fact]
    public void ChangePasswordChecksItsFieldsAndTheOldPassword()
    {
        LogIn();
        Do("click myAccountBtn", "click changePasswordBtn", "click changePasswordOkayBtn");
        Assert.Equal("One or some fields were empty", Value("ResponseText"));
        Do("type changePasswordOldIf alice123", "type changePasswordNewIf new1", "type changePasswordConfirmIf new2", "click changePasswordOkayBtn");
        Assert.Equal("Make sure new and confirm password are same", Value("ResponseText"));

        // The new field still holds new1, so setting confirm to new1 makes the two match. Only the
        // old password is wrong.
        Do("type changePasswordOldIf wrong", "type changePasswordConfirmIf new1", "click changePasswordOkayBtn");
        WaitFor("passwordMessageText text=\"Old password is wrong\"");
        // The okay button is disabled while a request is pending. Clicking before it comes back
        // would do nothing.
        WaitFor("changePasswordOkayBtn button\n");
        Assert.Equal("alice123", Alice.password);
        // Only the old field changes, so the new and confirm fields still hold new1.
        Do("type changePasswordOldIf alice123", "click changePasswordOkayBtn");
        WaitFor("passwordMessageText text=\"Password changed\"");
        Assert.Equal("new1", Alice.password);
    }

    [Fact]
    public void ChangePinIsAnsweredAndAWrongOldPinRefused()
    {
        LogIn();
        // The test expects PIN 1111 to be accepted, so 0000 takes the refusal path. The refusal
        // appears in pinMessageText, but success appears in ResponseText.
        Do("click myAccountBtn", "click changePasswordBtn", "type changePinOldIf 0000", "type changePinNewIf 4321", "type changePinConfirmIf 4321", "click changePinOkayBtn");
        WaitFor("pinMessageText text=\"Pin Request Failed Old pin is wrong\"");
        Do("type changePinOldIf 1111", "click changePinOkayBtn");
        WaitFor("ResponseText text=\"Pin changed\"");
        Assert.Equal("4321", Alice.pin);
    }

    [Fact]
    public void BothEmailFieldsEnableSendOtp()
    {
        LogIn();
        Do("click myAccountBtn", "click changePasswordBtn", "type changeEmailOldIf a@example.com");
        // With only one email field filled, the button is printed as disabled.
        Assert.Contains("sendOtpBtn button=off", Show());
        Do("type changeEmailNewIf b@example.com");
        Assert.Contains("sendOtpBtn button\n", Show());
    }

    [Fact]
    public void GameButtonPlaysItsSoundAndOpensFunTargetThroughLoading()
    {
        LogIn();
        Assert.Contains("sound: openGameButtonClip", Sounds("click FunTargetBtn"));
        WaitFor("loadingText text=\"Loading ");
        WaitFor("gif sprite=gif1");
        var screen = WaitFor("gameIdText text=\"ID: ");
        Assert.Contains("userNameText text=\"FUNalice\"", screen);
        Assert.Contains("metDataText text=\"P ID: 1001\"", screen);
        Assert.Matches("history0 text=\"\\d\"", screen);
        // the oldest multiplier too
        Assert.Matches("history10 text=\"[124]x\"", screen);
        WaitFor("userBalanceAmountText text=\"50000\"");
    }

    [Fact]
    public void LogOutReturnsToLogin()
    {
        LogIn();
        Do("click logoutBtn");
        WaitFor("loginBtn button\n");
    }

    [Fact]
    public void ChipsSlotsRemoveDoubleResetAndOkStakeWithinTheBalance()
    {
        LogIn();
        OpenGame(8);
        // The stakes trace as: chip100 twice on slot 3 makes 200, and chip50 on slot 5 makes 50,
        // for a total of 250. Double makes them 400 and 100, for a total of 500. Removing slot 5
        // leaves a total of 400.
        Do("click chip100", "click 3", "click 3", "click chip50", "click 5");
        Assert.Equal("200", Value("stake3"));
        Assert.Equal("250", Value("totalBetText"));
        Do("click doubleBtn");
        Assert.Equal("400", Value("stake3"));
        Assert.Equal("500", Value("totalBetText"));
        Do("click chipRemove", "click 5");
        Assert.Equal("", Value("stake5"));
        Assert.Equal("400", Value("totalBetText"));
        // After four clicks slot 1 holds 40000 and the total is 40400. A fifth click would bring
        // it to 50400, above the 50000 balance, so it is refused with an Amount Error.
        Do("click chip10000", "click 1", "click 1", "click 1", "click 1", "click 1");
        Assert.Equal("40000", Value("stake1"));
        Assert.StartsWith("Amount Error", Value("amusementText"));
        Do("click resetBtn");
        Assert.Equal("", Value("stake3"));
        Assert.Equal("0", Value("totalBetText"));

        Do("click chip200", "click 7", "click betOkButton");
        WaitFor("userBalanceAmountText text=\"49800\"");
        Assert.Equal(49800, Alice.balance);
    }

    [Fact]
    public void ARoundLocksSpinsPaysAWinAndOpensTheNextWithRepeat()
    {
        // under the top chips' values: Repeat must check the stakes it replays, not chip i for slot i
        Alice.balance = 1000;
        LogIn();
        OpenGame(3);
        // ten on every number: a sure win, sent unconfirmed at the lock
        Do("click chip10");
        // Ten slots at 10 each make 100, which takes the 1000 balance down to 900 once the bets
        // are sent.
        for (int i = 0; i < 10; i++) Do("click " + i);
        // Slot 0 turning disabled marks the lock. This can take up to about a minute.
        WaitFor("\n0 button=off\n", 60);
        WaitFor("userBalanceAmountText text=\"900\"");
        // Repeat opens after this round's spin (an earlier round's may have set the image already)
        var screen = WaitFor("\npreiousButton button\n", 30);
        // The winning digit is read from the sprite name and must match history9.
        var number = Regex.Match(screen, "lastWinImage sprite=win(\\d)").Groups[1].Value;
        Assert.Equal(number, Value("history9"));
        // For example, with history19 "2x", won is 90 × 2 = 180, and the expected balance is 900 +
        // 180 = 1080.
        int won = 90 * int.Parse(Value("history19").TrimEnd('x'));
        WaitFor("winningText text=\"" + won + "\"");
        WaitFor("userBalanceAmountText text=\"" + (900 + won) + "\"");
        Assert.Equal(900 + won, Alice.balance);

        // Repeat replays 10 on each of the ten slots. The total is 100, well inside the 1080 or
        // more now held.
        Do("click preiousButton");
        Assert.Equal("10", Value("stake9"));
        Assert.Equal("100", Value("totalBetText"));
        // the repeated stakes count for the next round's win
        Assert.Equal(10, UnityEngine.Object.FindObjectOfType<FunTargetTimer>().currentSessionSlotsUsed.Count);
    }

    [Fact]
    public void ClosingTheGameAsksFirstOnlyWhenABetIsPlaced()
    {
        LogIn();
        Do("click FunTargetBtn");
        WaitFor("gameIdText text=\"ID: ");
        // With no bet placed, closing returns straight to the lobby.
        Do("click closeBtn");
        WaitFor("FunTargetBtn button\n");

        OpenGame(2);
        // A confirmed bet makes closeBtn show a warning instead of leaving.
        Do("click chip10", "click 2", "click betOkButton", "click closeBtn");
        Assert.Contains("message text=\"It seems you have a bet placed.", Show());
        Do("wait 0.1", "click cancelBtn");
        Assert.DoesNotContain("Warning!", Show());
        Do("click closeBtn", "click leaveBtn");
        WaitFor("FunTargetBtn button\n");
    }

    [Fact]
    public void PauseAndResumeKeepTheRoundInStepWithTheClock()
    {
        LogIn();
        OpenGame(8);
        Do("pause", "wait 4", "resume", "wait 1.2");
        // For example, at UTC second 30, left is 30 and the timer must read between 28 and 31,
        // even after four seconds of pause.
        int left = 60 - DateTime.UtcNow.Second;
        Assert.InRange(int.Parse(Value("timer")), left - 2, left + 1);

        // a bet placed before a pause is not sent again on a resume in the last ten seconds
        Do("click chip10", "click 2", "click betOkButton");
        WaitFor("userBalanceAmountText text=\"49990\"");
        Do("pause");
        while (60 - DateTime.UtcNow.Second > 9) Host.Do("wait 0.5");
        // The loop above keeps the game paused until the UTC second is 51 or later. Resume then
        // falls in the last ten seconds, and the balance must still be 49990.
        Do("resume", "wait 1.5");
        Assert.Equal(49990, Alice.balance);
    }

    [Fact]
    public void SafeAreaScalerAndButtonSounds()
    {
        LogIn();
        var panel = UnityEngine.Object.FindObjectOfType<SafeArea>().transform;
        // The values are compared to four decimal places. For example, 88/2436 is about 0.0361.
        Assert.Equal(88f / 2436, panel.anchorMin.x, 4);
        Assert.Equal(2348f / 2436, panel.anchorMax.x, 4);
        Assert.Equal(2436f / 2560, UnityEngine.Object.FindObjectOfType<UIScaler>().transform.localScale.x, 4);
        Assert.Contains("sound: myAccountClip", Sounds("click myAccountBtn"));
        Assert.Contains("sound: exitLoginButtonClip", Sounds("click logoutBtn"));

        // a GifPlayer left with no frames, as it starts by default, lets the frame end
        var gif = new UnityEngine.GameObject("gif");
        gif.AddComponent<UnityEngine.UI.Image>();
        gif.AddComponent<GifPlayer>();
        // The frame runs on a pool task, so a frame that never ends fails this assertion after
        // 5000 ms instead of blocking the test thread.
        Assert.True(System.Threading.Tasks.Task.Run(() => Host.Do("wait 0.2")).Wait(5000), "the frame never ended");
    }
}
