/*
 * Shows a floating movement hint for one player and removes it once that player moves. Initialize
 * must run first: it picks keyboard or controller visuals, stores the controller and camera, and
 * sets the name label. Update then turns the hint toward the stored camera every frame and polls
 * the player's stick through CheckAndRemove. The first non-zero stick value starts a one-second
 * fade, after which the whole GameObject is destroyed. The destroying flag stops polling once the
 * fade has begun.
 */
using InControl;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CharacterMovementTutorial : MonoBehaviour {
    public Image controlImage;
    public Text characterName;

    public Sprite controllerLeftImage;
    public Sprite controllerRightImage;

    public GameObject keyboardCotnrolGroup;
    public Image keyboardGroupBG;
    public Text upText;
    public Text downText;
    public Text leftText;
    public Text rightText;

    public Image upImage;
    public Image downImage;
    public Image leftImage;
    public Image rightImage;

    private Transform cameraPosition;
    /// <summary>
    /// Keeps the controller exactly as passed in. An Any controller that is shown as keyboard is
    /// still polled as Any.
    /// </summary>
    private ControllerID playerControls;
    private bool isLeft;
    /// <summary>
    /// Set when stick input triggers the fade, so Update stops calling CheckAndRemove and the fade
    /// is not started again.
    /// </summary>
    private bool destroying;
    /// <summary>
    /// Chooses which set of graphics DoFadeOutAndDestroy fades: the key group or the single
    /// controller image.
    /// </summary>
    private bool isKeyboard;

	public void Initialize (bool isLeft, ControllerID controllerID, string characterName, Transform cameraPosition) {
        playerControls = controllerID;
        this.isLeft = isLeft;
        this.cameraPosition = cameraPosition;

        // An Any controller counts as keyboard only for display, and only when the shared Any
        // input is a KeyboardDeviceInput. Only the local variable changes; playerControls keeps
        // Any.
        if (controllerID == ControllerID.Any) {
            if (Singleton<ControllerInputManager>.instance.GetInputInstance(ControllerID.Any) is KeyboardDeviceInput) {
                controllerID = ControllerID.KB;
            }
        }

        if (controllerID == ControllerID.KB) {
            controlImage.gameObject.SetActive(false);
            keyboardCotnrolGroup.SetActive(true);
            isKeyboard = true;
            // Each of the four directions follows the same rule. If the bound key is the matching
            // arrow key, that arrow's image is shown. Otherwise the key's enum name is shown in
            // capitals, for example W becomes "W" and Keypad8 becomes "KEYPAD8". isLeft decides
            // whether the Left_Group or Right_Group bindings are read.
            if (isLeft) {
                var temp = Singleton<OptionsModel>.instance.keyBindings[OptionsModel.BoundKeys.Left_Group_Move_Down];
                if (temp == KeyCode.DownArrow) {
                    downImage.gameObject.SetActive(true);
                } else {
                    downText.gameObject.SetActive(true);
                    downText.text = temp.ToString().ToUpper();
                }
                temp = Singleton<OptionsModel>.instance.keyBindings[OptionsModel.BoundKeys.Left_Group_Move_Up];
                if (temp == KeyCode.UpArrow) {
                    upImage.gameObject.SetActive(true);
                } else {
                    upText.gameObject.SetActive(true);
                    upText.text = temp.ToString().ToUpper();
                }
                temp = Singleton<OptionsModel>.instance.keyBindings[OptionsModel.BoundKeys.Left_Group_Move_Left];
                if (temp == KeyCode.LeftArrow) {
                    leftImage.gameObject.SetActive(true);
                } else {
                    leftText.gameObject.SetActive(true);
                    leftText.text = temp.ToString().ToUpper();
                }
                temp = Singleton<OptionsModel>.instance.keyBindings[OptionsModel.BoundKeys.Left_Group_Move_Right];
                if (temp == KeyCode.RightArrow) {
                    rightImage.gameObject.SetActive(true);
                } else {
                    rightText.gameObject.SetActive(true);
                    rightText.text = temp.ToString().ToUpper();
                }
            } else {
                var temp = Singleton<OptionsModel>.instance.keyBindings[OptionsModel.BoundKeys.Right_Group_Move_Down];
                if (temp == KeyCode.DownArrow) {
                    downImage.gameObject.SetActive(true);
                } else {
                    downText.gameObject.SetActive(true);
                    downText.text = temp.ToString().ToUpper();
                }
                temp = Singleton<OptionsModel>.instance.keyBindings[OptionsModel.BoundKeys.Right_Group_Move_Up];
                if (temp == KeyCode.UpArrow) {
                    upImage.gameObject.SetActive(true);
                } else {
                    upText.gameObject.SetActive(true);
                    upText.text = temp.ToString().ToUpper();
                }
                temp = Singleton<OptionsModel>.instance.keyBindings[OptionsModel.BoundKeys.Right_Group_Move_Left];
                if (temp == KeyCode.LeftArrow) {
                    leftImage.gameObject.SetActive(true);
                } else {
                    leftText.gameObject.SetActive(true);
                    leftText.text = temp.ToString().ToUpper();
                }
                temp = Singleton<OptionsModel>.instance.keyBindings[OptionsModel.BoundKeys.Right_Group_Move_Right];
                if (temp == KeyCode.RightArrow) {
                    rightImage.gameObject.SetActive(true);
                } else {
                    rightText.gameObject.SetActive(true);
                    rightText.text = temp.ToString().ToUpper();
                }
            }
            
        } else {
            controlImage.gameObject.SetActive(true);
            keyboardCotnrolGroup.SetActive(false);
            // Controllers show a single sprite chosen by side.
            controlImage.sprite = isLeft ? controllerLeftImage : controllerRightImage;
        }
        
        // With only one registered player, the name label is set to empty.
        this.characterName.text = Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount() > 1 ? characterName : string.Empty;
    }


    /// <summary>
    /// Stops at once while no input instance exists for this controller. Any non-zero vector on
    /// this player's stick starts removal, with no dead zone.
    /// </summary>
    private void CheckAndRemove() {
        var inputInstance = Singleton<ControllerInputManager>.instance.GetInputInstance(playerControls);
        if (inputInstance != null) { 
            // Uses an exact type check, so only a plain KeyboardDeviceInput is read through its
            // leftStick and rightStick fields. Every other input type is read through LeftStick
            // and RightStick. isLeft selects which stick.
            var input = isLeft ? inputInstance.GetType() != typeof(KeyboardDeviceInput) ? inputInstance.LeftStick.Value : (inputInstance as KeyboardDeviceInput).leftStick
                    : inputInstance.GetType() != typeof(KeyboardDeviceInput) ? inputInstance.RightStick.Value : (inputInstance as KeyboardDeviceInput).rightStick;
            if (input.sqrMagnitude > 0) {
                destroying = true;
                FadeOutAndDestroy();
            }
        }
    }

    public void FadeOutAndDestroy()
    {
        StartCoroutine(DoFadeOutAndDestroy());
    }

    /// <summary>
    /// Runs for one second. Alpha is set to the remaining fraction of time rather than scaled from
    /// the starting alpha, so 0.25 s elapsed gives alpha 0.75. The last frame can push it slightly
    /// below zero. The 0.75 s child fades are started from this same component, so they end before
    /// Destroy removes the object.
    /// </summary>
    private IEnumerator DoFadeOutAndDestroy() {
        float time = 1f;
        float timer = time;
        if (isKeyboard) {
            var spriteColor = keyboardGroupBG.color;
            var textColor = characterName.color;
            // Only elements that Initialize activated are faded. Hidden text or arrow images are
            // left alone.
            if (upText.gameObject.activeInHierarchy) {
                StartCoroutine(FadeText(upText));
            }
            if (downText.gameObject.activeInHierarchy) {
                StartCoroutine(FadeText(downText));
            }
            if (leftText.gameObject.activeInHierarchy) {
                StartCoroutine(FadeText(leftText));
            }
            if (rightText.gameObject.activeInHierarchy) {
                StartCoroutine(FadeText(rightText));
            }
            if (upImage.gameObject.activeInHierarchy) {
                StartCoroutine(FadeImage(upImage));
            }
            if (downImage.gameObject.activeInHierarchy) {
                StartCoroutine(FadeImage(downImage));
            }
            if (leftImage.gameObject.activeInHierarchy) {
                StartCoroutine(FadeImage(leftImage));
            }
            if (rightImage.gameObject.activeInHierarchy) {
                StartCoroutine(FadeImage(rightImage));
            }
            while (timer > 0) { 
                yield return null;
                timer -= Time.deltaTime;
                var percent = timer / time;
                spriteColor.a = percent;
                keyboardGroupBG.color = spriteColor;

                textColor.a = percent;
                characterName.color = textColor;
            }
        } else {
            var spriteColor = controlImage.color;
            var textColor = characterName.color;
            while (timer > 0) {
                yield return null;
                timer -= Time.deltaTime;
                var percent = timer / time;
                spriteColor.a = percent;
                controlImage.color = spriteColor;

                textColor.a = percent;
                characterName.color = textColor;
            }
        }
        
        Destroy(gameObject);
    }

    /// <summary>
    /// Linear 0.75 s fade of one image, driven one frame at a time by Time.deltaTime.
    /// </summary>
    private IEnumerator FadeImage(Image image) {
        float time = 0.75f;
        float timer = time;
        var imageColor = image.color;
        while (timer > 0) {
            yield return null;
            timer -= Time.deltaTime;
            var percent = timer / time;
            imageColor.a = percent;
            image.color = imageColor;
        }
    }

    /// <summary>
    /// Same 0.75 s linear fade as FadeImage, applied to a text colour.
    /// </summary>
    private IEnumerator FadeText(Text text) {
        var textColor = text.color;
        float time = 0.75f;
        float timer = time;
        while (timer > 0) {
            yield return null;
            timer -= Time.deltaTime;
            var percent = timer / time;
            textColor.a = percent;
            text.color = textColor;
        }
    }

    private void Update() {
        // Does nothing until Initialize has supplied a camera.
        if (cameraPosition == null) {
            return;
        }
        if (!destroying) {
            CheckAndRemove();
        }
        // Points the forward axis along the camera-to-object direction, with world up kept as up.
        // The hint stays turned toward that camera wherever it moves.
        transform.rotation = Quaternion.LookRotation(transform.position - cameraPosition.gameObject.transform.position, Vector3.up);
    }
}
