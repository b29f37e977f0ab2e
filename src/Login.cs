using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Login screen: sends the typed username and password; a refusal shows in a DialogueBox.
/// </summary>
public class Login : MonoBehaviour
{
    public static Login Instance;

    public TMP_InputField usernameIF;
    public TMP_InputField passwordIF;
    public Button loginBtn;
    public GameObject dialogueBox;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        loginBtn.onClick.AddListener(() =>
        {
            OnClick_LoginBtn();
        });
    }

    private void OnClick_LoginBtn()
    {
        if (string.IsNullOrEmpty(usernameIF.text) || string.IsNullOrEmpty(passwordIF.text))
        {
            SpawnDialogueBox("Empty Fields", "One or some fields were empty", false);
            return;
        }

        // Disabled until the reply comes, to stop double submits.
        loginBtn.interactable = false;
        StartCoroutine(_NetworkManager.instance.LoginRequest(usernameIF.text, passwordIF.text));
    }

    public void OnPostLogin()
    {
        LoginResponse response = _NetworkManager.instance._LoginResponse;
        if (response.success)
        {
            StartCoroutine(OpenGameSelection());
        }
        else
        {
            SpawnDialogueBox("Login Failed", response.message, response.message == "Already Logged in");
        }
    }

    /// <summary>
    /// The lobby reads the balance in its Start, so it is fetched first.
    /// </summary>
    private IEnumerator OpenGameSelection()
    {
        yield return _NetworkManager.instance.GetUserBalance();
        SceneManager.LoadScene("GameSelection");
    }

    /// <summary>
    /// Back to the logged-out state; every DialogueBox calls it when it opens.
    /// </summary>
    public void ForceLogout()
    {
        loginBtn.interactable = true;
    }

    private void SpawnDialogueBox(string title, string message, bool forceLogout)
    {
        GameObject dBox = Instantiate(dialogueBox, FindObjectOfType<Canvas>().transform);
        dBox.GetComponent<DialogueBox>().SetProperties(title, message, forceLogout);
    }
}
