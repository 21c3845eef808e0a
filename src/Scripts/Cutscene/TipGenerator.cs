using UnityEngine;
using UnityEngine.UI;

public class TipGenerator : MonoBehaviour
{
    /// <summary>
    /// Static, so the last tip index survives a scene reload and Start shows that same tip again.
    /// </summary>
    static int tipIndex = 0;
    public Text tipText;
    public static string previousText;
    [System.Serializable]
    public struct TipContainer
    {
        public string[] tip; //0 is PT, 1 is ENG
    }

    
    public TipContainer[] tips;

    // Use this for initialization
    void Start()
    {
        // Any language other than "Portuguese" gets the English entry.
        if (Lean.Localization.LeanLocalization.CurrentLanguage == "Portuguese")
        {
            tipText.text = tips[tipIndex].tip[0];
        }
        else
        {
            tipText.text = tips[tipIndex].tip[1];
        }

        // If the previousText was letfovered, set current to previous
        if(!string.IsNullOrEmpty(previousText))
        {
            tipText.text = previousText;
            previousText = string.Empty;
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    // Generate a New Tip
    public void NewTip()
    {
    
        // The upper bound is exclusive and the same tip can repeat; an empty tips array makes the
        // lookup throw.
        tipIndex = Random.Range(0, tips.Length);
        if (Lean.Localization.LeanLocalization.CurrentLanguage == "Portuguese")
        {
            tipText.text = tips[tipIndex].tip[0];
        }
        else
        {
            tipText.text = tips[tipIndex].tip[1];
        }
    }
}
