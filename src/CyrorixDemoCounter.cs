/*
 * On-screen countdown whose coroutine runs in three phases. It first waits timeToShowInfo seconds
 * and then raises the animator's "active" flag. It keeps the flag up until infoShowTime more
 * seconds pass, unless ShowHide was used, and then counts to zero and calls the callback. Every
 * phase updates the clock and fill circle each frame. Stop clears countDownEnabled, which ends the
 * loop within a frame without calling the callback. The end of the coroutine hides the counter and
 * clears running, so only one run happens at a time.
 */
using PELVIREX;
using UnityEngine;
using UnityEngine.UI;

public class CyrorixDemoCounter : MonoBehaviour
{
    public Image circleImg;
    public GameObject counterGo;
    public Animator animator;
    public Text clockTxt;

    public bool countDownEnabled = false;

    public float timeToShowInfo = 2;
    public float infoShowTime = 10;

    private float counter;
    private float fullTime;
    private VoidMethod Timeout;
    private bool running;
    private bool wasHidden;

    public void Run(float time, VoidMethod callback)
    {
        if (!running)
        {
            wasHidden = false;
            running = true;
            counterGo.SetActive(true);
            counter = time;
            fullTime = time;
            Timeout = callback;
            circleImg.fillAmount = 1;
            countDownEnabled = true;
            StartCoroutine(CountDownCo());
        }
    }

    private System.Collections.IEnumerator CountDownCo()
    {
        bool loop = true;
        while (loop && countDownEnabled)
        {
            yield return null;
            CountDown();
            // Elapsed time is fullTime - counter.
            if(fullTime - counter > timeToShowInfo)
            {
                loop = false;
                animator.SetBool("active", true);
            }
        }

        loop = true;
        // Skipped once the user toggled the panel, leaving their choice in place.
        while (loop && countDownEnabled && !wasHidden)
        {
            yield return null;
            CountDown();
            if (fullTime - counter > timeToShowInfo + infoShowTime)
            {
                loop = false;
                animator.SetBool("active", false);
            }
        }

        loop = true;
        while (loop && countDownEnabled)
        {
            yield return null;
            CountDown();
            if (counter <= 0)
            {
                Timeout();
                loop = false;
            }
        }

        counterGo.SetActive(false);
        running = false;
    }

    public void ShowHide()
    {
        wasHidden = true;
        animator.SetBool("active", !animator.GetBool("active"));
    }

    private void CountDown()
    {
        counter -= Time.deltaTime;
        // Rounds up, so 65.3 seconds left shows "01:06".
        int seconds = Mathf.CeilToInt(counter);
        int minutes = seconds / 60;
        seconds = seconds - minutes * 60;
        clockTxt.text = string.Format("{0}:{1}", minutes.ToString("00"), seconds.ToString("00"));
        // Fraction of time remaining, from 1 down to 0.
        circleImg.fillAmount = counter / fullTime;
    }

    public void Stop()
    {
        if (running)
        {
            countDownEnabled = false;
            animator.SetBool("active", false);
        }
    }


}
