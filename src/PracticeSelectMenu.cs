/*
 * Horizontal carousel for picking a practice round of GameController's current level. One frame
 * after Start it builds ten scroll items, links their navigation to each other and to the first
 * menu button, and places the first two. It then scrolls one step at a time to
 * MenuSystem.lastPracticeLevel with a short move time. Only after that does it subscribe to
 * selection changes, so that selecting an item scrolls the carousel to it. listPosition holds the
 * centred index that every scroll reads and updates, and ScrollListTo animates neighbouring items
 * through MoveLevelMenuItem, all timed by the shared moveTime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PracticeSelectMenu : FullScreenMenu
{
    public GameObject scrollListContentPrefab;
    public GameObject scrollListContentEmptyPrefab;
    public RectTransform scrollContentParent;
    public RectTransform leftItemPosition;
    public RectTransform centerItemPosition;
    public RectTransform rightItemPosition;
    public List<RoundSelectScrollItem> scrollListItems;

    /// <summary>
    /// Slide-out targets beyond the left and right slots, computed in InitializeOnStart.
    /// </summary>
    Vector3 offscreenLeftItemPosition;
    Vector3 offscreenRightItemPosition;
    /// <summary>
    /// Index of the centred item. It starts at 0, matching item 0 being placed in the centre slot.
    /// </summary>
    int listPosition;
    Vector3 bigScale = Vector3.one;
    Vector3 medScale = .9f * Vector3.one;
    Vector3 smallScale = .8f * Vector3.one;
    /// <summary>
    /// Duration in seconds of each item move. InitializeOnStart drops it to 0.05 while restoring
    /// the last position, then sets it back.
    /// </summary>
    float moveTime = .15f;

    /// <summary>
    /// Stores the round so the carousel and default selection return to it next time, then starts
    /// the round through GameController.
    /// </summary>
    public void SelectLevel(int level)
    {
        Singleton<MenuSystem>.instance.lastPracticeLevel = level;

        Singleton<GameController>.instance.SelectLevelForPractice(level);
    }

    protected override void Start()
    {
        base.Start();
        StartCoroutine(InitializeOnStart());
    }

    public void ScrollLeft()
    {
        StartCoroutine(ScrollListTo(listPosition - 1));
    }

    public void ScrollRight()
    {
        StartCoroutine(ScrollListTo(listPosition + 1));
    }

    /// <summary>
    /// Uses the last practiced round when it is above 0 and inside the list. Otherwise it uses the
    /// first item, which also covers a last round of 0, and falls back to the base choice when
    /// there is no usable item.
    /// </summary>
    public override UnityEngine.UI.Selectable GetSelectedButton()
    {
        if (Singleton<MenuSystem>.instance.lastPracticeLevel > 0 && scrollListItems.Count > Singleton<MenuSystem>.instance.lastPracticeLevel && scrollListItems[Singleton<MenuSystem>.instance.lastPracticeLevel] != null)
        {
            return (scrollListItems[Singleton<MenuSystem>.instance.lastPracticeLevel].selectButton);
        }
        else if (scrollListItems.Count > 0 && scrollListItems[0] != null)
        {
            return (scrollListItems[0].selectButton);
        }

        return base.GetSelectedButton();
    }

    IEnumerator InitializeOnStart()
    {
        yield return null;

        scrollListItems = new List<RoundSelectScrollItem>();

        //as our item i moves off screen to the left we lerp it to a point one and a half spacings beyond the left position
        offscreenLeftItemPosition = leftItemPosition.transform.localPosition + (1.5f * (leftItemPosition.transform.localPosition - centerItemPosition.transform.localPosition));
        //as our item i moves off screen to the right we lerp it to a point one and a half spacings beyond the right position
        offscreenRightItemPosition = rightItemPosition.transform.localPosition + (1.5f * (rightItemPosition.transform.localPosition - centerItemPosition.transform.localPosition));

        // Offscreen example: with the left slot at x -300 and the centre at 0, the left point is
        // -300 + 1.5 × -300 = -750. Each of the ten items starts at the offscreen right point.
        for (int i = 0; i < 10; i++)
        {
            GameObject newListContent = Instantiate(scrollListContentPrefab);
            // worldPositionStays false keeps the prefab's local layout under the scroll parent.
            newListContent.transform.SetParent(scrollContentParent, false);
            newListContent.transform.SetAsLastSibling();
            newListContent.transform.localPosition = offscreenRightItemPosition;
            RoundSelectScrollItem scrollItem = newListContent.GetComponent<RoundSelectScrollItem>();
            scrollListItems.Add(scrollItem);

            //add it to the navigation for the overall menu buttons
            var navButton = scrollItem.selectButton.navigation;
            // Navigation is a struct, so each change is made on a copy and written back. Every
            // item's down points at the first menu button.
            navButton.selectOnDown = menuButtons[0];
            
            //for all items except for the first, we set their left option as the one before them
            if (i > 0)
            {
                // Links this item and the previous one both ways, so left and right walk the list
                // in order.
                navButton.selectOnLeft = scrollListItems[i - 1].selectButton;
                var navPrevButton = scrollListItems[i - 1].selectButton.navigation;
                navPrevButton.selectOnRight = scrollItem.selectButton;
                scrollListItems[i - 1].selectButton.navigation = navPrevButton;
            }

            //apply the new navigation info
            scrollItem.selectButton.navigation = navButton;
            
            // Item i becomes round i of the current level.
            scrollItem.Initialize(Singleton<GameController>.instance.currentLevel, i, this);
        }

        //now we have the navigation set, we add the top of the scroll list to the bottom of the other menu buttons
        var oldnav = menuButtons[0].navigation;
        // Up from the first menu button goes to the centred item, and ScrollListTo keeps this
        // pointing at listPosition.
        oldnav.selectOnUp = scrollListItems[0].selectButton;
        menuButtons[0].navigation = oldnav;

        // Only items 0 and 1 are placed; the rest stay at the offscreen right point until a scroll
        // brings them in.
        scrollListItems[0].transform.localPosition = centerItemPosition.localPosition;
        scrollListItems[1].transform.localPosition = rightItemPosition.localPosition;
        scrollListItems[1].transform.localScale = medScale;

        //scroll fast to previous position!
        moveTime = .05f;
        // Steps one place per pass and waits for each move. For a last round of 3 it scrolls
        // 0→1→2→3, three moves of about 0.05 s each.
        while (listPosition != Singleton<MenuSystem>.instance.lastPracticeLevel)
        {
            int nextPos = listPosition + ((listPosition < Singleton<MenuSystem>.instance.lastPracticeLevel) ? 1 : -1);
            yield return StartCoroutine(ScrollListTo(nextPos));
        }
        moveTime = .15f;

        // Subscribed after the restore, so selection changes during it start no scrolls.
        Singleton<MenuSystem>.instance.menuSystemInputModule.SelectedGameObjectChangedDelegate += NewGameObjectSelectedHandler;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        //In case we are destroyed before the MenuSystem
        if (Singleton<MenuSystem>.instance != null && Singleton<MenuSystem>.instance.menuSystemInputModule != null)
        {
            Singleton<MenuSystem>.instance.menuSystemInputModule.SelectedGameObjectChangedDelegate -= NewGameObjectSelectedHandler;
        }
    }


    void NewGameObjectSelectedHandler(GameObject newSelectedGO)
    {
        if (!hasControl)
        {
            return;
        }

        // The item is looked up on the selected object's parent, so a select button must be a
        // direct child of its item. Selections outside the list, such as the menu buttons, are
        // ignored.
        RoundSelectScrollItem selectItem = newSelectedGO.transform.parent.GetComponent<RoundSelectScrollItem>();

        if (selectItem != null && scrollListItems.Contains(selectItem))
        {
            // Jumps straight to the item's index. The move animations assume a step of one place,
            // as when left or right navigation reaches a neighbour.
            StartCoroutine(ScrollListTo(scrollListItems.IndexOf(selectItem)));
        }

    }

    IEnumerator ScrollListTo(int newListPosition)
    {
        // Indexes outside the list, or equal to listPosition, do nothing.
        if (newListPosition < scrollListItems.Count && newListPosition >= 0)
        {
            //scroll to the right
            if (newListPosition > listPosition)
            {
                listPosition = newListPosition;
                
                //rebase the top navigation on the new list position
                var oldnav = menuButtons[0].navigation;
                oldnav.selectOnUp = scrollListItems[listPosition].selectButton;
                menuButtons[0].navigation = oldnav;

                // Scrolling right: the item two back leaves the left slot for offscreen left, and
                // the old centre moves to the left slot. The next item enters the right slot from
                // offscreen, and the new centre comes in from the right slot.
                if (listPosition - 2 >= 0)
                {
                    StartCoroutine(MoveLevelMenuItem(scrollListItems[listPosition - 2].gameObject, leftItemPosition.localPosition, offscreenLeftItemPosition, medScale, smallScale));
                }

                if (listPosition - 1 >= 0)
                {
                    StartCoroutine(MoveLevelMenuItem(scrollListItems[listPosition - 1].gameObject, centerItemPosition.localPosition, leftItemPosition.localPosition, bigScale, medScale));
                }

                if (listPosition + 1 < scrollListItems.Count)
                {
                    StartCoroutine(MoveLevelMenuItem(scrollListItems[listPosition + 1].gameObject, offscreenRightItemPosition, rightItemPosition.localPosition, smallScale, medScale));
                }

                // The side moves run alongside with the same moveTime. Only the centre move is
                // waited on, so a caller yielding on this coroutine resumes when the step ends.
                yield return StartCoroutine(MoveLevelMenuItem(scrollListItems[listPosition].gameObject, rightItemPosition.localPosition, centerItemPosition.localPosition, medScale, bigScale));
            }
            //scroll to the left
            else if (newListPosition < listPosition)
            {
                listPosition = newListPosition;
                
                //rebase the top navigation on the new list position
                var oldnav = menuButtons[0].navigation;
                oldnav.selectOnUp = scrollListItems[listPosition].selectButton;
                menuButtons[0].navigation = oldnav;

                // Mirror of the right scroll: the previous item enters the left slot from
                // offscreen, the old centre moves to the right slot, and the item two ahead leaves
                // for offscreen right.
                if (listPosition - 1 >= 0)
                {
                    StartCoroutine(MoveLevelMenuItem(scrollListItems[listPosition - 1].gameObject, offscreenLeftItemPosition, leftItemPosition.localPosition, smallScale, medScale));
                }

                if (listPosition + 1 < scrollListItems.Count)
                {
                    StartCoroutine(MoveLevelMenuItem(scrollListItems[listPosition + 1].gameObject, centerItemPosition.localPosition, rightItemPosition.localPosition, bigScale, medScale));
                }

                if (listPosition + 2 < scrollListItems.Count)
                {
                    StartCoroutine(MoveLevelMenuItem(scrollListItems[listPosition + 2].gameObject, rightItemPosition.localPosition, offscreenRightItemPosition, medScale, smallScale));
                }

                yield return StartCoroutine(MoveLevelMenuItem(scrollListItems[listPosition].gameObject, leftItemPosition.localPosition, centerItemPosition.localPosition, medScale, bigScale));
            }
            
        }
    }

    /// <summary>
    /// Lerps position and scale over moveTime, advancing the timer by MenuSystem.uiDeltaTime each
    /// frame.
    /// </summary>
    protected IEnumerator MoveLevelMenuItem(GameObject item, Vector3 startPos, Vector3 endPos, Vector3 startScale, Vector3 endScale)
    {
        float moveTimer = 0f;

        while (moveTimer < moveTime)
        {
            // Percent is taken before the timer advances, so the first frame shows the start
            // values. With moveTime 0.15 and 1/60 s frames, the loop runs about nine frames.
            float percent = moveTimer / moveTime;
            item.transform.localPosition = Vector3.Lerp(startPos, endPos, percent);
            item.transform.localScale = Vector3.Lerp(startScale, endScale, percent);
            yield return null;
            moveTimer += Singleton<MenuSystem>.instance.uiDeltaTime;
        }

        // The loop ends before percent reaches 1, so the exact end values are set here.
        item.transform.localPosition = endPos;
        item.transform.localScale = endScale;

        yield return null;

        yield break;
    }
}
