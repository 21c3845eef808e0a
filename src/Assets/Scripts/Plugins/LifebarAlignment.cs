/*
 * Keeps a UI element over a world transform by moving its anchors, on each physics step, to that
 * transform's viewport point on the main camera.
 */
using UnityEngine;

namespace Prototype
{
    public class LifebarAlignment : MonoBehaviour
    {
    	public Transform				lifeAnchor;
    	private RectTransform			rect;

    	// Use this for initialization
    	void Start()
    	{
    		rect = GetComponent<RectTransform>();
    	}
    
    	void FixedUpdate()
    	{
    		if(lifeAnchor)
    		{
    			Vector3 p = lifeAnchor.transform.position;
    			Vector2 viewportPoint = Camera.main.WorldToViewportPoint(p);
    			// Equal min and max anchors pin the element to a single point.
    			rect.anchorMin = viewportPoint;
    			rect.anchorMax = viewportPoint;
    		}
     	}
    }
}
