/*
 * Ends the round on the lintel's first contact with a post or with terrain. Both pushing druids
 * lose their spring joint, their line and their rigidbody constraints, and their Pusher component
 * is disabled. The round controller is told to end the round one frame later.
 */
using UnityEngine;
using System.Collections;

public class FallingLintel : LentilScript {

	private bool hasCollided = false;

	public Pusher druid1;
	public Pusher druid2;


	protected override void OnCollisionEnter(Collision collision) {
		// The flag keeps further contacts from ending the round twice.
		if (hasCollided) {
			return;
		}

		if (collision.gameObject.tag == "Post" || collision.gameObject.tag == "Terrain" ) {
			hasCollided = true;
			EndRound();
		}
	}

	protected override void EndRound() {
		Destroy(druid1.gameObject.GetComponent<SpringJoint>());
		druid1.gameObject.GetComponent<LineRenderer>().enabled = false;
		druid1.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
		druid1.enabled = false;

		Destroy(druid2.gameObject.GetComponent<SpringJoint>());
		druid2.gameObject.GetComponent<LineRenderer>().enabled = false;
		druid2.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
		druid2.enabled = false;

		StartCoroutine(EndRoundSoon());
	}


	IEnumerator EndRoundSoon() {
		yield return null;
		ownerRoundInstance.ownerRoundController.ForceEndRound(this.gameObject);	
	}

}
