/*
 * Shows the players on one team, up to icons.Count of them, keyed by controller ID. Initialize
 * must run before the other methods, because it creates tracker and hides every icon.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MegaTeamSelectTeamGroup : MonoBehaviour
{
    public List<MegaTeamIconGroup> icons;
    private Dictionary<ControllerID, MegaTeamIconGroup> tracker;

    public int fullCount = 4;
    public int GetCurrentCount()
    {
        return tracker.Count;
    }

    public void Initialize()
    {
        foreach (MegaTeamIconGroup item in icons)
            item.gameObject.SetActive(false);

        tracker = new Dictionary<ControllerID, MegaTeamIconGroup>();
    }

    /// <summary>
    /// Uses the first hidden icon; when every icon is shown, it only logs, and the player is not
    /// tracked. Keyboard players get the keyboard sprite and no number.
    /// </summary>
    public void AddPlayer(ControllerID playerControllerID, int controllerNumber,string playerName)
    {

        MegaTeamIconGroup myIconGroup = null;

        foreach(MegaTeamIconGroup item in icons)
        {
            if(item.gameObject.activeInHierarchy == false)
            {
                myIconGroup = item;
                break;
            }
        }

        if(myIconGroup != null)
        {
            myIconGroup.gameObject.SetActive(true);

            if (playerControllerID == ControllerID.KB)
            {
                myIconGroup.myIcon.sprite = myIconGroup.keyboardRef;
                myIconGroup.controllerNumber.text = string.Empty;
            }
            else
            {
                myIconGroup.myIcon.sprite = myIconGroup.controllerRef;
                myIconGroup.controllerNumber.text = controllerNumber.ToString();
            }
            myIconGroup.nameText.text = playerName;
            tracker[playerControllerID] = myIconGroup;
        }
        else
        {
            Debug.Log("no eligible icons");
        }



    }


    /// <summary>
    /// Ignores unknown IDs; a known ID hides its icon so AddPlayer can reuse it.
    /// </summary>
    public void RemovePlayer(ControllerID playerControllerID)
    {
        if (tracker.ContainsKey(playerControllerID))
        {
            tracker[playerControllerID].gameObject.SetActive(false);
            tracker.Remove(playerControllerID);
        }
    }
}
