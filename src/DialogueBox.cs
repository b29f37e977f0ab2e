/*
 * Popup with a title, a message and two buttons; SetProperties shows one button or the other
 * depending on forceLogout. Closing destroys the popup's object. If the message is exactly
 * "Already Logged in", or the force-logout button is used, it first asks _NetworkManager to
 * force-log-out the user named in Login's username field.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DialogueBox : MonoBehaviour
{
    public TMP_Text title;
    public TMP_Text message;
    public Button closeDialogueBtn;
    public Button forceLogoutButton;

    // Start is called before the first frame update
    private void Start()
    {
        closeDialogueBtn.onClick.AddListener(() =>
        {
            OnClick_CloseDialogueBtn();
        });
    }

    private void OnClick_CloseDialogueBtn()
    {
        // Exact, case-sensitive text match; any other message just closes the box.
        if (message.text == "Already Logged in")
        {
            print(Login.Instance);
            _NetworkManager.instance.OnForceLogout(Login.Instance.usernameIF.text);
        }
        Destroy(gameObject);
    }

    public void OnClickForceLogoutButton()
    {
        print(Login.Instance);
        _NetworkManager.instance.OnForceLogout(Login.Instance.usernameIF.text);
        Destroy(gameObject);
    }
    public void SetProperties(string title, string message, bool forceLogout)
    {
        this.title.text = title;
        this.message.text = message;
        print(forceLogout);
        forceLogoutButton.onClick.AddListener(OnClickForceLogoutButton);
        Login.Instance.ForceLogout();
        // Exactly one of the two buttons is visible: forceLogout true shows only the force-logout
        // button, false only the close button.
        closeDialogueBtn.gameObject.SetActive(!forceLogout);
        forceLogoutButton.gameObject.SetActive(forceLogout);
    }
}
