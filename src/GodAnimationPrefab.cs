/*
 * Shows a formatted score and plays enter or exit animator states whose names are built from
 * godName, e.g. "godRaEnter" for the default name.
 */
using UnityEngine;
using UnityEngine.UI;

public class GodAnimationPrefab : MonoBehaviour {

    public Animator animator;
    public Text scoreText;
    public Text nameText;
    public string godName = "Ra";
    
    public void SetScore(int score)
    {
        scoreText.text = ScaryWizardTome.GetScoreFromInt(score);
    }

    public void MoveIn()
    {
        animator.Play("god" + godName + "Enter");
    }

    public void MoveOut()
    {
        animator.Play("god" + godName + "Exit");
    }
}
