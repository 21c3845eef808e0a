/*
 * Declares an empty MonoBehaviour component with no fields or behaviour.
 */
using UnityEngine;

namespace Prototype {
  public class MenuMonkeyManager : MonoBehaviour {
  }
}
