/*
 * Drives a three-field form that changes either a password or a PIN through _NetworkManager,
 * chosen by isPassword. OnChangeValues runs on field changes: it copies the text into the cached
 * strings and enables the OK button only when all three are filled and the new and confirm values
 * match. OnClickChangePasswordButton checks those cached strings again and shows the server's
 * reply in messageText.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChangePassword : MonoBehaviour
{
    [SerializeField] private TMP_InputField passwordInput;
    [SerializeField] private TMP_InputField newPasswordInput;
    [SerializeField] private TMP_InputField confirmPasswordInput;
    [SerializeField] private Text messageText;
    /// <summary>
    /// Filled only by OnChangeValues. The click handler reads these, so it sees the text from the
    /// last change event, and they stay null until one has fired, which leads to the Empty Fields
    /// message.
    /// </summary>
    string password;
    string newPassword;
    string confirmPassword;

    public bool isPassword;

    [SerializeField] private Button okButton;
    public void OnChangeValues()
    {
        password = passwordInput.text;
        newPassword = newPasswordInput.text;
        confirmPassword = confirmPasswordInput.text;

        var allFilled = ((!string.IsNullOrEmpty(password)) && (!string.IsNullOrEmpty(newPassword)) && (!string.IsNullOrEmpty(confirmPassword)));
        // string.Equals is ordinal and case-sensitive, so "abc" against "ABC" leaves the button
        // disabled.
        var matches = newPassword.Equals(confirmPassword);
        okButton.interactable = allFilled && matches;
    }
    public void OnClickChangePasswordButton()
    {
        if ((!string.IsNullOrEmpty(password)) && (!string.IsNullOrEmpty(newPassword)) && (!string.IsNullOrEmpty(confirmPassword)))
        {
            if (newPassword.Equals(confirmPassword))
            {
                // The same three fields carry either password or PIN values, and this flag picks
                // the request sent.
                if (isPassword)
                {
                    

                    _NetworkManager.instance.OnChangePassword(password, newPassword, (success, response) =>
                    {
                        if (success)
                        {
                            messageText.text = response;
                        }
                        else
                        {
                            messageText.text = response;
                        }
                    });

                }
                else
                {
                    _NetworkManager.instance.OnChangePin(password, newPassword, (success, response) =>
                    {
                        if (success)
                        {
                            messageText.text = response;
                        }
                        else
                        {
                            // Only the PIN failure path adds a prefix; a reply "Invalid" shows as
                            // "Pin Request Failed Invalid".
                            messageText.text = "Pin Request Failed " + response;
                        }
                    });
                }

            }
            else
            {
                if (isPassword)
                {
                    GameSelection.Instance.SpawnDialogueBox(title: "Password Mismatch", message: "Make sure new and confirm password are same");
                }

            }
        }
        else
        {
            // GameSelection.SpawnDialogueBox shows only the message text, for 2.5 seconds; the
            // title is not displayed.
            GameSelection.Instance.SpawnDialogueBox(title: "Empty Fields", message: "One or some fields were empty");
        }
    }
}
