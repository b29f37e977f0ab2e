/*
 * Animates a fill-image progress bar to full and then loads the named scene asynchronously. Start
 * launches LoadAsynchronously, which raises the bar by 0.025 about every 0.01 seconds. It then
 * calls the async FillProgressBar and waits on the shared isCompleted flag before calling
 * SceneManager.LoadSceneAsync. The scene load begins only after the bar is full, and the load's
 * own progress is never shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class AsyncLevelLoader : MonoBehaviour
{
    public Image loadingbarFG;
    public string sceneToLoad;

    public TMP_Text loadingText;
    bool isCompleted;
    public int delay = 50;

    // Start is called before the first frame update
    public void Start()
    {
        StartCoroutine(LoadAsynchronously(sceneToLoad));
    }

    async void FillProgressBar()
    {
        while (loadingbarFG.fillAmount < 1.0f)
        {
            await Task.Delay(1);
            loadingText.text = "Loading...." + Convert.ToInt32(loadingbarFG.fillAmount * 100).ToString() + "%";
            // Image clamps fillAmount to 0..1. From 0, forty steps of 0.025 reach 1.0, though
            // float rounding may need one more step to pass the < 1.0 test.
            loadingbarFG.fillAmount += 0.025f;
            isCompleted = false;
        }
        isCompleted = true;
    }

    IEnumerator LoadAsynchronously(string sceneToLoad)
    {
        while (loadingbarFG.fillAmount < 1.0f)
        {
            yield return new WaitForSeconds(.01f);
            loadingText.text = "Loading...." + Convert.ToInt32(loadingbarFG.fillAmount * 100).ToString() + "%";
            loadingbarFG.fillAmount += 0.025f;
            isCompleted = false;
        }
        isCompleted = true;
        // The bar is already full here, so the loop inside exits at once and just sets isCompleted
        // to true again.
        FillProgressBar();
        yield return new WaitUntil(() => isCompleted);
        var operation = SceneManager.LoadSceneAsync(sceneToLoad);
        while (!operation.isDone)
        {
            yield return null;
        }
    }
}
