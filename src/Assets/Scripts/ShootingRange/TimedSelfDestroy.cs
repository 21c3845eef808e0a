/*
 * Destroys its own GameObject destroyInterval seconds (4 by default) after Start.
 */
using UnityEngine;

namespace Prototype
{
    public class TimedSelfDestroy : MonoBehaviour
    {
        public float destroyInterval = 4f;

        private void Start()
        {
            Destroy(gameObject, destroyInterval);
        }
    }
}
