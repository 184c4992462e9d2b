/*
 * Pop-up that collects a short uppercase string from letter keys or from calls to EnterLetter,
 * BackSpace and Submit, mirroring it into a text field after every change. Initialize must run
 * before use: it clears the string and stores the owner and a callback. Submit hands a non-empty
 * string to the callback and hides the pop-up, and hiding passes exclusive menu control back to
 * ControllerID.Any.
 */
using UnityEngine;
using UnityEngine.UI;

public class GenericTextEntryPopUp : PopUpMenu {
    /// <summary>
    /// Length cap checked in EnterLetter; letters beyond it are dropped without notice.
    /// </summary>
    const int MAX_CHARS = 12;
    ControllerID ownerPlayer = ControllerID.Any;
    public Text titleText;
    public Text enteredStringDisplay;
    /// <summary>
    /// Null until Initialize sets it empty; Update, EnterLetter, BackSpace and Submit all read its
    /// Length, so Initialize has to come first.
    /// </summary>
    private string enteredString;
    private System.Action<string> callback;

    public void Initialize(ControllerID ownerPlayer, System.Action<string> callback)
    {
        enteredString = string.Empty;
        UpdateDisplayEntry();

        this.ownerPlayer = ownerPlayer;
        this.callback = callback;
    }

    public override void OnHide()
    {
        // Releases exclusive control to any controller before running the base hide logic.
        Singleton<MenuSystem>.instance.SetExclusiveControl(ControllerID.Any);
        base.OnHide();
    }

    private void UpdateDisplayEntry()
    {
        enteredStringDisplay.text = enteredString;
    }

    public override void BackButtonPressed()
    {
        base.BackButtonPressed();
    }

    public void EnterLetter(string letter)
    {
        // Example: with 12 characters already entered, pressing A leaves the string and display
        // unchanged.
        if (enteredString.Length < MAX_CHARS)
        {
            enteredString += letter;
            UpdateDisplayEntry();
        }
    }

    protected override void Update()
    {
        base.Update();

        // A to Z, then Delete and Backspace, are checked in one else-if chain, so at most one key
        // is handled per frame even if several go down together, and letters are always uppercase.
        if (Input.GetKeyDown(KeyCode.A))
        {
            EnterLetter("A");
        } else if (Input.GetKeyDown(KeyCode.B))
        {
            EnterLetter("B");
        }
        else if(Input.GetKeyDown(KeyCode.C))
        {
            EnterLetter("C");
        }
        else if(Input.GetKeyDown(KeyCode.D))
        {
            EnterLetter("D");
        }
        else if(Input.GetKeyDown(KeyCode.E))
        {
            EnterLetter("E");
        }
        else if(Input.GetKeyDown(KeyCode.F))
        {
            EnterLetter("F");
        }
        else if(Input.GetKeyDown(KeyCode.G))
        {
            EnterLetter("G");
        }
        else if(Input.GetKeyDown(KeyCode.H))
        {
            EnterLetter("H");
        }
        else if(Input.GetKeyDown(KeyCode.I))
        {
            EnterLetter("I");
        }
        else if(Input.GetKeyDown(KeyCode.J))
        {
            EnterLetter("J");
        }
        else if(Input.GetKeyDown(KeyCode.K))
        {
            EnterLetter("K");
        }
        else if(Input.GetKeyDown(KeyCode.L))
        {
            EnterLetter("L");
        }
        else if(Input.GetKeyDown(KeyCode.M))
        {
            EnterLetter("M");
        }
        else if(Input.GetKeyDown(KeyCode.N))
        {
            EnterLetter("N");
        }
        else if(Input.GetKeyDown(KeyCode.O))
        {
            EnterLetter("O");
        }
        else if(Input.GetKeyDown(KeyCode.P))
        {
            EnterLetter("P");
        }
        else if(Input.GetKeyDown(KeyCode.Q))
        {
            EnterLetter("Q");
        }
        else if(Input.GetKeyDown(KeyCode.R))
        {
            EnterLetter("R");
        }
        else if(Input.GetKeyDown(KeyCode.S))
        {
            EnterLetter("S");
        }
        else if(Input.GetKeyDown(KeyCode.T))
        {
            EnterLetter("T");
        }
        else if(Input.GetKeyDown(KeyCode.U))
        {
            EnterLetter("U");
        }
        else if(Input.GetKeyDown(KeyCode.V))
        {
            EnterLetter("V");
        }
        else if(Input.GetKeyDown(KeyCode.W))
        {
            EnterLetter("W");
        }
        else if(Input.GetKeyDown(KeyCode.X))
        {
            EnterLetter("X");
        }
        else if(Input.GetKeyDown(KeyCode.Y))
        {
            EnterLetter("Y");
        }
        else if(Input.GetKeyDown(KeyCode.Z))
        {
            EnterLetter("Z");
        }
        else if(Input.GetKeyDown(KeyCode.Delete))
        {
            BackSpace();
        }
        else if(Input.GetKeyDown(KeyCode.Backspace))
        {
            BackSpace();
        }
    }

    public void BackSpace()
    {
        // Does nothing on an empty string; otherwise drops the last character, e.g. "ABC" becomes
        // "AB".
        if(enteredString.Length > 0)
        {
            enteredString = enteredString.Substring(0, enteredString.Length - 1);
            UpdateDisplayEntry();
        }
    }

    public void Submit()
    {
        // Empty entries are ignored, so the callback never receives an empty string and the pop-up
        // stays open.
        if (enteredString.Length > 0)
        {
            callback.Invoke(enteredString);
            HideMenu();
        }
    }
}
