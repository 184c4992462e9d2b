using UnityEngine;

// Draws the rope of the SpringJoint beside it with the LineRenderer beside it: from the joint's anchor to the connected body's anchor.
public class LineRenderHelper : MonoBehaviour
{
    public SpringJoint springJoint;
    public LineRenderer lineRenderer;

    private void Awake()
    {
        if (springJoint == null)
        {
            springJoint = GetComponent<SpringJoint>();
        }
        if (lineRenderer == null)
        {
            lineRenderer = GetComponent<LineRenderer>();
        }
    }

    private void LateUpdate()
    {
        if (springJoint == null || lineRenderer == null || springJoint.connectedBody == null)
        {
            return;
        }

        lineRenderer.positionCount = 2;
        lineRenderer.SetPosition(0, transform.TransformPoint(springJoint.anchor));
        lineRenderer.SetPosition(1, springJoint.connectedBody.transform.TransformPoint(springJoint.connectedAnchor));
    }
}
