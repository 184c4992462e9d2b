/*
 * Drives one player's slot in a multiplayer join list, switching it between a join prompt, a
 * 12-character name entry and an added state, and reporting results back to the owning
 * MegaMultiplayerMenu. The menu calls the Set/Return mode methods to change state. Update reads
 * the slot's own input device each frame, but only during name entry. Each letter is edited by
 * cycling through space and A–Z, and the cursor moves across the name dinkers and finally onto a
 * checkmark. Confirming on the checkmark passes the padded name to PlayerNameEntered, while back
 * during entry calls PlayerNameCancelled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using InControl;

public class MegaMultiplayerListItem : MonoBehaviour
{
    private const bool TEST_FAST = false;
    public Text generalText;
    public Image controllerImage;
    public Text controllerNumberText;

    public Sprite keyboardSpriteRef;
    public Sprite controllerSpriteRef;

    public RectTransform nameDinkerParent;
    public List<NameDinkerGroup> nameDinkers;
    public Image checkMark;
    public MegaMultiplayerMenu parentMenu;

    /// <summary>
    /// Index of the selected name dinker, from 0 to 11; it also marks the dinker the cursor returns
    /// to when moving left off the checkmark.
    /// </summary>
    private int dinkerPosition;
    /// <summary>
    /// The menu reads these flags to decide which slots own a controller during its scrub and
    /// whether start is allowed.
    /// </summary>
    public bool enteringName { get; protected set; }
    public bool attracting { get; protected set; }
    public bool added { get; protected set; }
    /// <summary>
    /// Index i holds the letter shown by nameDinkers[i], and spaces mark unused slots; the mode
    /// methods set it to at least 12 characters.
    /// </summary>
    private string enteredName = " ";

    /// <summary>
    /// True when the cursor sits on the checkmark instead of a letter; up and down change nothing
    /// in that state.
    /// </summary>
    private bool checkmarkSelected;

    public ControllerID playerControllerID { get; protected set; }

    /// <summary>
    /// Gates stick-driven movement: it is false after a stick move until repeatTimer drops below
    /// zero or the stick returns near centre. D-pad and button presses ignore it.
    /// </summary>
    private bool inputClean = true;

    private float repeatTimer;
    /// <summary>
    /// When a stick direction is held, the first move fires at once, the second after initDelay
    /// (0.45 s) and the rest every repeatDelay (0.1 s), so moves land at about 0, 0.45, 0.55 and
    /// 0.65 s.
    /// </summary>
    private float initDelay = 0.45f;
    private float repeatDelay = 0.1f;
    /// <summary>
    /// Set once a held direction has fired and cleared only when the stick is centred, which makes
    /// the next push wait initDelay again.
    /// </summary>
    private bool inputRepeating;

    /// <summary>
    /// When set, the next Update returns without reading input, so a press from the frame that
    /// opened name entry is not also read as a name edit or confirm.
    /// </summary>
    private bool needTowaitAFram;
    public void SetToRemoved()
    {
        this.enteringName = false;
        this.added = false;
        this.attracting = false;
        // Black means neither selected nor confirmed; SetToAddedMode uses grey, and the checkmark
        // cursor uses green or red.
        this.checkMark.color = Color.black;

        AudioController.instance.PlaySound(SoundEnum.UICancel, Vector3.zero, AudioGroupEnum.UI, 1f, false);
    }

    public void SetToAddedMode()
    {
        this.added = true;
        this.enteringName = false;
        this.attracting = false;
        this.checkmarkSelected = false;
        this.checkMark.color = Color.grey;
        AudioController.instance.PlaySound(SoundEnum.TwoToneSelect, Vector3.zero, AudioGroupEnum.UI, 1f, false);
    }

    public void SetToAttractMode()
    {

        this.generalText.gameObject.SetActive(true);
        this.generalText.text = "Press 'A/Enter' to join";
        this.controllerImage.gameObject.SetActive(false);
        this.nameDinkerParent.gameObject.SetActive(false);
        this.added = false;
        this.attracting = true;
    }

    /// <summary>
    /// Rebuilds an already registered player's slot when the menu opens, showing the stored name
    /// letter by letter in the added state rather than in name entry.
    /// </summary>
    public void SetToMenuReturnMode(ControllerID playerControllerID, int controllerNumber, string playerName)
    {
        this.generalText.gameObject.SetActive(false);
        this.controllerImage.gameObject.SetActive(true);
        this.nameDinkerParent.gameObject.SetActive(true);

        if (playerControllerID == ControllerID.KB)
        {
            this.controllerImage.sprite = keyboardSpriteRef;
            this.controllerNumberText.text = string.Empty;
        }
        else
        {
            this.controllerImage.sprite = controllerSpriteRef;
            this.controllerNumberText.text = controllerNumber.ToString();
        }
        // PadRight(12) gives at least 12 characters so the loop can index one per dinker; for
        // example "BOB" becomes "BOB" plus nine spaces. The loop assumes nameDinkers has no more
        // entries than the padded name has characters.
        this.enteredName = playerName.PadRight(12);
        for (int i = 0; i < this.nameDinkers.Count; i++)
        {
            this.nameDinkers[i].SetLetter(this.enteredName[i].ToString());
            this.nameDinkers[i].DeselectDinker();
        }

        this.added = true;
        this.attracting = false;
        this.enteringName = false;
        this.needTowaitAFram = false;
        this.checkmarkSelected = false;
        this.dinkerPosition = 0;
        this.playerControllerID = playerControllerID;

        this.inputClean = false;

        this.checkMark.color = Color.grey;

        
    }


    /// <summary>
    /// Starts name entry for a newly detected controller, with a blank name and the cursor on the
    /// first dinker.
    /// </summary>
    public void SetToAddMode(ControllerID playerControllerID, int controllerNumber)
    {
        this.generalText.gameObject.SetActive(false);
        this.controllerImage.gameObject.SetActive(true);
        this.nameDinkerParent.gameObject.SetActive(true);

        if (playerControllerID == ControllerID.KB)
        {
            this.controllerImage.sprite = keyboardSpriteRef;
            this.controllerNumberText.text = string.Empty;
        }
        else
        {
            this.controllerImage.sprite = controllerSpriteRef;
            this.controllerNumberText.text = controllerNumber.ToString();
        }
        this.enteredName = "            ";
        this.enteringName = true;
        this.needTowaitAFram = true;
        this.checkmarkSelected = false;

        this.added = false;
        this.attracting = false;


        // Starts at 1 because dinker 0 is selected and given its letter separately just below.
        for (int i = 1; i < this.nameDinkers.Count; i++)
        {
            this.nameDinkers[i].DeselectDinker();
            this.nameDinkers[i].SetLetter(" ");
        }
        dinkerPosition = 0;
        this.nameDinkers[dinkerPosition].SelectDinker();
        this.nameDinkers[dinkerPosition].SetLetter(enteredName[dinkerPosition].ToString());

        this.playerControllerID = playerControllerID;
        this.inputClean = false;

        AudioController.instance.PlaySound(SoundEnum.TwoToneSelect, Vector3.zero, AudioGroupEnum.UI, 1f, false);
    }

    /// <summary>
    /// Reopens name entry for an added player while keeping the current name; the cursor goes back
    /// to dinker 0 and the checkmark is no longer selected.
    /// </summary>
    public void ReturnToAddMode()
    {
        this.enteringName = true;
        this.needTowaitAFram = true;
        this.checkmarkSelected = false;

        this.added = false;
        this.attracting = false;

        dinkerPosition = 0;
        this.nameDinkers[dinkerPosition].SelectDinker();
        this.nameDinkers[dinkerPosition].SetLetter(enteredName[dinkerPosition].ToString());



        this.inputClean = false;
        AudioController.instance.PlaySound(SoundEnum.UICancel, Vector3.zero, AudioGroupEnum.UI, 1f, false);

    }
    /// <summary>
    /// Does nothing outside name entry, and nothing in the first frame after entry opens. Stick
    /// input becomes up/down/left/right using the repeat timing. Back, confirm and the four
    /// directions are then handled in that order within the same frame, and each direction also
    /// accepts D-pad presses and keyboard buttons.
    /// </summary>
    public void Update()
    {
       


        if (!this.enteringName)
            return;

        if (needTowaitAFram)
        {
            needTowaitAFram = false;
            return;
        }


        InputDevice inputDevice = GetInput();
        if (inputDevice == null)
            return;

        // The repeat countdown only runs while movement is blocked; once it drops below zero, the
        // held stick can fire again in this same frame.
        if (!inputClean)
        {
            repeatTimer -= Time.deltaTime;
            if(repeatTimer < 0)
            {
                inputClean = true;
            }
        }

        bool up = false;
        bool down = false;
        bool left = false;
        bool right = false;
        KeyboardDeviceInput keyboardInput = null;

        // Keyboard devices report their directions through rightStick and other devices through
        // LeftStick; both branches use the same thresholds and timing.
        if (inputDevice.GetType() == typeof(KeyboardDeviceInput))
        {
            keyboardInput = inputDevice as KeyboardDeviceInput;


            if (!inputClean)
            {
                // A squared magnitude under 0.04 means a deflection under 0.2, which counts as
                // released. Repetition resets, and the rest of this frame's input, buttons
                // included, is skipped.
                if (keyboardInput.rightStick.sqrMagnitude < 0.04f)
                {
                    inputRepeating = false;
                    inputClean = true;
                    return;
                }
            }


            // Each axis must pass 0.25 to count, so a diagonal such as (0.3, 0.3) fires both up
            // and right in one frame.
            up = keyboardInput.rightStick.y > 0.25f && inputClean;
            down = keyboardInput.rightStick.y < -0.25f && inputClean;
            right = keyboardInput.rightStick.x > 0.25f && inputClean;
            left = keyboardInput.rightStick.x < -0.25f && inputClean;

            if (up || down || right || left)
            {
                if (!inputRepeating)
                {

                    this.inputRepeating = true;
                    repeatTimer = this.initDelay;

                }
                else
                {
                    repeatTimer = repeatDelay;
                }

                this.inputClean = false;

            }

        }
        else
        {

            if (!inputClean)
            {
                if (inputDevice.LeftStick.Vector.sqrMagnitude < 0.04f)
                {
                    inputRepeating = false;
                    inputClean = true;
                    return;
                }
            }

            up = inputDevice.LeftStick.Y> 0.25f && inputClean;
            down = inputDevice.LeftStick.Y < -0.25f && inputClean;
            right = inputDevice.LeftStick.X > 0.25f && inputClean;
            left = inputDevice.LeftStick.X < -0.25f && inputClean;

            if (up || down || right || left)
            {
                if (!inputRepeating)
                {

                    this.inputRepeating = true;
                    repeatTimer = this.initDelay;

                }
                else
                {
                    repeatTimer = repeatDelay;
                }

                this.inputClean = false;


            }

        }

        // Back during entry removes this slot through the menu, which also hides it.
        if (inputDevice.Action2.WasPressed || keyboardInput != null && (keyboardInput.BButtonDown || keyboardInput.BackButtonDown))
        {
            this.parentMenu.PlayerNameCancelled(this);
            AudioController.instance.PlaySound(SoundEnum.MenuSelectionClick, Vector3.zero, AudioGroupEnum.UI, 1f, false);
        }


        //action button
        if (inputDevice.Action1.WasPressed || keyboardInput != null && (keyboardInput.AButtonDown || keyboardInput.StartButtonDown))
        {
            Debug.Log("Handle action!");
            AudioController.instance.PlaySound(SoundEnum.MenuSelectionClick, Vector3.zero, AudioGroupEnum.UI, 1f, false);

            // On the checkmark, confirm submits only when the name has a non-space character;
            // otherwise the press just plays the click.
            if(checkmarkSelected)
            {
                if(CheckEnteredString())
                {
                    Debug.Log("Submit player name");
                    this.parentMenu.PlayerNameEntered(this,this.enteredName);
                }
            }
            else
            {

                Debug.Log("advacne dinker");

                // A blank first letter blocks advancing, so a name never begins with a space.
                if (dinkerPosition == 0 && enteredName[dinkerPosition] == ' ')
                    return;

                this.nameDinkers[dinkerPosition].DeselectDinker();

                // A blank letter or the last slot (11) ends the name: the cursor jumps to the
                // checkmark, which turns green if the name has content and red if not. For
                // example, with "AB" and the cursor on slot 2 (a space), the cursor goes to the
                // checkmark instead of slot 3.
                if(enteredName[dinkerPosition] == ' ' || dinkerPosition == 11)
                {
                    checkmarkSelected = true;
                    if (CheckEnteredString())
                    {
                        this.checkMark.color = Color.green;
                    }
                    else
                    {
                        this.checkMark.color = Color.red;
                    }
                }
                else
                {
                    dinkerPosition++;
                    this.nameDinkers[dinkerPosition].SelectDinker();
                }
            }
        }

        if (up || inputDevice.DPadUp.WasPressed || keyboardInput != null && keyboardInput.UpButtonDown)
        {

            Debug.Log("updink");
            AudioController.instance.PlaySound(SoundEnum.MenuSelectionClickSmall, Vector3.zero, AudioGroupEnum.UI, 1f, false);
            if (!checkmarkSelected)
            {

                // Strings are immutable, so the one character at the cursor is replaced through a
                // StringBuilder and the dinker is redrawn from the result.
                StringBuilder sb = new StringBuilder(this.enteredName);
                sb[dinkerPosition] = GetNextLetter(this.enteredName[dinkerPosition].ToString())[0];
                this.enteredName = sb.ToString();
                this.nameDinkers[dinkerPosition].SetLetter(enteredName[dinkerPosition].ToString());
            }
        }

        if (down || inputDevice.DPadDown.WasPressed || keyboardInput != null && keyboardInput.DownButtonDown)
        {

            AudioController.instance.PlaySound(SoundEnum.MenuSelectionClickSmall, Vector3.zero, AudioGroupEnum.UI, 1f, false);
            if (!checkmarkSelected)
            {

                StringBuilder sb = new StringBuilder(this.enteredName);
                sb[dinkerPosition] = GetPrevLetter(this.enteredName[dinkerPosition].ToString())[0];
                this.enteredName = sb.ToString();
                this.nameDinkers[dinkerPosition].SetLetter(enteredName[dinkerPosition].ToString());
            }
        }

        if (left || inputDevice.DPadLeft.WasPressed || keyboardInput != null && keyboardInput.LeftButtonDown)
        {

            AudioController.instance.PlaySound(SoundEnum.MenuSelectionClickSmall, Vector3.zero, AudioGroupEnum.UI, 1f, false);
            // From the checkmark, left returns to the dinker the cursor came from without changing
            // dinkerPosition; otherwise it moves one dinker left. Nothing happens at position 0.
            if (dinkerPosition > 0)
            {
                if (checkmarkSelected)
                {
                    checkmarkSelected = false;
                    this.checkMark.color = Color.black;
                }
                else
                {
                    this.nameDinkers[dinkerPosition].DeselectDinker();
                    dinkerPosition--;
                }
                this.nameDinkers[dinkerPosition].SelectDinker();
            }


        }

        if (right || inputDevice.DPadRight.WasPressed || keyboardInput != null && keyboardInput.RightButtonDown)
        {
            // Right follows the same advance rules as confirming on a letter, including the block
            // on a blank first letter, and this return also skips the click sound.
            if (dinkerPosition == 0 && enteredName[dinkerPosition] == ' ')
                return;

            AudioController.instance.PlaySound(SoundEnum.MenuSelectionClickSmall, Vector3.zero, AudioGroupEnum.UI, 1f, false);

            this.nameDinkers[dinkerPosition].DeselectDinker();

            if (enteredName[dinkerPosition] == ' ' || dinkerPosition == 11)
            {
                checkmarkSelected = true;
                if (CheckEnteredString())
                {
                    this.checkMark.color = Color.green;
                }
                else
                {
                    this.checkMark.color = Color.red;
                }
            }
            else
            {
                dinkerPosition++;
                this.nameDinkers[dinkerPosition].SelectDinker();
            }
           
        }
    }

    /// <summary>
    /// Looks up the device paired with this slot's controller ID; a null result makes Update skip
    /// the frame.
    /// </summary>
    protected virtual InputDevice GetInput()
    {
        InputDevice inputDevice;
        if (playerControllerID == ControllerID.Any)
            inputDevice = ControllerInputManager.instance.GetInputInstance(ControllerID.Any);
        else
            inputDevice = ControllerInputManager.instance.GetInputInstance(playerControllerID);
        return inputDevice;
    }

    /// <summary>
    /// Cycles forward through space, A to Z and back to space, so "C" gives "D" and "Z" gives " ";
    /// any other character is simply incremented.
    /// </summary>
    public string GetNextLetter(string letter)
    {
        if (letter == "Z")
            return " ";
        else if (letter == " ")
            return "A";
        else
        {
            char first = letter[0];
            first++;
            return first.ToString();
        }
    }
    /// <summary>
    /// Runs the reverse of GetNextLetter, so "A" gives " " and " " gives "Z".
    /// </summary>
    public string GetPrevLetter(string letter)
    {
        if (letter == "A")
            return " ";
        else if (letter == " ")
            return "Z";
        else
        {
            char first = letter[0];
            first--;
            return first.ToString();
        }
    }

    /// <summary>
    /// Returns true when enteredName has any non-space character, so "  A" is true and twelve
    /// spaces is false.
    /// </summary>
    public bool CheckEnteredString()
    {
        for (int i = 0; i < enteredName.Length; i++)
            if (enteredName[i] != ' ')
                return true;

        return false;
    }

   
}
