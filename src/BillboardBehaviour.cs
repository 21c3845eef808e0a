/*
 * Clicking this object sends the mesh running to the portal. The click sets the running animation
 * flags, turns the mesh's Base child toward the portal and disables its LocalActionController. It
 * then starts a coroutine that steps the mesh forward. stopMoving halts that coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Prototype;

public class BillboardBehaviour : MonoBehaviour, IPointerClickHandler
{
    public Transform portal;
    public Transform mesh;
    private Coroutine moveRoutine;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void stopMoving()
    {
        if (moveRoutine != null) StopCoroutine(moveRoutine);
    }

    private IEnumerator MoveToPortal(Transform portal)
    {
        while(Vector3.Distance(mesh.transform.position, portal.position)>0.1f)
        {
            // The mesh moves at most 0.21 units per fixed step and stops within 0.1 units. For
            // example, from 1 unit away it arrives on the fifth step, because MoveTowards does not
            // overshoot.
            mesh.transform.position = Vector3.MoveTowards(mesh.transform.position, portal.position, 0.21f);
            yield return new WaitForFixedUpdate();
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        PlayerManagerBase playerMananger = mesh.GetComponent<PlayerManagerBase>();
        playerMananger.Animator.SetBool("isRunning", true);
        playerMananger.BodyAnimator.SetBool("isRunning", true);
        mesh.Find("Base").LookAt(portal);
        mesh.gameObject.GetComponent<LocalActionController>().enabled = false;
        moveRoutine = StartCoroutine(MoveToPortal(portal));
    }
}
