/*
 * Drives an in-game HUD with three parts: a circular progress meter that can slide off-screen, a
 * countdown timer with text, radial fill and beeps in its last ten seconds, and a score panel that
 * shows a randomly picked god animation with an audio reaction chosen by score. InitializeGods
 * must run before MoveScoreGodIn, which must run before MoveScoreGodOut, because the latter two
 * share the active animation it selects. Circle positions are captured one frame after Start, so
 * calling ToggleCircle before then uses zero vectors. The circle and score sequences advance with
 * the MenuSystem's uiDeltaTime, while the timer pulse uses Time.deltaTime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InGameUI : MonoBehaviour {

    /// <summary>
    /// Scores up to 40 inclusive get a bad reaction, 41 to 70 a meh reaction, and anything above 70
    /// a good one.
    /// </summary>
    private const int badReactionThreshold = 40;
    private const int mehReactionThreshold = 70;
    public RectTransform cicrcleContainer;
    public Image circleRadial;
    public Image timerRadial;
    public Text timerText;
    public RectTransform scoreGodParent;
    public SoundEnum[] drumRolls;
    public SoundEnum[] goodReactions;
    public SoundEnum[] mehReactions;
    public SoundEnum[] badReactions;

    private Vector3 circleInPos;
    private Vector3 circleOutPos;
    private List<GodAnimationPrefab> godAnimations;
    private GodAnimationPrefab activeGodAnimation;
    /// <summary>
    /// Holds the last whole second seen, so each second change beeps at most once. It starts at 0,
    /// so a first call that rounds up to 0 plays no beep.
    /// </summary>
    private int lastBoopedTime;

    protected virtual void Start()
    {
        StartCoroutine(FixPositionAtStart());
    }

    private IEnumerator FixPositionAtStart()
    {
        // Reads the anchored position only after one frame. The out position keeps that x and sets
        // y to -200.
        yield return null;
        circleInPos = cicrcleContainer.anchoredPosition;
        circleOutPos = circleInPos;
        circleOutPos.y = -200;
    }

    public virtual void SetCircleProgress(float progress)
    {
        circleRadial.fillAmount = progress;
    }

    public virtual void UpdateTimer(float totalTime, float timeLeft)
    {
        // For example, 87.34 shows as "87.3" and 120.6 as "121".
        if (timeLeft <= 99)
            timerText.text = timeLeft.ToString("#0.0");
        else
            timerText.text = timeLeft.ToString("#00");


        // Rounds up, so 5.01 gives 6 and plays Beep1, 5.0 gives 5 and plays Beep2, and 0.0 gives 0
        // and plays Beep3. Seconds above 10 only update lastBoopedTime.
        int curTime = Mathf.CeilToInt(timeLeft);
        if(curTime != lastBoopedTime)
        {
            if(curTime == 0)
            {
                AudioController.instance.PlaySound(SoundEnum.Beep3, transform.position, AudioGroupEnum.SoundEffects, 0.5f);
                StartCoroutine(PulseTimerText(1.0f));
            }
            else if(curTime > 0 && curTime <= 5)
            {
                AudioController.instance.PlaySound(SoundEnum.Beep2, transform.position, AudioGroupEnum.SoundEffects, 0.5f);
                StartCoroutine(PulseTimerText(1.5f));
            }
            else if(curTime <= 10)
            {
                AudioController.instance.PlaySound(SoundEnum.Beep1, transform.position, AudioGroupEnum.SoundEffects, 0.5f);
                StartCoroutine(PulseTimerText(1.2f));
            }
            lastBoopedTime = curTime;
        }

        // The fill grows from 0 to 1 as time runs out.
        timerRadial.fillAmount = 1 - (timeLeft / totalTime);
    }

    private IEnumerator PulseTimerText(float amount = 1.5f)
    {
        Color atStart = timerText.color;

        float scaleTime = 0.5f;
        float timer = 0;

        // The text starts enlarged and red, then shrinks back to normal size over 0.5 seconds.
        timerText.transform.localScale = amount*Vector3.one;
        timerText.color = Color.red;

        while (timer < scaleTime)
        {
            timer += Time.deltaTime;
            yield return null;
            timerText.transform.localScale = Vector3.Lerp(amount*Vector3.one, Vector3.one, (timer / scaleTime));
        }

        timerText.transform.localScale = Vector3.one;
        timerText.color = atStart;
    }

    public virtual void ToggleCircle(bool isIn)
    {
        if (isIn)
            cicrcleContainer.anchoredPosition = circleInPos;
        else
            StartCoroutine( moveCircleOut() );
    }

    private IEnumerator moveCircleOut()
    {
        float moveOutTime = 0.3f;
        float timer = 0;

        // Lerp clamps the fraction at 1, and the assignment after the loop sets the exact out
        // position.
        while (timer <= moveOutTime)
        {
            timer += Singleton<MenuSystem>.instance.uiDeltaTime;
            cicrcleContainer.anchoredPosition = Vector3.Lerp(circleInPos, circleOutPos, timer / moveOutTime);
            yield return null;
        }

        cicrcleContainer.anchoredPosition = circleOutPos;
    }

    /// <summary>
    /// Destroys any previous instances first. Each prefab is parented with worldPositionStays false
    /// so it keeps its local layout, and stays hidden until it is picked.
    /// </summary>
    public virtual void InitializeGods(List<GameObject> godAnimatorPrefabs)
    {
        if(godAnimations != null)
        {
            for(int i = godAnimations.Count - 1; i >= 0; i--)
            {
                Destroy(godAnimations[i].gameObject);
            }
            godAnimations.Clear();
        }

        godAnimations = new List<GodAnimationPrefab>();

        foreach(GameObject prefab in godAnimatorPrefabs)
        {
            GameObject go = Instantiate(prefab);
            go.transform.SetParent(scoreGodParent, false);
            godAnimations.Add(go.GetComponent<GodAnimationPrefab>());
            go.gameObject.SetActive(false);
        }
    }

    public IEnumerator MoveScoreGodIn(int score)
    {
        // Picks from every instance, so the list must be non-empty.
        activeGodAnimation = godAnimations[Random.Range(0, godAnimations.Count)];
        activeGodAnimation.gameObject.SetActive(true);
        activeGodAnimation.SetScore(score);
        activeGodAnimation.MoveIn();

        float moveInTime = 0.35f;
        float timer = 0;

        AudioController.instance.PlaySound(drumRolls, Vector3.zero, AudioGroupEnum.UI);

        // Waits 0.35 seconds for the move-in before the reaction sound, then another 0.5 seconds.
        while (timer <= moveInTime)
        {
            timer += Singleton<MenuSystem>.instance.uiDeltaTime;
            yield return null;
        }

        float reactionTime = 0.5f;
        timer = 0;

        if (score <= badReactionThreshold)
        {
            AudioController.instance.PlaySound(badReactions, Vector3.zero, AudioGroupEnum.UI);
        }
        else if(score <= mehReactionThreshold)
        {
            AudioController.instance.PlaySound(mehReactions, Vector3.zero, AudioGroupEnum.UI);
        }
        else
        {
            AudioController.instance.PlaySound(goodReactions, Vector3.zero, AudioGroupEnum.UI);
        }

        while (timer <= reactionTime)
        {
            timer += Singleton<MenuSystem>.instance.uiDeltaTime;
            yield return null;
        }
    }

    public IEnumerator MoveScoreGodOut()
    {
        float moveOutTime = 1.35f;
        float timer = 0;

        // Acts on the animation selected by the last MoveScoreGodIn, and hides it after 1.35
        // seconds.
        activeGodAnimation.MoveOut();

        while (timer <= moveOutTime)
        {
            timer += Singleton<MenuSystem>.instance.uiDeltaTime;
            yield return null;
        }

        activeGodAnimation.gameObject.SetActive(false);
    }

    public virtual void SetScale(float scale)
    {
        Vector3 scaleVec = scale * Vector3.one;
        // Scales x and y of each direct child, leaving depth at 1.
        scaleVec.z = 1;

        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).localScale = scaleVec;
        }
    }

    public virtual void MakeDummy()
    {
        // Collects the children into a list first, then destroys them, leaving a blank
        // placeholder.
        List<GameObject> toDestroy = new List<GameObject>();
        foreach (Transform child in transform)
        {
            toDestroy.Add(child.gameObject);
        }

        toDestroy.ForEach(child => Destroy(child));
    }
}
