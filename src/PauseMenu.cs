/*
 * Pause screen whose back button unpauses the game through GameController. The button is ignored
 * until two frames have passed since Start, which the closeable flag tracks.
 */
using UnityEngine;
using System.Collections;

public class PauseMenu : FullScreenMenu
{
    bool closeable = false;

    protected override void Start()
    {
        base.Start();
        StartCoroutine(Init());
    }

    IEnumerator Init()
    {
        closeable = false;

        //two frames to prevent an accidental press resolving the pause menu
        yield return null;
        yield return null;

        closeable = true;

        yield break;
    }

    public override void BackButtonPressed()
    {
        if (!closeable)
        {
            return;
        }

        Debug.Log("Back button pressed");

        Singleton<GameController>.instance.UnpauseGame();
    }


}
