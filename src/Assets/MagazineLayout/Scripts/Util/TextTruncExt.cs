/*
 * Text component that stays invisible until its string fits its rectangle. An overflowing string
 * is shortened on each mesh rebuild, and once a rebuild finds it fits, the text is shown at full
 * alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextTruncExt : Text
{
    private Color originalColor;
    private bool IsEndTruncate;

    private string updatedText = string.Empty;

    protected override void Awake()
    {
        base.Awake();
        // Alpha 0 hides a string that may still be too long until Update sees it fit.
        this.color = new Color(this.color.r, this.color.g, this.color.b, 0);
    }

    protected override void OnPopulateMesh(VertexHelper toFill)
    {
        Vector2 extents = rectTransform.sizeDelta;
        var settings = GetGenerationSettings(extents);
        cachedTextGenerator.Populate(text, settings);

        originalColor = color;

        float timesX = extents.x / preferredWidth;
        // Empty text has a preferred width of 0, so the ratio is infinite or NaN and takes the
        // else branch; Update still keeps it hidden because its length is 0.
        if (timesX < 1)
        {
            int length = USEncoder.TextUtil.len(this.text);
            this.updatedText = USEncoder.TextUtil.trim(this.text, length - 3, "…");
        }
        else
        {
            this.IsEndTruncate = true;
        }

        base.OnPopulateMesh(toFill);
    }

    private void Update()
    {
        if (updatedText != string.Empty && updatedText != this.text)
        {
            // Assigning text marks the graphic dirty, so the next rebuild measures the shorter
            // string and trims again if it still overflows.
            text = updatedText;
            updatedText = string.Empty;
        }

        if (IsEndTruncate)
        {
            if (this.text.Length > 0)
            {
                this.color = new Color(originalColor.r, originalColor.g, originalColor.b, 1f);
            }
            IsEndTruncate = false;
        }
    }
}
