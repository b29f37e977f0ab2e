/*
 * A client for the game server that survives scene loads. Each request builds an optional form and
 * goes through Send, which adds the bearer token from the last login reply and passes the body on
 * only when the request succeeds. Each callback parses the JSON with JsonUtility into a stored
 * response field, then notifies whichever screen is present: Login.Instance,
 * GameSelection.Instance or a FunTargetTimer found in the scene. Other scripts read the stored
 * fields later; for example, PrizeSpinnerController waits for
 * _SpinnerNumberResponse.spinner_number. Methods returning IEnumerator must be run as coroutines
 * by the caller, while the void ones start their own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The game server's client, kept across scenes. Each reply is parsed into its field and handed to the screen
/// that waits for it; a screen that is not open is skipped.
/// </summary>
public class _NetworkManager : MonoBehaviour
{
    /// <summary>
    /// This is set in Awake, so the most recently woken manager is the one every script reaches.
    /// </summary>
    public static _NetworkManager instance;

    public string baseUrl;
    public bool isReturningFromBackground;

    /// <summary>
    /// Every response starts as an empty object, so readers such as Send's token check never meet
    /// null before the first reply.
    /// </summary>
    public LoginResponse _LoginResponse = new LoginResponse();
    public UserBalance _UserBalanceResponse = new UserBalance();
    public SpinnerHistory _SpinnerHistoryResponse = new SpinnerHistory();
    public SpinnerNumber _SpinnerNumberResponse = new SpinnerNumber();
    public SetNumberPonint _SetNumberPointResponse = new SetNumberPonint();
    public PointsTranfer _PointsTransferResponse = new PointsTranfer();
    public UserTransactions _UserTransactions = new UserTransactions();

    private void Awake()
    {
        instance = this;
        // The manager and the coroutines running on it stay alive when Login loads GameSelection
        // and later scenes.
        DontDestroyOnLoad(gameObject);
    }

    public IEnumerator LoginRequest(string username, string password)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", username);
        form.AddField("password", password);
        // Send is yielded inline, so a caller waiting on LoginRequest resumes only after the reply
        // is handled.
        yield return Send("login", form, reply =>
        {
            _LoginResponse = JsonUtility.FromJson<LoginResponse>(reply);
            // Unity's bool test is false for a destroyed object. A Login.Instance left over from
            // an unloaded scene is therefore skipped.
            if (Login.Instance)
            {
                Login.Instance.OnPostLogin();
            }
        });
    }

    /// <summary>
    /// Ends the open session of this user, so that the next login is let in.
    /// </summary>
    public void OnForceLogout(string username)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", username);
        // The reply is ignored. A failure is still logged by Send.
        StartCoroutine(Send("force-logout", form, reply => { }));
    }

    public IEnumerator GetUserBalance()
    {
        yield return Send("balance", null, reply =>
        {
            _UserBalanceResponse = JsonUtility.FromJson<UserBalance>(reply);
            if (GameSelection.Instance)
            {
                GameSelection.Instance.SetupTextFields();
            }
            // The balance goes to both the lobby and the game when either is present.
            FunTargetTimer game = FindObjectOfType<FunTargetTimer>();
            if (game)
            {
                game.OnPostGetUserBalance(_UserBalanceResponse.balance);
            }
        });
    }

    public void GetSpinnerHistory()
    {
        StartCoroutine(Send("spinner-history", null, reply =>
        {
            // Keys that begin with a digit (1st..10th) get the underscore of SpinnerHistory's field names.
            _SpinnerHistoryResponse = JsonUtility.FromJson<SpinnerHistory>(Regex.Replace(reply, "\"(\\d+(st|nd|rd|th))\":", "\"_$1\":"));
            FunTargetTimer game = FindObjectOfType<FunTargetTimer>();
            if (game)
            {
                // The history is handled before the ids are shown.
                game.OnPostSpinnerHistoryRetrieved();
                game.ShowGameIds(_SpinnerHistoryResponse.game_id, _SpinnerHistoryResponse.pid);
            }
        }));
    }

    public IEnumerator GetSpinnerNumber()
    {
        yield return Send("spinner-number", null, reply =>
        {
            // The whole object is replaced, so spinner_number holds the new draw as soon as this
            // callback runs.
            _SpinnerNumberResponse = JsonUtility.FromJson<SpinnerNumber>(reply);
            FunTargetTimer game = FindObjectOfType<FunTargetTimer>();
            if (game)
            {
                game.ShowGameIds(_SpinnerNumberResponse.game_id, _SpinnerNumberResponse.pid);
            }
        });
    }

    /// <summary>
    /// Sends the round's stakes, one a slot in slot order.
    /// </summary>
    public IEnumerator SetNumberPoint(List<int> points)
    {
        WWWForm form = new WWWForm();
        // Stakes are joined with commas. For example, [10, 0, 20] is sent as "10,0,20".
        form.AddField("points", string.Join(",", points));
        yield return Send("set-number-point", form, reply =>
        {
            _SetNumberPointResponse = JsonUtility.FromJson<SetNumberPonint>(reply);
            FunTargetTimer game = FindObjectOfType<FunTargetTimer>();
            if (game)
            {
                game.OnPostSetNumberPoint();
            }
        });
    }

    /// <summary>
    /// Asks for the payout of a won round.
    /// </summary>
    public IEnumerator UpdatePoints(int gameId)
    {
        WWWForm form = new WWWForm();
        form.AddField("game_id", gameId.ToString());
        yield return Send("update-points", form, reply =>
        {
            // The payout reply is not stored. Only its addon_balance is handed to the game.
            UpdatePoints response = JsonUtility.FromJson<UpdatePoints>(reply);
            FunTargetTimer game = FindObjectOfType<FunTargetTimer>();
            if (game)
            {
                game.OnPostUpdatePoints(response.addon_balance);
            }
        });
    }

    public IEnumerator PointTransferRequest(string password, string to, string amount)
    {
        WWWForm form = new WWWForm();
        form.AddField("password", password);
        form.AddField("to", to);
        form.AddField("amount", amount);
        yield return Send("points-transfer", form, reply =>
        {
            _PointsTransferResponse = JsonUtility.FromJson<PointsTranfer>(reply);
            if (GameSelection.Instance)
            {
                GameSelection.Instance.PostOnTransferPoints(_PointsTransferResponse.success);
            }
        });
    }

    public void OnChangePassword(string oldPassword, string newPassword, Action<bool, string> callback)
    {
        StartCoroutine(ChangeRequest("change-password", oldPassword, newPassword, (success, message) =>
        {
            // The caller's callback runs before the lobby is told.
            callback(success, message);
            if (GameSelection.Instance)
            {
                GameSelection.Instance.PostOnChangePassword(newPassword, success);
            }
        }));
    }

    public void OnChangePin(string oldPin, string newPin, Action<bool, string> callback)
    {
        StartCoroutine(ChangeRequest("change-pin", oldPin, newPin, (success, message) =>
        {
            callback(success, message);
            if (GameSelection.Instance)
            {
                GameSelection.Instance.PinChangeResponse(message);
            }
        }));
    }

    private IEnumerator ChangeRequest(string path, string oldValue, string newValue, Action<bool, string> onReply)
    {
        WWWForm form = new WWWForm();
        // Password and pin changes send the same two field names. Only the path tells them apart.
        form.AddField("old", oldValue);
        form.AddField("new", newValue);
        yield return Send(path, form, reply =>
        {
            ChangePasswordResponse response = JsonUtility.FromJson<ChangePasswordResponse>(reply);
            onReply(response.success, response.message);
        });
    }

    public IEnumerator GetUserTransactions()
    {
        yield return Send("transactions", null, reply =>
        {
            // This reply is only stored; no screen is notified.
            _UserTransactions = JsonUtility.FromJson<UserTransactions>(reply);
        });
    }

    /// <summary>
    /// GET without a form, POST with one; the login token goes with every request once there is one.
    /// </summary>
    private IEnumerator Send(string path, WWWForm form, Action<string> onReply)
    {
        // baseUrl must end with a slash, because the path is appended directly.
        UnityWebRequest request = form == null ? UnityWebRequest.Get(baseUrl + path) : UnityWebRequest.Post(baseUrl + path, form);
        if (!string.IsNullOrEmpty(_LoginResponse.token))
        {
            request.SetRequestHeader("Authorization", "Bearer " + _LoginResponse.token);
        }
        yield return request.SendWebRequest();

        // A connection error or an HTTP error status counts as a failure. It is only logged,
        // onReply never runs, and no response field changes.
        if (request.result == UnityWebRequest.Result.Success)
        {
            onReply(request.downloadHandler.text);
        }
        else
        {
            Debug.Log(path + ": " + request.error);
        }
    }
}
