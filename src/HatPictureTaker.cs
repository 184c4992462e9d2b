/*
 * Each P press saves a screenshot named after hats[listPos-1], then loads the next HatID's prefab
 * under testHat for the following press to capture.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class HatPictureTaker : MonoBehaviour
{
    List<HatID> hats;
    public Transform testHat;
    public GameObject hatPo;
    /// <summary>
    /// Index of the next hat to load; the screenshot uses the previous index.
    /// </summary>
    int listPos = 1;
    GameObject hatgo;
    void Start()
    {
        hats = new List<HatID>((HatID[])System.Enum.GetValues(typeof(HatID)));
        hatPo.gameObject.SetActive(false);
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.P))
        {
            StartCoroutine(TakePhotos());
        }
    }

    IEnumerator TakePhotos()
    {
        yield return null;
        Application.CaptureScreenshot(hats[listPos-1].ToString() + ".png");
        // Past the last hat, only the screenshot is taken.
        if(listPos >= hats.Count)
            yield break;

        HatID hat = hats[listPos];
        listPos++;
        yield return null;

        if(hatgo != null)
            Destroy(hatgo);

        yield return null;

        hatgo = Instantiate(Resources.Load("Hat/MF_character_man01_prop_" + hat.ToString()), testHat) as GameObject;
        Hat hatscirpt = hatgo.GetComponent<Hat>();
        // The prefab's Hat component gives its placement on testHat.
        hatgo.transform.localPosition = hatscirpt.localPosition;
        hatgo.transform.localRotation = Quaternion.Euler(hatscirpt.localRotation);
        hatgo.transform.localScale = hatscirpt.localScale;

    }
}
