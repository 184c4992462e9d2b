/*
 * Shows one letter with up and down markers, and blinks its underline while selected.
 */
using UnityEngine.UI;
using System.Collections;
using UnityEngine;

public class NameDinkerGroup : MonoBehaviour
{
    public Image nameDinkerUp;
    public Image nameDinkerDown;
    public Text letter;
    public Text nameDinkerUnderline;

    public void SetLetter(string letter)
    {
        this.letter.text = letter;
    }

    public void SelectDinker()
    {
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(BlinkerDinker());
        }
    }

    /// <summary>
    /// Shows the underline for 0.5 s, hides it for 0.5 s, then starts itself again, so the blink
    /// runs until DeselectDinker stops all coroutines.
    /// </summary>
    IEnumerator BlinkerDinker()
    {
        nameDinkerUnderline.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.5f);

        nameDinkerUnderline.gameObject.SetActive(false);

        yield return new WaitForSeconds(0.5f);

        StartCoroutine(BlinkerDinker());
    }

    public void DeselectDinker()
    {
        StopAllCoroutines();
        nameDinkerUnderline.gameObject.SetActive(false);
    }
}
