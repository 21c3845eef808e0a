/*
 * Each frame, rotates this arrow toward a target's screen position; when the target is within 200
 * units, it places the arrow 180 units above the target instead, turned 90 degrees.
 */
using UnityEngine;

public class PointTutorialObjective : MonoBehaviour 
{
	public Camera cam;
	public Transform target;
	Vector3 targetPos;
	Vector3 screenMiddle;

	// Update is called once per frame
	void Update () 
	{
		targetPos = cam.WorldToScreenPoint(target.transform.position);

		screenMiddle = new Vector3 (Screen.width/2, Screen.height/2, 0f);
		// The y term is mirrored against Screen.height before it is compared with the screen
		// middle.
		float AngleRad = Mathf.Atan2 (targetPos.x - screenMiddle.x, (Screen.height - targetPos.y) - screenMiddle.y);
		float angle = (180 / Mathf.PI) * AngleRad + 90;

		// Wraps negative angles into 0 to 360, so -30 becomes 330.
		if (angle < 0) {
			angle += 360;
		}

		// Resetting to the parent's origin first means the distance is measured from there.
		this.transform.localPosition = Vector3.zero;
		float dist = Vector3.Distance (this.transform.position, targetPos);

		// Position away if it close to the transform
		if (dist < 200) {
			this.transform.position =  targetPos + new Vector3(0f,  180f,  0f);
			this.transform.localRotation = Quaternion.Euler(0, 0, 90);
		}

		else 
		{
			this.transform.localPosition = Vector3.zero;
			this.transform.localRotation = Quaternion.Euler (0, 0, angle);
		}
	}
}
