using System.Collections;
using UnityEngine;

namespace Ixmelix.PrizeSpinner.Controller
{
    /// <summary>
    /// Turns the wheel to the round's number when the countdown reaches 0, shows the last win, has a win paid
    /// and opens the next round. Sits beside FunTargetTimer.
    /// </summary>
    public class PrizeSpinnerController : MonoBehaviour
    {
        private FunTargetTimer funTargetTimer;

        private void Awake()
        {
            funTargetTimer = GetComponent<FunTargetTimer>();
        }

        public void SpinWheelToPrize()
        {
            StartCoroutine(SpinWheel());
        }

        private IEnumerator SpinWheel()
        {
            _NetworkManager network = _NetworkManager.instance;
            yield return new WaitUntil(() => !string.IsNullOrEmpty(network._SpinnerNumberResponse.spinner_number));

            int number = int.Parse(network._SpinnerNumberResponse.spinner_number);
            funTargetTimer.spinWheel = true;
            funTargetTimer.PlaySpinnerStartSound();

            // Three whole turns, then the wheel stops on the number.
            float startAngle = funTargetTimer.greenWheel.localEulerAngles.z;
            float targetAngle = funTargetTimer._GetTargetAngle(number);
            for (float t = 0; t < funTargetTimer.spinTime; t += Time.deltaTime)
            {
                // GetLocalTime clears spinWheel when the app comes back from a pause mid-spin: the spin is dropped.
                if (!funTargetTimer.spinWheel)
                {
                    yield break;
                }
                funTargetTimer.greenWheel.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(startAngle, targetAngle + 3 * 360, t / funTargetTimer.spinTime));
                yield return null;
            }
            funTargetTimer.greenWheel.localEulerAngles = new Vector3(0, 0, targetAngle);
            funTargetTimer.spinWheel = false;

            funTargetTimer.lastWinImage.sprite = funTargetTimer.lastWinImages[number];
            if (funTargetTimer.PlayerWon)
            {
                StartCoroutine(network.UpdatePoints(network._SpinnerNumberResponse.game_id));
            }
            funTargetTimer.StartFreshAndClearAll();
        }
    }
}
