using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reduce the number of chars display on a Text field. Useful when you dont want to correct the rect size of
/// text when the FontSize is bigger than necessary. It only helps to quickly shrink (or "censor") the text
/// temporary, still recommended to adjust the rect size of text to programmed font.
/// </summary>
[RequireComponent(typeof(Text))]
public class TextShrinkDirector : MonoBehaviour
{
    public int numChars;
    public Text textObject;

    public static void updateAllObjects()
    {
        TextShrinkDirector[] shrinks = FindObjectsOfType<TextShrinkDirector>();
        foreach (TextShrinkDirector shrink in shrinks)
        {
            shrink.shrink();
        }
    }

    public void shrink()
    {
        // Zero or negative disables shrinking and leaves the text untouched.
        if (numChars > 0)
        {
            string beginText = textObject.text;
            // Min with the length avoids an out-of-range Substring on text shorter than the limit.
            textObject.text = beginText.Substring(0, Mathf.Min(numChars, beginText.Length));
            try
            {
                // A parent horizontal layout keeps old sizes until rebuilt; any error in the
                // rebuild is ignored so the text stays cut.
                if (GetComponentInParent<HorizontalLayoutGroup>() != null)
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponentInParent<HorizontalLayoutGroup>().GetComponent<RectTransform>());
                }
            }
            catch
            {

            }
        }
    }

    private void Reset()
    {
        // Reset runs when the component is added in the editor, filling in the text field
        // automatically.
        textObject = GetComponent<Text>();
    }
}
