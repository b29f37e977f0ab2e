using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup with a title, a message and two buttons: leaveBtn, whose action the caller adds, and cancelBtn, which
/// closes the box.
/// </summary>
public class TwoButtonDialogueBox : MonoBehaviour
{
    public TMP_Text title;
    public TMP_Text message;
    public Button leaveBtn;
    public Button cancelBtn;

    private void Start()
    {
        cancelBtn.onClick.AddListener(() =>
        {
            Destroy(gameObject);
        });
    }
}
