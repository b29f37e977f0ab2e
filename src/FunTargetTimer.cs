using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using System;
using System.Threading.Tasks;
using Ixmelix.PrizeSpinner;
using Ixmelix.PrizeSpinner.Controller;
using UnityEngine.Networking;
using System.Linq;

public class FunTargetTimer : MonoBehaviour
{
    /// <summary>
    /// Taken from the same GameObject in Awake; PlayAudio and the resume path in GetLocalTime use
    /// it.
    /// </summary>
    private AudioSource audioSource;

    private int lastWinNumber;

    /// <summary>
    /// Restored by ChangeAmusementText one second after each status or error message.
    /// </summary>
    private const string MinMaxAmusementBetText = "For Amusement Only. Your mimimum bet 10 and the maximum bet 50000";
    private const string AmusementBetButtonText = "Amount reduces to your balance";

    /// <summary>
    /// When zero, UpdateTotalBetUI sums the session entries; when a replayed amount set it, the
    /// shown total is this value instead. A manual coin add sets it back to zero.
    /// </summary>
    private int total_Amount;

    [Header("Coins")]
    public List<_Coins> coinButtons;
    /// <summary>
    /// -1 means no coin is chosen, so clicking a slot then only records the slot.
    /// </summary>
    public int currentSelectedCoin;

    [Header("Numbered Slots")]
    public List<NumberSlot> numberSlots;
    /// <summary>
    /// Amount per slot that the Repeat button replays next round. StartFresh keeps it; only the
    /// Reset button wipes it. With ten elements, at most ten slots can be replayed.
    /// </summary>
    public int[] previousCoins = new int[10];
    /// <summary>
    /// slotIndex of the last slot clicked, used as an index into numberSlots and previousCoins; -1
    /// until a slot is clicked, and PlayerHasWon returns false while it is -1.
    /// </summary>
    public int currentSelectedSlot;
    /// <summary>
    /// One entry per slot number bet on this round, with the full amount on it; PlayerHasWon
    /// compares the spinner number against these numbers.
    /// </summary>
    public List<CurrentSessionSlots> currentSessionSlotsUsed;

    [Header("Bet Related Buttons")]
    public Button preiousButton;
    public Button betOkButton;
    public GameObject previousButtonBorder;
    public Button resetBtn;
    public Button doubleBtn;
    /// <summary>
    /// Running sum kept by coin adds and removes and zeroed by ResetTotalBetAttributes; the label
    /// itself is written by UpdateTotalBetUI.
    /// </summary>
    public int totalBettedAmount;

    [Header("Timer Section")]
    public TMP_Text timer;
    public GameObject timerCircle;

    [Header("UI Fields")]
    public TMP_Text userBalanceAmountText;
    public Text userNameText;
    public TMP_Text totalBetText;
    public TMP_Text winningText;
    public TMP_Text amusementText;
    public TMP_Text metDataText;
    public TMP_Text gameIdText;
    public Button closeBtn;
    /// <summary>
    /// Scene loaded by the close button, at once or after the leave warning.
    /// </summary>
    public string gameSelectionSceneName;

    [Header("Spinner History Section")]
    public List<Text> spinnerHostoryText;

    [Header("Wheel Section")]
    public RectTransform greenWheel;
    /// <summary>
    /// Read by _AppPaused to record whether a spin was under way; GetLocalTime clears it on resume.
    /// </summary>
    public bool spinWheel;
    [Tooltip("Duration for how long the wheel will spin")]
    public float spinTime;
    [Tooltip("Default wheel spin speed")]
    public float defaultSpeedIncrementFactor;
    public float lerpTotalTime;
    [SerializeField] private GameObject yellowImg;

    [Header("Last win Section")]
    public Image lastWinImage;
    public List<Sprite> lastWinImages;

    [Header("Audio Management")]
    public AudioSource timerAudioSource;
    /// <summary>
    /// PlayAudio indexes this list; Repeat and Double use index 2 and the spinner start uses index
    /// 3, so it needs at least four clips.
    /// </summary>
    public List<AudioClip> audioClips;

    [Header("Dialogue Box")]
    public GameObject dialogueBox;
    /// <summary>
    /// Two-button prefab used for the leave warning when a bet is placed.
    /// </summary>
    public GameObject twoBtnDialogueBox;
    /// <summary>
    /// Told to spin when the countdown reaches zero.
    /// </summary>
    [SerializeField] private PrizeSpinnerController _PrizeSpinner;
    /// <summary>
    /// Seconds left in the round, held as whole numbers in a float; a value below zero ends the
    /// round.
    /// </summary>
    private float currentTime;
    private float speedIncrementFactor;
    /// <summary>
    /// 60 minus the current UTC second, so it runs from 60 down to 1 over a minute.
    /// </summary>
    private int localTimeInSeconds;
    private float currentSpinTime;
    /// <summary>
    /// Gates the countdown checks in Update.
    /// </summary>
    private bool startTimer;

    /// <summary>
    /// One-shot flags so the 5- and 10-second actions run once per round; Update clears them and
    /// OnTimerEnded sets them again.
    /// </summary>
    private bool fiveSecondFlag;
    private bool tenSecondFlag;
    /// <summary>
    /// When set, the next history response also turns the wheel to the newest number.
    /// </summary>
    private bool firstTimespinnerHistoryFlag;

    private bool ten20SecondTimerFlag;

    /// <summary>
    /// True once a nonzero bet was sent; it stops a second automatic send at ten seconds and
    /// triggers the leave warning.
    /// </summary>
    private bool betPlaced;
    /// <summary>
    /// True blocks the Repeat replay; StartFresh clears it, and the replay and Reset set it.
    /// </summary>
    private bool previousInvoke;

    private bool selectSpinnerNoAtRandomDueToStartTime;

    #region UNITY METHODS

    private GameObject dBox;
    /// <summary>
    /// Mirror of the 20 history labels that LoadHistory shifts each round; it must already hold 20
    /// entries, as OnPostSpinnerHistoryRetrieved writes into it by index.
    /// </summary>
    public List<string> historyResponse;

    /// <summary>
    /// InitAttributes reads _NetworkManager.instance and its login response, so these must be
    /// filled before this object wakes.
    /// </summary>
    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        // The string must match the method name for InvokeRepeating; the first call comes after
        // one second and then every second.
        InvokeRepeating("GetCurrentSystemSecond", 1f, 1f);
        InitAttributes();
    }

    private void Start()
    {
    }

    #region Win/Lose Flag Check
    /// <summary>
    /// Recomputed on each read from the latest spinner number and this round's bets.
    /// </summary>
    public bool PlayerWon
    {
        get { return PlayerHasWon(); }
    }
    #endregion

    /// <summary>
    /// On pause the round state goes into PlayerPrefs; on resume the flag makes GetLocalTime
    /// restore from those keys before it resyncs to the clock.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            _AppPaused();
        }
        else
        {
            _NetworkManager.instance.isReturningFromBackground = true;
            GetLocalTime();
        }
    }

    private void Update()
    {
        if (startTimer)
        {
            if (currentTime > 0)
            {
                // Ten or more prints the float itself; below ten the rounded value gets a leading
                // zero.
                timer.text = Mathf.RoundToInt(currentTime) >= 10 ? currentTime.ToString() : "0" + Mathf.RoundToInt(currentTime).ToString();

                // At five seconds or fewer the spinner number is requested once per round, and the
                // tick sound and circle stop.
                if (Mathf.RoundToInt(currentTime) <= 5 && fiveSecondFlag)
                {
                    fiveSecondFlag = false;
                    StartCoroutine(_NetworkManager.instance.GetSpinnerNumber());
                    timerAudioSource.Stop();
                    timerCircle.SetActive(false);
                }

                // Needs the rounded count to equal 10 exactly while the flag is set; GetLocalTime
                // covers a round that starts with ten or fewer seconds left.
                if (Mathf.RoundToInt(currentTime) == 10 && tenSecondFlag)
                {
                    tenSecondFlag = false;
                    // Replaces the last round's response with a new empty one before the new
                    // number is requested at five seconds.
                    _NetworkManager.instance._SpinnerNumberResponse = new SpinnerNumber();
                    EnableDisableBettingButtons(false);
                    EnableDisableCoinButtons(false);
                    EnableDisableSlotButtons(false);
                    timerAudioSource.Play();

                    timerCircle.SetActive(true);

                    // Sends whatever sits on the slots if OK was not pressed; with nothing on them
                    // the send goes out with all zeros.
                    if (!betPlaced)
                    {
                        OnSetNumberPoint(false);
                    }

                }
            }
        }
    }

    public void PlaySpinnerStartSound()
    {
        PlayAudio(3);
    }

    #endregion

    #region CUSTOM METHODS
    /// <summary>
    /// StartFresh runs first, then the latest spinner number is pushed into the history.
    /// </summary>
    public void StartFreshAndClearAll()
    {
        StartFresh();
        LoadHistory();
    }

    /// <summary>
    /// The same string is later parsed with int.Parse, so it must be integer text.
    /// </summary>
    public void OnPostGetUserBalance(string balanceAmount)
    {
        _NetworkManager.instance._LoginResponse.user.balance = balanceAmount;
        userBalanceAmountText.text = balanceAmount;
    }

    public void OnClickBottonNumbers()
    {
        SoundManager.Instance.PlayEffect(AudioClipsSource.Instance.bottonCircle);
        amusementText.text = AmusementBetButtonText;
    }

    public void OnClickGameCrossButton()
    {
        SoundManager.Instance.PlayEffect(AudioClipsSource.Instance.exitLoginButtonClip);
    }

    public void OnClickChipsButton()
    {
        SoundManager.Instance.PlayEffect(AudioClipsSource.Instance.chipsClick);
    }

    /// <summary>
    /// Locks OK, Double and Reset before the send so they cannot change the bet while it goes out;
    /// the confirmation text is shown because the flag is true.
    /// </summary>
    public void OnClick_BetOkay()
    {
        betOkButton.interactable = false;
        doubleBtn.interactable = false;
        resetBtn.interactable = false;
        OnSetNumberPoint(true);
    }

    /// <summary>
    /// Replays previousCoins onto the slots once per round, with coin and slot buttons locked
    /// first. Each stored amount is passed whole, so previousCoins[3] = 150 adds 150 to slot 3
    /// without adding to the stored record again.
    /// </summary>
    public void OnCliCkPreviousButton()
    {
        PlayAudio(2);
        EnableDisableCoinButtons(false);
        EnableDisableSlotButtons(false);
        previousButtonBorder.SetActive(true);
        preiousButton.interactable = false;
        resetBtn.interactable = false;
        doubleBtn.interactable = false;

        if (!previousInvoke)
        {
            for (int i = 0; i < previousCoins.Length; i++)
            {
                if (previousCoins[i] > 0)
                {
                    preiousButton.interactable = false;
                    // Picks the first coin that is not the remover so OnCoinSelected takes the add
                    // branch; if every coin is the remover, FindIndex gives -1 and OnClick_Coin
                    // leaves the selection as it was.
                    OnClick_Coin(coinButtons.FindIndex(coin => coin.coinAmount != -1));
                    OnClick_NumberSlot(i, previousCoins[i]);
                }
            }
            previousInvoke = true;
        }
    }

    /// <summary>
    /// At UTC second 45 this holds 15.
    /// </summary>
    private void GetCurrentSystemSecond()
    {
        localTimeInSeconds = DateTime.UtcNow.Second;
        localTimeInSeconds = 60 - localTimeInSeconds;
    }

    /// <summary>
    /// Resyncs the round to the UTC minute. At UTC second 48, 60 - 48 = 12, so the timer shows 11
    /// and currentTime becomes 11; at second 0 the value is 60 and the timer shows 59.
    /// </summary>
    public async void GetLocalTime()
    {
        // Stopped before the restart below so a resume does not leave two repeating countdowns,
        // each taking a second off.
        CancelInvoke("GetLocalTimeEverySecond");

        timerAudioSource.Stop();

        localTimeInSeconds = DateTime.UtcNow.Second;
        localTimeInSeconds = 60 - localTimeInSeconds;

        if (localTimeInSeconds < 0)
        {
            localTimeInSeconds += 60;
        }
        // Resume path. If the wheel was spinning, its sound stops, the wheel snaps to the newest
        // history number and a fresh round starts. If the pause came with under ten seconds left
        // and more than ten now remain, the round passed while paused and is reset the same way. A
        // missing key reads as 0, which counts as under ten.
        if (_NetworkManager.instance.isReturningFromBackground)
        {
            _NetworkManager.instance.isReturningFromBackground = false;
            if (PlayerPrefs.GetInt("WasWheelSpinning") == 1)
            {
                PlayerPrefs.DeleteKey("WasWheelSpinning");
                audioSource.Stop();
                spinWheel = false;
                // _10th[0] is the newest number, the one shown at history label 9.
                greenWheel.localEulerAngles = new Vector3(0, 0, _GetTargetAngle(int.Parse(_NetworkManager.instance._SpinnerHistoryResponse._10th[0])));
                firstTimespinnerHistoryFlag = true;
                StartFresh();
            }
            else if (PlayerPrefs.GetInt("CurrentTimeWhenAppWasBeingPaused") < 10 && localTimeInSeconds > 10)
            {
                PlayerPrefs.DeleteKey("CurrentTimeWhenAppWasBeingPaused");
                greenWheel.localEulerAngles = new Vector3(0, 0, _GetTargetAngle(int.Parse(_NetworkManager.instance._SpinnerHistoryResponse._10th[0])));
                firstTimespinnerHistoryFlag = true;
                StartFresh();
            }
        }
        // Too late to bet in this round. The slots are locked and whatever is on them is sent as
        // it stands, unless the bet was already placed.
        if (localTimeInSeconds <= 10)
        {
            EnableDisableBettingButtons(false);
            EnableDisableCoinButtons(false);
            EnableDisableSlotButtons(false);
            if (!betPlaced)
            {
                OnSetNumberPoint(false);
            }

            if (localTimeInSeconds < 2)
            {
                selectSpinnerNoAtRandomDueToStartTime = true;
            }
        }

        Debug.Log(localTimeInSeconds);

        // With 4 to 10 seconds left, a tick plays and the circle flashes. The await yields, so the
        // timer text, currentTime and the repeating tick below are set half a second later.
        if (localTimeInSeconds >= 4 && localTimeInSeconds <= 10)
        {
            SoundManager.Instance.PlayEffect(AudioClipsSource.Instance.tickClip);
            timerCircle.SetActive(true);
            await Task.Delay(500);
            timerCircle.SetActive(false);
        }

        if (localTimeInSeconds == 0)
        {
            timer.text = "59";
        }
        else if (localTimeInSeconds >= 10)
        {
            timer.text = (localTimeInSeconds - 1).ToString();
        }
        else
        {
            timer.text = "0" + (localTimeInSeconds - 1).ToString();
        }

        // time remaining
        currentTime = localTimeInSeconds - 1;

        startTimer = true;
        // The first tick comes one second from now, then one each second.
        InvokeRepeating("GetLocalTimeEverySecond", 1f, 1f);
    }

    /// <summary>
    /// Each tick takes one second off. At raw counts 55, 40, 35, 30, 25, 20, 15, 10 and 7, the
    /// value is overwritten with the clock's count, so a local count of 21 at raw 20 becomes 20.
    /// </summary>
    private void GetLocalTimeEverySecond()
    {
        currentTime -= 1;

        int localSecond = DateTime.UtcNow.Second;

        localSecond = 60 - localSecond;

        Debug.Log("Second +++ " + localSecond);

        // Checked before the resync below, so the spin starts on the tick where the local count
        // reaches zero.
        if (currentTime == 0)
        {
            _PrizeSpinner.SpinWheelToPrize();
        }

        if(localSecond == 55)
        {
            currentTime = localSecond;
        }
        else if(localSecond == 35)
        {
            currentTime = localSecond;       
        }
        else if(localSecond == 30)
        {
            currentTime = localSecond;
        }
        else if (localSecond == 40)
        {
            currentTime = localSecond;
        }
        else if (localSecond == 25)
        {
            currentTime = localSecond;
        }
        else if (localSecond == 20)
        {
            currentTime = localSecond;
        }
        else if (localSecond == 15)
        {
            currentTime = localSecond;
        }
        else if (localSecond == 10)
        {
            currentTime = localSecond;
        }
        else if (localSecond == 7)
        {
            currentTime = localSecond;
        }

        // The tick after zero ends the round: the repeat stops and OnTimerEnded starts the next
        // one from 59.
        if (currentTime < 0)
        {
            CancelInvoke("GetLocalTimeEverySecond");
            startTimer = false;

            StartCoroutine(OnTimerEnded());
            currentTime = 59f;
        }
        else
        {
            if (currentTime >= 10)
            {
                timer.text = currentTime.ToString();
            }
            else
            {
                timer.text = "0" + (currentTime).ToString();
            }
        }
    }

    /// <summary>
    /// Truncates toward zero; the value is stored in PlayerPrefs on pause.
    /// </summary>
    private int GetCurrentTime()
    {
        return (int)currentTime;
    }

    /// <summary>
    /// Waits 0.1 s, then re-arms the per-round flags and restarts the tick, so the first tick of
    /// the new round comes about 1.1 s after the last one.
    /// </summary>
    private IEnumerator OnTimerEnded()
    {
        yield return new WaitForSeconds(0.1f);
        fiveSecondFlag = true;
        tenSecondFlag = true;
        startTimer = true;

        InvokeRepeating("GetLocalTimeEverySecond", 1f, 1f);
    }

    /// <summary>
    /// Stops the countdown and records in PlayerPrefs whether the wheel was spinning and the
    /// seconds left; GetLocalTime reads both keys on resume. With a bet placed, the slot and the
    /// total of all slot texts are recorded too.
    /// </summary>
    public void _AppPaused()
    {
        CancelInvoke("GetLocalTimeEverySecond");
        startTimer = false;

        if (spinWheel)
        {
            PlayerPrefs.SetInt("WasWheelSpinning", 1);
        }
        else
        {
            PlayerPrefs.SetInt("WasWheelSpinning", 0);
        }

        PlayerPrefs.SetInt("CurrentTimeWhenAppWasBeingPaused", GetCurrentTime());

        int totalBet = 0;

        if (betPlaced)
        {
            PlayerPrefs.SetInt("BetPlaced", 1);

            // A placed bet needs a nonempty slot, and slot texts are only filled after a slot
            // click, so currentSelectedSlot is not -1 here.
            PlayerPrefs.SetInt("SelectedSlot", int.Parse(numberSlots[currentSelectedSlot].slotBtn.name));

            for (int i = 0; i < numberSlots.Count; i++)
            {
                string slotNumberAmount = numberSlots[i].slotBtn.transform.GetChild(1).GetComponent<Text>().text;

                if (!string.IsNullOrEmpty(slotNumberAmount))
                {
                    totalBet += int.Parse(slotNumberAmount);
                }
            }

            PlayerPrefs.SetInt("BetAmount", totalBet);
        }
    }

    /// <summary>
    /// Takes the server's total off the stored balance and shows the server's message; a balance of
    /// "500" with a total of 120 becomes "380". If no balance is stored, nothing happens.
    /// </summary>
    public void OnPostSetNumberPoint()
    {
        if (!string.IsNullOrEmpty(_NetworkManager.instance._LoginResponse.user.balance))
        {
            int betBalance = int.Parse(_NetworkManager.instance._LoginResponse.user.balance);

            betBalance = betBalance - _NetworkManager.instance._SetNumberPointResponse.total;

            _NetworkManager.instance._LoginResponse.user.balance = betBalance.ToString();

            userBalanceAmountText.text = betBalance.ToString();

            amusementText.text = _NetworkManager.instance._SetNumberPointResponse.message;
        }
    }

    /// <summary>
    /// Adds the winnings to the stored balance, e.g. 380 + 200 shows 580 with 200 as the win, then
    /// reopens the table through StartFresh; the stored balance must parse as an integer.
    /// </summary>
    public void OnPostUpdatePoints(int _addonBalance)
    {
        int tempBalance = int.Parse(_NetworkManager.instance._LoginResponse.user.balance);

        tempBalance += _addonBalance;

        userBalanceAmountText.text = tempBalance.ToString();

        _NetworkManager.instance._LoginResponse.user.balance = tempBalance.ToString();

        winningText.text = _addonBalance.ToString();

        StartFresh();
    }

    /// <summary>
    /// Turns the wheel to the newest stored number if the last history response succeeded, then
    /// asks for new history; InitAttributes calls this, so a history response object must already
    /// exist.
    /// </summary>
    public void StartFreshSpinnerFromHistory()
    {
        if (_NetworkManager.instance._SpinnerHistoryResponse.success)
        {
            greenWheel.localEulerAngles = new Vector3(0, 0, _GetTargetAngle(int.Parse(_NetworkManager.instance._SpinnerHistoryResponse._10th[0])));
        }

        _NetworkManager.instance.GetSpinnerHistory();
    }

    /// <summary>
    /// Slots 0 to 9 of the history text list get the numbers. Slots 10 to 19 get the second value
    /// of each entry. historyResponse mirrors all 20 slots, so both lists need at least 20 entries.
    /// </summary>
    public void OnPostSpinnerHistoryRetrieved()
    {
        spinnerHostoryText[0].text = _NetworkManager.instance._SpinnerHistoryResponse._1st[0];
        spinnerHostoryText[1].text = _NetworkManager.instance._SpinnerHistoryResponse._2nd[0];
        spinnerHostoryText[2].text = _NetworkManager.instance._SpinnerHistoryResponse._3rd[0];
        spinnerHostoryText[3].text = _NetworkManager.instance._SpinnerHistoryResponse._4th[0];
        spinnerHostoryText[4].text = _NetworkManager.instance._SpinnerHistoryResponse._5th[0];
        spinnerHostoryText[5].text = _NetworkManager.instance._SpinnerHistoryResponse._6th[0];
        spinnerHostoryText[6].text = _NetworkManager.instance._SpinnerHistoryResponse._7th[0];
        spinnerHostoryText[7].text = _NetworkManager.instance._SpinnerHistoryResponse._8th[0];
        spinnerHostoryText[8].text = _NetworkManager.instance._SpinnerHistoryResponse._9th[0];
        spinnerHostoryText[9].text = _NetworkManager.instance._SpinnerHistoryResponse._10th[0];

        spinnerHostoryText[10].text = _NetworkManager.instance._SpinnerHistoryResponse._1st[1];
        spinnerHostoryText[11].text = _NetworkManager.instance._SpinnerHistoryResponse._2nd[1];
        spinnerHostoryText[12].text = _NetworkManager.instance._SpinnerHistoryResponse._3rd[1];
        spinnerHostoryText[13].text = _NetworkManager.instance._SpinnerHistoryResponse._4th[1];
        spinnerHostoryText[14].text = _NetworkManager.instance._SpinnerHistoryResponse._5th[1];
        spinnerHostoryText[15].text = _NetworkManager.instance._SpinnerHistoryResponse._6th[1];
        spinnerHostoryText[16].text = _NetworkManager.instance._SpinnerHistoryResponse._7th[1];
        spinnerHostoryText[17].text = _NetworkManager.instance._SpinnerHistoryResponse._8th[1];
        spinnerHostoryText[18].text = _NetworkManager.instance._SpinnerHistoryResponse._9th[1];
        spinnerHostoryText[19].text = _NetworkManager.instance._SpinnerHistoryResponse._10th[1];
        Debug.Log("Spinner " + _NetworkManager.instance._SpinnerHistoryResponse._10th[1]);
        // Copies the labels so LoadHistory can shift the history later without a new request.
        for (int i = 0; i < 20; i++)
        {
            historyResponse[i] = spinnerHostoryText[i].text;
        }

        // Only the first response after start or a resume turns the wheel.
        if (firstTimespinnerHistoryFlag)
        {
            firstTimespinnerHistoryFlag = false;
            greenWheel.localEulerAngles = new Vector3(0, 0, _GetTargetAngle(int.Parse(_NetworkManager.instance._SpinnerHistoryResponse._10th[0])));
        }
    }

    public void CheckForBlockedAccount()
    {
    }

    /// <summary>
    /// Overwrites the P ID label that InitAttributes filled from the login response.
    /// </summary>
    public void ShowGameIds(int gameId, int pId)
    {
        gameIdText.text = "ID: " + gameId.ToString();
        metDataText.text = "P ID: " + pId;
    }
    #endregion

    #region INIT ATTRIBUTES
    /// <summary>
    /// Resets the round flags before GetLocalTime, which reads betPlaced, then adds the button
    /// listeners.
    /// </summary>
    private void InitAttributes()
    {
        // Caps rendering at 30 frames a second.
        if (_NetworkManager.instance)
        {
            Application.targetFrameRate = 30;
        }

        userNameText.text = "FUN" + _NetworkManager.instance._LoginResponse.user.username;
        metDataText.text = "P ID: " + _NetworkManager.instance._LoginResponse.user.user_id;

        StartFreshSpinnerFromHistory();
        StartCoroutine(_NetworkManager.instance.GetUserBalance());
        userBalanceAmountText.text = _NetworkManager.instance._LoginResponse.user.balance;
        lastWinNumber = -1;
        fiveSecondFlag = true;
        tenSecondFlag = true;
        betPlaced = false;
        ten20SecondTimerFlag = true;
        firstTimespinnerHistoryFlag = true;
        startTimer = false;
        currentSelectedCoin = -1;
        currentSelectedSlot = -1;
        totalBettedAmount = 0;
        selectSpinnerNoAtRandomDueToStartTime = false;

        GetLocalTime();


        #region INIT NUMBER SLOTS
        for (int i = 0; i < numberSlots.Count; i++)
        {
            // Copies the loop variable so each listener captures its own index; a C# for loop
            // shares one variable, so capturing i would hand every listener its final value.
            int _index = i;
            numberSlots[i].slotBtn.onClick.AddListener(() => OnClick_NumberSlot(_index));
            // Slots start empty, which every reader treats as zero.
            numberSlots[i].slotBtn.transform.GetChild(1).GetComponent<Text>().text = string.Empty;
        }
        #endregion

        #region INIT COIN SLOTS
        for (int i = 0; i < coinButtons.Count; i++)
        {
            int _index = i;
            coinButtons[i].coinBtn.onClick.AddListener(() => OnClick_Coin(_index));
        }
        #endregion

        #region INIT BET SLOTS
        preiousButton.onClick.AddListener(() => OnCliCkPreviousButton());
        // Reset passes true, so it also wipes the replay record, unlike the call in StartFresh.
        resetBtn.onClick.AddListener(() => OnClick_ResetSlotButtons(true));
        doubleBtn.onClick.AddListener(() => OnClick_Double());
        #endregion

        closeBtn.onClick.AddListener(() => GoToGameSelectionScreen());

        // Blocks Repeat until StartFresh clears it.
        previousInvoke = true;
        currentSessionSlotsUsed = new List<CurrentSessionSlots>();
    }

    /// <summary>
    /// With a bet placed, a warning box appears and the scene loads only from its leave button;
    /// otherwise the scene loads at once.
    /// </summary>
    private void GoToGameSelectionScreen()
    {
        if (betPlaced)
        {
            GameObject dBox = Instantiate(twoBtnDialogueBox);
            // Parented to the first Canvas found, then centred.
            dBox.transform.parent = FindObjectOfType<Canvas>().transform;
            dBox.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
            dBox.GetComponent<TwoButtonDialogueBox>().title.text = "Warning!";
            dBox.GetComponent<TwoButtonDialogueBox>().message.text = "It seems you have a bet placed.\nGoing back will result in loss of bet amount.";
            dBox.GetComponent<TwoButtonDialogueBox>().leaveBtn.onClick.AddListener(() =>
            {
                SceneManager.LoadScene(gameSelectionSceneName);
            });
        }
        else
        {
            SceneManager.LoadScene(gameSelectionSceneName);
        }
    }
    #endregion

    #region CUSTOM FUNCTIONS
    /// <summary>
    /// amount is nonzero only when Repeat replays a stored value; without a chosen coin the click
    /// only records the slot.
    /// </summary>
    private void OnClick_NumberSlot(int _index, int amount = 0)
    {
        currentSelectedSlot = numberSlots[_index].slotIndex;

        if (currentSelectedCoin != -1)
        {
            OnCoinSelected(amount);
        }
    }

    /// <summary>
    /// The remover coin clears the slot, takes its amount off the running sum and drops its session
    /// entry. Any other coin adds to the slot if the balance allows: a slot showing 50 with a 100
    /// coin becomes 150, and that number's entry is set to 150.
    /// </summary>
    private void OnCoinSelected(int amount = 0)
    {
        if (coinButtons[currentSelectedCoin].coinAmount == -1)
        {
            #region REMOVE COIN
            previousCoins[currentSelectedSlot] = 0;

            string currentSlotAmount = numberSlots[currentSelectedSlot].slotBtn.transform.GetChild(1).GetComponent<Text>().text;

            if (!string.IsNullOrEmpty(currentSlotAmount))
            {
                totalBettedAmount -= int.Parse(currentSlotAmount);
            }

            // Entries are matched by the number parsed from the button name, not by list position.
            int currentSlot = int.Parse(numberSlots[currentSelectedSlot].slotBtn.name);

            for (int i = 0; i < currentSessionSlotsUsed.Count; i++)
            {
                if (currentSessionSlotsUsed[i].slotNumber == currentSlot)
                {
                    currentSessionSlotsUsed.RemoveAt(i);
                    break;
                }
            }

            numberSlots[currentSelectedSlot].slotBtn.transform.GetChild(1).GetComponent<Text>().text = string.Empty;
            UpdateTotalBetUI();

            #endregion
        }
        else
        {
            // The same amount goes into the check, so a replayed amount is checked in place of the
            // coin value.
            if (!CheckIfTotalBetAmountExceedsCurrentUserBalance(false, amount))
            {
                preiousButton.gameObject.SetActive(false);
                betOkButton.gameObject.SetActive(true);
                betOkButton.interactable = true;

                #region ADD COIN
                // Only a manual coin add grows the replay record; a replay leaves it as stored.
                if (amount == 0)
                {
                    previousCoins[currentSelectedSlot] += coinButtons[currentSelectedCoin].coinAmount;
                }

                string currentSlotAmount = numberSlots[currentSelectedSlot].slotBtn.transform.GetChild(1).GetComponent<Text>().text;
                int newSlotAmount = 0;

                if (string.IsNullOrEmpty(currentSlotAmount))
                {
                    newSlotAmount = 0;
                }
                else
                {
                    newSlotAmount = int.Parse(currentSlotAmount);
                }

                // A manual add zeroes total_Amount so the label sums the entries; a replay stores
                // the running sum, so replaying 150 and then 50 shows 200.
                if (amount == 0)
                {
                    total_Amount = 0;

                    /// update the amount
                    newSlotAmount += coinButtons[currentSelectedCoin].coinAmount;
                    totalBettedAmount += coinButtons[currentSelectedCoin].coinAmount;
                }
                else
                {
                    /// update the doubled amount
                    newSlotAmount += amount;
                    totalBettedAmount += amount;

                    total_Amount = totalBettedAmount;
                }

                numberSlots[currentSelectedSlot].slotBtn.transform.GetChild(1).GetComponent<Text>().text = newSlotAmount.ToString();

                int slot = int.Parse(numberSlots[currentSelectedSlot].slotBtn.name);
                bool found = false;

                // Finds or adds the entry for this number and sets it to the slot's new total, so
                // each number keeps one entry holding its full amount.
                if (currentSessionSlotsUsed.Count == 0)
                {
                    currentSessionSlotsUsed.Add(new CurrentSessionSlots());
                    currentSessionSlotsUsed[currentSessionSlotsUsed.Count - 1].slotNumber = slot;
                    currentSessionSlotsUsed[currentSessionSlotsUsed.Count - 1].slotAmount = newSlotAmount;
                }
                else
                {
                    for (int i = 0; i < currentSessionSlotsUsed.Count; i++)
                    {
                        if (currentSessionSlotsUsed[i].slotNumber == slot)
                        {
                            found = true;
                            break;
                        }
                        else
                        {
                            found = false;
                        }
                    }

                    if (!found)
                    {
                        currentSessionSlotsUsed.Add(new CurrentSessionSlots());
                        currentSessionSlotsUsed[currentSessionSlotsUsed.Count - 1].slotNumber = slot;

                        currentSessionSlotsUsed[currentSessionSlotsUsed.Count - 1].slotAmount = newSlotAmount;
                    }
                    else
                    {
                        for (int i = 0; i < currentSessionSlotsUsed.Count; i++)
                        {
                            if (currentSessionSlotsUsed[i].slotNumber == slot)
                            {
                                currentSessionSlotsUsed[i].slotAmount = newSlotAmount;
                            }
                        }
                    }

                }

                preiousButton.gameObject.SetActive(false);
                betOkButton.gameObject.SetActive(true);
                betOkButton.interactable = true;

                UpdateTotalBetUI();

                #endregion
            }
            else
            {
                // Reverted to the default text after a second.
                amusementText.text = "Amount Error\nCannot add, not enough balance!";

                StartCoroutine(ChangeAmusementText());
            }
        }
    }

    /// <summary>
    /// Returns true when the bet would go over the balance. With the flag false it checks the
    /// current table plus the amount Repeat replays, or else one selected coin. With the flag true
    /// it checks the current table doubled. With 300 on the table and a 100 coin, 400 must be at
    /// most the balance.
    /// </summary>
    private bool CheckIfTotalBetAmountExceedsCurrentUserBalance(bool checkForDoubleAmount, int amount = 0)
    {
        int total = 0;

        if (!checkForDoubleAmount)
        {
            for (int i = 0; i < numberSlots.Count; i++)
            {
                string currentSlotAmount = numberSlots[i].slotBtn.transform.GetChild(1).GetComponent<Text>().text;
                if (!string.IsNullOrEmpty(currentSlotAmount))
                {
                    total += int.Parse(currentSlotAmount);
                }
            }

            // The coin value is used when amount is zero, so currentSelectedCoin must then be a
            // valid index. The limit is the balance string in the user balance response, parsed as
            // an integer.
            int amountAdded = amount != 0 ? amount : coinButtons[currentSelectedCoin].coinAmount;
            total += amountAdded;

            if (total <= int.Parse(_NetworkManager.instance._UserBalanceResponse.balance))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        else
        {
            int doubledTotal = 0;

            for (int i = 0; i < numberSlots.Count; i++)
            {
                string currentSlotAmount = numberSlots[i].slotBtn.transform.GetChild(1).GetComponent<Text>().text;
                if (!string.IsNullOrEmpty(currentSlotAmount))
                {
                    // 300 on the table must become 600 at most the balance.
                    doubledTotal += (int.Parse(currentSlotAmount) * 2);
                }
            }

            if (doubledTotal > int.Parse(_NetworkManager.instance._UserBalanceResponse.balance))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Shows total_Amount when a replay set it, or else the sum of the session entries.
    /// </summary>
    private void UpdateTotalBetUI()
    {
        int total = 0;
        if (total_Amount == 0)
        {
            for (int i = 0; i < currentSessionSlotsUsed.Count; i++)
            {
                total += currentSessionSlotsUsed[i].slotAmount;
            }
        }
        else
        {
            total = total_Amount;
        }

        totalBetText.text = total.ToString();
    }

    private void ResetTotalBetAttributes()
    {
        totalBettedAmount = 0;
        totalBetText.text = totalBettedAmount.ToString();
    }

    /// <summary>
    /// -1 is ignored, as FindIndex gives it when no coin matches; otherwise only the chosen coin's
    /// Image is enabled as its highlight.
    /// </summary>
    private void OnClick_Coin(int _index, int amount = 0)
    {
        if (_index != -1)
        {
            currentSelectedCoin = _index;

            for (int i = 0; i < coinButtons.Count; i++)
            {
                coinButtons[i].coinBtn.GetComponent<Image>().enabled = false;
            }

            coinButtons[_index].coinBtn.GetComponent<Image>().enabled = true;
        }
    }

    /// <summary>
    /// Refuses the whole action if the doubled table would exceed the balance. Otherwise each
    /// nonempty slot, its replay record and its session entry are doubled, so slots of 40 and 60
    /// become 80 and 120.
    /// </summary>
    private void OnClick_Double()
    {
        PlayAudio(2);

        if (CheckIfTotalBetAmountExceedsCurrentUserBalance(true))
        {
            amusementText.text = "Amount Error\nCannot add, not enough balance!";

            StartCoroutine(ChangeAmusementText());

            return;
        }

        for (int i = 0; i < numberSlots.Count; i++)
        {
            string currentSlotAmount = numberSlots[i].slotBtn.transform.GetChild(1).GetComponent<Text>().text;

            if (!string.IsNullOrEmpty(currentSlotAmount))
            {
                int amount = int.Parse(currentSlotAmount);

                int slot = int.Parse(numberSlots[i].slotBtn.name);
                previousCoins[i] = previousCoins[i] * 2;
                numberSlots[i].slotBtn.transform.GetChild(1).GetComponent<Text>().text = (amount * 2).ToString();

                for (int j = 0; j < currentSessionSlotsUsed.Count; j++)
                {
                    if (currentSessionSlotsUsed[j].slotNumber == slot)
                    {
                        currentSessionSlotsUsed[j].slotAmount = currentSessionSlotsUsed[j].slotAmount * 2;
                        break;
                    }
                }
            }
        }

        UpdateTotalBetUI();
    }

    /// <summary>
    /// Clears the slot texts, the running sum and the session list; with reset true the replay
    /// record is wiped too. previousInvoke ends true, so Repeat does nothing afterward.
    /// </summary>
    private void OnClick_ResetSlotButtons(bool reset = false)
    {
        ResetTotalBetAttributes();

        for (int i = 0; i < numberSlots.Count; i++)
        {
            numberSlots[i].slotBtn.transform.GetChild(1).GetComponent<Text>().text = "";

            if (reset)
            {
                previousCoins[i] = 0;
            }

            previousInvoke = true;
        }

        currentSessionSlotsUsed.Clear();

        previousButtonBorder.SetActive(false);
    }

    /// <summary>
    /// Builds one amount per slot in list order, with 0 for an empty slot, so slots of "", "50", ""
    /// send [0, 50, 0]. The list is sent whether or not anything was bet.
    /// </summary>
    private void OnSetNumberPoint(bool betOkayBtnTapped)
    {
        List<int> data = new List<int>();
        int total = 0;

        for (int i = 0; i < numberSlots.Count; i++)
        {
            string amount = numberSlots[i].slotBtn.transform.GetChild(1).GetComponent<Text>().text;

            if (!string.IsNullOrEmpty(amount))
            {
                data.Add(int.Parse(amount));
                // data[i] is the value just added, as one value is appended per slot.
                total += data[i];
            }
            else
            {
                data.Add(0);
            }
        }

        // A nonzero bet marks the round as placed and locks coin and slot buttons; the
        // confirmation shows only for the OK button.
        if (total > 0)
        {
            betPlaced = true;

            if (betOkayBtnTapped)
            {
                amusementText.text = "Bet Comformation\nYour bet has been placed!";

                StartCoroutine(ChangeAmusementText());
            }

            EnableDisableCoinButtons(false);
            EnableDisableSlotButtons(false);
        }

        if (total == 0)
        {
            amusementText.text = "No Bets Placed!";

            StartCoroutine(ChangeAmusementText());
        }

        StartCoroutine(_NetworkManager.instance.SetNumberPoint(data));
    }

    /// <summary>
    /// Each call restores the default one second after its own start, even if a newer message is
    /// showing.
    /// </summary>
    private IEnumerator ChangeAmusementText()
    {
        yield return new WaitForSeconds(1f);
        amusementText.text = MinMaxAmusementBetText;
    }

    /// <summary>
    /// Assigns the clip and starts playback only when the source is idle.
    /// </summary>
    private void PlayAudio(int index)
    {
        audioSource.clip = audioClips[index];

        if (!audioSource.isPlaying)
        {
            audioSource.Play();
        }
    }

    /// <summary>
    /// True when the spinner number equals any number bet this round, e.g. bets on 3 and 7 with
    /// spinner "7"; false with no slot clicked or no entries. spinner_number must parse as an
    /// integer.
    /// </summary>
    private bool PlayerHasWon()
    {
        bool hasWon = false;

        if (currentSelectedSlot == -1)
        {
            return hasWon;
        }

        if (currentSessionSlotsUsed.Count <= 0)
        {
            return hasWon;
        }

        for (int i = 0; i < currentSessionSlotsUsed.Count; i++)
        {

            if (int.Parse(_NetworkManager.instance._SpinnerNumberResponse.spinner_number) == currentSessionSlotsUsed[i].slotNumber)
            {
                hasWon = true;

                break;
            }
        }

        return hasWon;
    }

    private void EnableDisableSlotButtons(bool flag)
    {
        for (int i = 0; i < numberSlots.Count; i++)
        {
            numberSlots[i].slotBtn.interactable = flag;
        }
    }

    private void EnableDisableCoinButtons(bool flag)
    {
        for (int i = 0; i < coinButtons.Count; i++)
        {
            coinButtons[i].coinBtn.interactable = flag;
        }
    }

    /// <summary>
    /// Both calls also hide the Repeat border.
    /// </summary>
    private void EnableDisableBettingButtons(bool flag)
    {
        preiousButton.interactable = flag;
        betOkButton.interactable = flag;
        resetBtn.interactable = flag;
        doubleBtn.interactable = flag;

        previousButtonBorder.SetActive(false);
    }
    #endregion

    #region HELPER METHODS
    /// <summary>
    /// Reopens every button and clears the table while keeping the replay record, then asks for the
    /// balance and resets spin settings and round flags. Repeat is shown and OK hidden,
    /// previousInvoke false allows one replay, and no coin stays chosen.
    /// </summary>
    private void StartFresh()
    {
        EnableDisableBettingButtons(true);
        EnableDisableCoinButtons(true);
        EnableDisableSlotButtons(true);
        ResetTotalBetAttributes();
        OnClick_ResetSlotButtons();

        StartCoroutine(_NetworkManager.instance.GetUserBalance());

        AudioListener.volume = 1;

        currentSpinTime = spinTime;
        speedIncrementFactor = defaultSpeedIncrementFactor;
        betPlaced = false;
        currentSessionSlotsUsed = new List<CurrentSessionSlots>();

        selectSpinnerNoAtRandomDueToStartTime = false;

        preiousButton.gameObject.SetActive(true);
        previousButtonBorder.SetActive(false);
        preiousButton.interactable = true;
        betOkButton.gameObject.SetActive(false);
        previousInvoke = false;

        for (int i = 0; i < previousCoins.Length; i++)
        {
            if (previousCoins[i] > 0)
            {
                preiousButton.gameObject.SetActive(true);
                preiousButton.interactable = true;
            }
        }

        currentSelectedCoin = -1;
    }

    /// <summary>
    /// Shifts the rolling history. Dropping index 0 moves the first multiplier to 9; the new number
    /// goes in at 9, pushing that multiplier to 10, where it is removed, and the new multiplier is
    /// appended at 19. The count stays 20, newest number at 9 and newest multiplier at 19.
    /// </summary>
    private void LoadHistory()
    {
        // update history colection

        historyResponse.RemoveAt(0);

        historyResponse.Insert(9, _NetworkManager.instance._SpinnerNumberResponse.spinner_number);

        Debug.Log(_NetworkManager.instance._SpinnerNumberResponse.spinner_number);

        // center_image_name "7" records 2x, "8" records 4x, any other value 1x.
        if (_NetworkManager.instance._SpinnerNumberResponse.center_image_name.Equals("7"))
        {
            historyResponse.RemoveAt(10);
            historyResponse.Insert(19, "2x");
        }
        else if (_NetworkManager.instance._SpinnerNumberResponse.center_image_name.Equals("8"))
        {
            historyResponse.RemoveAt(10);
            historyResponse.Insert(19, "4x");
        }
        else
        {
            historyResponse.RemoveAt(10);
            historyResponse.Insert(19, "1x");
        }

        // spinnerHostoryText needs as many entries as historyResponse.
        for (int i = 0; i < historyResponse.Count; i++)
        {
            spinnerHostoryText[i].text = historyResponse[i];

        }
    }

    /// <summary>
    /// Places a one-button box at the centre of the first Canvas found.
    /// </summary>
    private void SpawnDialogueBox(string title, string message)
    {
        GameObject dBox = Instantiate(dialogueBox);
        dBox.transform.parent = FindObjectOfType<Canvas>().transform;
        dBox.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
        dBox.GetComponent<DialogueBox>().title.text = title;
        dBox.GetComponent<DialogueBox>().message.text = message;
    }

    /// <summary>
    /// Each number is 36 degrees on from the last, i.e. (180 + 36n) mod 360: 0 gives 180, 4 gives
    /// 324, 5 wraps to 0 and 9 gives 144. Any number outside 0 to 9 returns -1.
    /// </summary>
    public float _GetTargetAngle(int _n)
    {
        float _targetAngle = -1;

        if (_n == 0)
        {
            _targetAngle = 180;
        }
        else if (_n == 1)
        {
            _targetAngle = 216;
        }
        else if (_n == 2)
        {
            _targetAngle = 252;
        }
        else if (_n == 3)
        {
            _targetAngle = 288;
        }
        else if (_n == 4)
        {
            _targetAngle = 324;
        }
        else if (_n == 5)
        {
            _targetAngle = 0;
        }
        else if (_n == 6)
        {
            _targetAngle = 36;
        }
        else if (_n == 7)
        {
            _targetAngle = 72;
        }
        else if (_n == 8)
        {
            _targetAngle = 108;
        }
        else if (_n == 9)
        {
            _targetAngle = 144;
        }

        return _targetAngle;
    }

    #endregion
}
