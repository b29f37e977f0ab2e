/*
 * Fills a progress bar from its current fillAmount to full in 0.025 steps about 25 ms apart, then
 * loads sceneToLoad asynchronously. Start runs the coroutine, which fires the async
 * FillProgressBar and checks the shared isCompleted flag each frame until the bar is full.
 * sceneToLoad must be set before Start runs, as GameSelection does right after activating this
 * object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
public class Loading : MonoBehaviour
{
    public Image loadingbarFG;
    public string sceneToLoad;

    public TMP_Text loadingText;
    bool isCompleted;

    // Start is called before the first frame update
    public void Start()
    {
        StartCoroutine(LoadAsynchronously(sceneToLoad));
    }

    async void FillProgressBar()
    {
        while (loadingbarFG.fillAmount < 1.0f)
        {
            // From an empty bar, 40 steps of at least 25 ms take about one second or more.
            await Task.Delay(25);
            // The text shows the value before the step, so it starts at 0% and ends at 97 or 98%;
            // the loop stops at 1.0 before ever writing 100%.
            loadingText.text = "Loading " + Convert.ToInt32(loadingbarFG.fillAmount * 100).ToString() + "%";
            loadingbarFG.fillAmount += 0.025f;
            isCompleted = false;
        }
        isCompleted = true;
    }

    IEnumerator LoadAsynchronously(string sceneToLoad)
    {
        FillProgressBar();
        yield return new WaitUntil(() => isCompleted);
        var operation = SceneManager.LoadSceneAsync(sceneToLoad);

        while (!operation.isDone)
        {
            yield return null;
        }
    }
}
