/*
 * Turns this trigger into a teleporter after a player has stood in it long enough while alive;
 * only players that are not bots and whose photonView has no owner count. OnTriggerStay adds up
 * contact time and, past timeToEnter, shifts and shrinks the box and sphere colliders and sets
 * activated. From then on, OnTriggerEnter hides disablingObjects and moves the entering player to
 * destination. OnTriggerExit can reset the timer.
 */
using UnityEngine;

namespace Prototype
{
    public class PipeEasterEgg : MonoBehaviour
    {
        /// <summary>
        /// Seconds of contact added up across frames. It is reset when the player is inside but not
        /// alive, or on exit when resetTimerWhenLeaving is set.
        /// </summary>
        float timeColliding;
        public float timeToEnter;

        public Vector3 destination;

        /// <summary>
        /// Nothing clears this, so once activated the pipe stays a teleporter.
        /// </summary>
        bool activated;

        public GameObject[] disablingObjects;
        public bool resetTimerWhenLeaving;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        void OnTriggerEnter(Collider other)
        {
            if(activated)
            {
                if(other.transform.tag == "Player")
                {
                    PlayerManager playerManager = other.transform.GetComponent<PlayerManager>();

                    if(playerManager.photonView.owner == null && !playerManager.isBot)
                    {
                        foreach (GameObject o in disablingObjects)
                        {
                            o.SetActive(false);
                        }
                        playerManager.transform.position = destination;
                    }
                }
            }
        }

        void OnTriggerStay(Collider other)
        {
            if (other.transform.tag == "Player")
            {
                PlayerManager playerManager = other.transform.GetComponent<PlayerManager>();

                if (playerManager.photonView.owner == null && !playerManager.isBot)
                {
                    if(playerManager.alive)
                    {
                        timeColliding += Time.deltaTime;

                        // With timeToEnter 2, activation happens on the first frame where the
                        // total goes past 2 seconds; the !activated check keeps the colliders from
                        // shrinking again.
                        if (timeColliding > timeToEnter && !activated)
                        {
                            GetComponent<BoxCollider>().center = new Vector3(GetComponent<BoxCollider>().center.x, GetComponent<BoxCollider>().center.y, -0.1f);
                            // This reads the box center after the line above changed it, so the
                            // sphere gets the box's x and y with z set to -0.1.
                            GetComponent<SphereCollider>().center = new Vector3(GetComponent<BoxCollider>().center.x, GetComponent<BoxCollider>().center.y, -0.1f);

                            GetComponent<BoxCollider>().size /= 3;
                            GetComponent<SphereCollider>().radius /= 3;

                            activated = true;
                        }
                    }
                    else
                    {
                        // A player who is not alive resets the timer, so the time must be built up
                        // again while alive.
                        timeColliding = 0;
                    }
                }
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (other.transform.tag == "Player" && resetTimerWhenLeaving)
            {
                PlayerManager playerManager = other.transform.GetComponent<PlayerManager>();

                if (playerManager.photonView.owner == null && !playerManager.isBot)
                {
                    timeColliding = 0;
                }
            }
        }
    }
}
