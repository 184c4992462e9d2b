/*
 * Declares an empty subclass of RoundController that adds nothing to it.
 */
using UnityEngine;
using InControl;

public class LevelEditorPlayer : RoundController
{
}
