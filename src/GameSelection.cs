/*
 * Runs the game-selection screen. It binds each configured game button to a scene load behind a
 * loading screen, and fills the balance and username from _NetworkManager's cached responses. It
 * also manages a My Account panel with point-transfer, change-password and transactions tabs.
 * Requests are started here, while PostOnChangePassword, PostOnTransferPoints and SetupTextFields
 * update the UI from results. SpawnDialogueBox spawns no object: it writes the message into
 * ResponseText and clears it 2.5 seconds later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameSelection : MonoBehaviour
{
    /// <summary>
    /// Claimed by the first Awake and used by other scripts to reach this screen; a later copy does
    /// not replace it.
    /// </summary>
    public static GameSelection Instance;
    public GameObject loadingScreen;

    [Header("UI Section")]
    public TMP_Text totalChipsBalanceText_Main;
    public TMP_Text totalChipsBalanceText_AccountPanel;
    public TMP_Text usernameText;
    
    public Button myAccountBtn;
    public Button logoutBtn;
    public Color buttonSelectionColor;
    public GameObject dialogueBox;
    public Text ResponseText;
    
    /// <summary>
    /// screens and header are parallel: OnClickTopMenuItems and OnClickCrossButton index header
    /// with the same i as screens, so header needs at least as many entries.
    /// </summary>
    [SerializeField] private List<GameObject> screens;
    [SerializeField] private List<GameObject> header;

    [Header("Games Selection")]
    public List<_Games> games;

    [Header("My Account Panel Section")]
    public GameObject myyAccountMainPanelObject;
    public Button closeAccountsPanelBtn;

    [Header("Point Transfer section")]
    public Button pointTransferBtn;
    public GameObject pointTransferPanel;
    public TMP_InputField pointTransferToAccountIf;
    public TMP_InputField pointTransferPasswordIf;
    public TMP_InputField pointTransferAmountIf;
    public Button pointTransferOkayBtn;
    public UnityEngine.UI.Text pointTransferMessageText;
    
    [Header("Transactions")]
    public Button transactionsPanelBtn;
    public GameObject transactionsPanel;
    public GameObject listObject;
    public GameObject listContentPanel;
    /// <summary>
    /// Rows created by LoadTransactions, kept so the next load can destroy them before building new
    /// ones.
    /// </summary>
    public List<GameObject> listElements;

    [Header("Change Password section")]
    public Button changePasswordBtn;
    public GameObject changePasswordPanel;
    public TMP_InputField changePasswordOldIf;
    public TMP_InputField changePasswordNewIf;
    public TMP_InputField changePasswordConfirmIf;
    public Button changePasswordOkayBtn;

    /// <summary>
    /// Found in Awake with FindObjectOfType, so it is whichever AudioSource the search returns;
    /// LoadScene plays it before switching scenes.
    /// </summary>
    AudioSource audioSource;

    [Header("Change Pin Section")]
    public TMP_InputField changePinOldIf;
    public TMP_InputField changePinNewIf;
    public TMP_InputField changePinConfirmIf;
    public Button changePinOkayBtn;

    [Header("Change Email section")]
    public Button  sendOtpBtn;
    public Button  validateOtpBtn;
    public TMP_InputField changeEmailOldIf;
    public TMP_InputField changeEmailNewIf;
    public TMP_InputField changeEmailConfirmIf;
    #region Unity API

    void Awake()
    {
        audioSource = FindObjectOfType<AudioSource>();
        if (Instance == null)
        {
            Instance = this;
        }
    }

    void Start()
    {
        for (int i = 0; i < games.Count; i++)
        {
            // Entries with an empty scene name keep their button but get no click handler.
            if (!string.IsNullOrEmpty(games[i].sceneToLoad))
            {
                // _index is a per-iteration copy for the lambda. Capturing i itself would make
                // every button read games[games.Count] when clicked, since the loop variable is
                // shared.
                int _index = i;
                games[_index]._btn.onClick.AddListener(() => { StartCoroutine(LoadScene(games[_index].sceneToLoad)); });
            }
        }

        // Shows "0" when no balance string is cached; _UserBalanceResponse must already exist when
        // this Start runs.
        if (!string.IsNullOrEmpty(_NetworkManager.instance._UserBalanceResponse.balance))
        {
            totalChipsBalanceText_Main.text = _NetworkManager.instance._UserBalanceResponse.balance;
        }
        else
        {
            totalChipsBalanceText_Main.text = "0";
        }
        if (!string.IsNullOrEmpty(_NetworkManager.instance._LoginResponse.user.username))
        {
            // The username is shown with a "FUN" prefix, so "abc" displays as "FUNabc".
            usernameText.text = "FUN" + _NetworkManager.instance._LoginResponse.user.username;
        }
        else
        {
            usernameText.text = "USERNAME";
        }

        myAccountBtn.onClick.AddListener(() =>
        {
            OnClick_MyAccount();
        });

        closeAccountsPanelBtn.onClick.AddListener(() =>
        {
            OnClick_CloseMyAccountPanel();
        });

        pointTransferBtn.onClick.AddListener(() => { OnClick_PointTransferBtn(); });

        pointTransferOkayBtn.onClick.AddListener(() => { OnClick_PointTransferOkayBtn(); });

        changePasswordBtn.onClick.AddListener(() => { OnClick_ChangePasswordBtn(); });

        changePasswordOkayBtn.onClick.AddListener(() => { OnClick_ChangePasswordOkayBtn(); });
        
        logoutBtn.onClick.AddListener(() => { LogOut(); });
        transactionsPanelBtn.onClick.AddListener(()=>{OnClick_TransactionsPanel();});
        _NetworkManager.instance.GetSpinnerHistory();

        
    }
    #endregion
    private void OnClick_MyAccount()
    {
        myyAccountMainPanelObject.SetActive(true);
        SoundManager.Instance.PlayEffect(AudioClipsSource.Instance.myAccountClip);

        // Opening the account panel always starts on the point-transfer tab.
        this.OnClick_PointTransferBtn();
    }

    private void OnClick_CloseMyAccountPanel()
    {
        myyAccountMainPanelObject.SetActive(false);
    }
    /// <summary>
    /// Each tab handler colours its own label with buttonSelectionColor, resets the other two to
    /// white and shows only its own panel. The three handlers must change together when a tab is
    /// added.
    /// </summary>
    private void OnClick_PointTransferBtn()
    {
        pointTransferBtn.GetComponentInChildren<TMP_Text>().color = buttonSelectionColor;
        changePasswordBtn.GetComponentInChildren<TMP_Text>().color = Color.white;
        transactionsPanelBtn.GetComponentInChildren<TMP_Text>().color = Color.white;
        pointTransferPanel.SetActive(true);
        changePasswordPanel.SetActive(false);
        transactionsPanel.SetActive(false);
    }

    private void OnClick_PointTransferOkayBtn()
    {
        var to = pointTransferToAccountIf.text;
        var password = pointTransferPasswordIf.text;
        var amount = pointTransferAmountIf.text;

        // Only recipient and amount are checked here; the amount is passed on as the raw text.
        if(string.IsNullOrEmpty(to) || string.IsNullOrEmpty(amount))
        {
            pointTransferMessageText.text = "Empty Fields\nOne or some fields were empty";
            return;
        }

        // Stays disabled until PostOnTransferPoints re-enables it on either outcome.
        pointTransferOkayBtn.interactable = false;
        // Argument order is password, recipient, amount.
        StartCoroutine(_NetworkManager.instance.PointTransferRequest(password, to, amount));
    }

    private void OnClick_ChangePasswordBtn()
    {
        changePasswordBtn.GetComponentInChildren<TMP_Text>().color = buttonSelectionColor;
        pointTransferBtn.GetComponentInChildren<TMP_Text>().color = Color.white;
        transactionsPanelBtn.GetComponentInChildren<TMP_Text>().color = Color.white;
        changePasswordPanel.SetActive(true);
        pointTransferPanel.SetActive(false);
        transactionsPanel.SetActive(false);
    }

    /// <summary>
    /// Checks in order for empty fields and then for a mismatch, stopping at the first failure. On
    /// success it disables the OK button and labels it "Wait", which PostOnChangePassword undoes.
    /// </summary>
    private void OnClick_ChangePasswordOkayBtn()
    {
        var oldPassword = changePasswordOldIf.text;
        var newPassword = changePasswordNewIf.text;
        var confirmPassword = changePasswordConfirmIf.text;
        if(string.IsNullOrEmpty(oldPassword) || string.IsNullOrEmpty(newPassword) || string.IsNullOrEmpty(confirmPassword))
        {
            SpawnDialogueBox(title: "Empty Fields", message: "One or some fields were empty");
            return;
        }
        // Ordinal, case-sensitive comparison.
        if(!newPassword.Equals(confirmPassword))
        {
            SpawnDialogueBox(title: "Password Mismatch", message: "Make sure new and confirm password are same");
            return;
        }

        changePasswordOkayBtn.interactable = false;
        // Uses the legacy UI Text child here, while the tab labels are TMP_Text.
        changePasswordOkayBtn.GetComponentInChildren<Text>().text = "Wait";
    }

    public void OnClick_TransactionsPanel()
    {
        transactionsPanelBtn.GetComponentInChildren<TMP_Text>().color = buttonSelectionColor;
        pointTransferBtn.GetComponentInChildren<TMP_Text>().color = Color.white;
        changePasswordBtn.GetComponentInChildren<TMP_Text>().color = Color.white;
        changePasswordPanel.SetActive(false);
        pointTransferPanel.SetActive(false);
        transactionsPanel.SetActive(true);
        // Each opening of the tab reloads the list.
        SetupTransactionsList();
    }

    void SetupTransactionsList()
    {
        StartCoroutine(LoadTransactions());
    }

    /// <summary>
    /// One copy of listObject a transaction; its children show date, type, sender, recipient and amount.
    /// </summary>
    IEnumerator LoadTransactions()
    {
        // Waits for GetUserTransactions to finish, so _UserTransactions is read only after the
        // request completes.
        yield return _NetworkManager.instance.GetUserTransactions();
        // Old rows are destroyed before new ones are made, so reopening the tab does not stack
        // duplicate rows.
        foreach (GameObject element in listElements)
        {
            Destroy(element);
        }
        listElements.Clear();
        foreach (Datum datum in _NetworkManager.instance._UserTransactions.message)
        {
            GameObject element = Instantiate(listObject, listContentPanel.transform);
            // Array position maps to child index: child 0 gets created_at and child 4 the amount.
            // listObject therefore needs at least five children, each with a TMP_Text.
            string[] values = { datum.created_at, datum.type, datum.user.username, datum.receptionist.username, datum.amount };
            for (int i = 0; i < values.Length; i++)
            {
                element.transform.GetChild(i).GetComponent<TMP_Text>().text = values[i];
            }
            listElements.Add(element);
        }
    }

    public void PostOnChangePassword(string newPassword, bool success)
    {
        if (success)
        {
            // "0" is the default meaning nothing saved, so the stored password is overwritten only
            // if one was saved before. A saved password that is literally "0" counts as none.
            if (!PlayerPrefs.GetString("password", "0").Equals("0"))
            {
                PlayerPrefs.SetString("password", newPassword);
            }
            SpawnDialogueBox("Password Changed", "Password was changed successfully");
        }
        else
        {
            SpawnDialogueBox("Error", "Something went wrong");
        }
        // Runs for both outcomes to undo the "Wait" state set by OnClick_ChangePasswordOkayBtn.
        changePasswordOkayBtn.interactable = true;
        changePasswordOkayBtn.GetComponentInChildren<Text>().text = "Ok";
    }

    public void PostOnTransferPoints(bool success)
    {

        if (success)
        {
            // Only the success path resets the label to "Ok"; failure re-enables the button and
            // leaves its text as is.
            pointTransferOkayBtn.interactable = true;
            pointTransferOkayBtn.GetComponentInChildren<Text>().text = "Ok";
            SpawnDialogueBox("Points Transfer", "Transaction successful!");
            // Requests the new balance after a successful transfer.
            StartCoroutine(_NetworkManager.instance.GetUserBalance());
        }
        else
        {
            pointTransferOkayBtn.interactable = true;
            SpawnDialogueBox("Error", _NetworkManager.instance._PointsTransferResponse.message);
        }
        // The transfer fields clear 2 seconds later on both outcomes.
        StartCoroutine(EmptyFields());

    }
    System.Collections.IEnumerator EmptyFields()
    {
        yield return new WaitForSeconds(2);
        pointTransferAmountIf.text = "";
        pointTransferPasswordIf.text = "";
        pointTransferToAccountIf.text = "";
    }
    /// <summary>
    /// Unlike Start, there is no fallback, so an empty cached balance shows as an empty label.
    /// </summary>
    public void SetupTextFields()
    {
        totalChipsBalanceText_Main.text = _NetworkManager.instance._UserBalanceResponse.balance;

        totalChipsBalanceText_AccountPanel.text = _NetworkManager.instance._UserBalanceResponse.balance;
        usernameText.text = "FUN" + _NetworkManager.instance._LoginResponse.user.username;
    }

    /// <summary>
    /// Both parameters default to empty. title is ignored: only message is written, and ResetText
    /// clears it after 2.5 seconds.
    /// </summary>
    public void SpawnDialogueBox(string title = "", string message = "")
    {
        ResponseText.text = message;
        StartCoroutine(ResetText());
    }
    System.Collections.IEnumerator ResetText()
    {
        yield return new WaitForSeconds(2.5f);
        ResponseText.text = "";
    }
    /// <summary>
    /// Setting sceneToLoad right after SetActive still reaches Loading in time on first activation.
    /// Loading reads it in Start, which Unity runs before the object's next Update, not inside
    /// SetActive.
    /// </summary>
    private IEnumerator LoadScene(string sceneName)
    {
        audioSource.Play();
        yield return new WaitForSeconds(.85f);
        loadingScreen.SetActive(true);
        loadingScreen.GetComponent<Loading>().sceneToLoad = sceneName;
    }

    /// <summary>
    /// An index outside 0..screens.Count-1 hides every screen and whitens every label, like
    /// OnClickCrossButton but without the sound.
    /// </summary>
    public void OnClickTopMenuItems(int index)
    {
        for (int i = 0; i < screens.Count; i++)
        {
            if (i == index)
            {
                screens[i].SetActive(true);
                header[i].GetComponentInChildren<TMP_Text>().color = buttonSelectionColor;
            }
            else
            {
                screens[i].SetActive(false);
                header[i].GetComponentInChildren<TMP_Text>().color = Color.white;
            }
        }
    }

    public void OnClickCrossButton()
    {
        SoundManager.Instance.PlayEffect(AudioClipsSource.Instance.exitLoginButtonClip);
        for (int i = 0; i < screens.Count; i++)
        {
            screens[i].SetActive(false);
            header[i].GetComponentInChildren<TMP_Text>().color = Color.white;
        }
    }

    public void OnPointTransferAbleValueChanged()
    {
        // Unlike OnClick_PointTransferOkayBtn, this also requires the password field.
        pointTransferOkayBtn.interactable = !string.IsNullOrEmpty(pointTransferToAccountIf.text) && !string.IsNullOrEmpty(pointTransferPasswordIf.text) && !string.IsNullOrEmpty(pointTransferAmountIf.text);
    }

    public void OnPasswordValueChanged()
    {
        changePasswordOkayBtn.interactable = !string.IsNullOrEmpty(changePasswordOldIf.text) && !string.IsNullOrEmpty(changePasswordNewIf.text) && !string.IsNullOrEmpty(changePasswordConfirmIf.text);
    }
    
     public void OnPinValueChanged()
    {
        changePinOkayBtn.interactable = !string.IsNullOrEmpty(changePinOldIf.text) && !string.IsNullOrEmpty(changePinNewIf.text) && !string.IsNullOrEmpty(changePinConfirmIf.text);
    }

    public void PinChangeResponse( string message)
    {
        SpawnDialogueBox("", message);
    }

    public void OnEmailValueChanged()
    {
        // Only the old and new email fields are required; changeEmailConfirmIf is not checked.
        sendOtpBtn.interactable = !string.IsNullOrEmpty(changeEmailOldIf.text) && !string.IsNullOrEmpty(changeEmailNewIf.text);
    }
    public void LogOut()
    {
        SoundManager.Instance.PlayEffect(AudioClipsSource.Instance.exitLoginButtonClip);
        loadingScreen.SetActive(true);
        // Same loading-screen path as LoadScene, targeting the scene "Login", with an effect sound
        // instead of the 0.85-second wait.
        loadingScreen.GetComponent<Loading>().sceneToLoad = "Login";
    }

    #region Custom Classes
    /// <summary>
    /// One Inspector entry: a button and the scene it opens. An empty sceneToLoad leaves the button
    /// unbound in Start.
    /// </summary>
    [Serializable]
    public class _Games
    {
        public Button _btn;
        public string sceneToLoad;
    }
    #endregion
}
