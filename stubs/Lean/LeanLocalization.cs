// Stand-in for Lean Localization (Carlos Wilkes): the current language the game reads and writes, and the localized
// text component the minigames switch off before writing their countdown.
using UnityEngine;

namespace Lean.Localization
{
    public static class LeanLocalization
    {
        public static string CurrentLanguage = "English";

        static LeanLocalization()
        {
            Engine.Resetting += () => CurrentLanguage = "English";
        }
    }

    public class LeanLocalizedTextArgs : MonoBehaviour
    {
    }
}
