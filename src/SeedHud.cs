/*
 * Draws the seed text on each GUI pass as a bold white label at a fixed spot, with a black copy
 * one pixel down and right painted first so that the copy sits behind the text. Nothing is drawn
 * while SeedSession gives null.
 */
using UnityEngine;

namespace MatchSeed
{
    // On-screen seed display in the top-left corner. Text comes from SeedSession.GetHudText();
    // OnGUI only draws it - all state logic lives in SeedSession.
    internal sealed class SeedHud : MonoBehaviour
    {
        private const int FONT_SIZE = 16;

        // Distance from the top-left corner.
        private const float MARGIN = 10f;
        private const float WIDTH = 320f;
        private const float HEIGHT = 26f;

        // Drop shadow offset in pixels (readability over bright scenes).
        private const float SHADOW_OFFSET = 1f;

        private const float TEXT_ALPHA = 0.9f;
        private const float SHADOW_ALPHA = 0.8f;

        private GUIStyle textStyle;
        private GUIStyle shadowStyle;

        private void OnGUI()
        {
            string text = SeedSession.GetHudText();
            if (text == null)
            {
                return;
            }

            EnsureStyles();
            // Both rects are a fixed 320 by 26 pixels, at (10, 10) and at (11, 11).
            var rect = new Rect(MARGIN, MARGIN, WIDTH, HEIGHT);
            var shadowRect = new Rect(MARGIN + SHADOW_OFFSET, MARGIN + SHADOW_OFFSET, WIDTH, HEIGHT);
            GUI.Label(shadowRect, text, shadowStyle);
            GUI.Label(rect, text, textStyle);
        }

        // Styles are built once, on the first OnGUI call (GUI.skin is only valid inside OnGUI).
        private void EnsureStyles()
        {
            // textStyle serves as the built flag; both styles are assigned together below.
            if (textStyle != null)
            {
                return;
            }

            textStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = FONT_SIZE,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.UpperLeft,
            };
            textStyle.normal.textColor = new Color(1f, 1f, 1f, TEXT_ALPHA);

            // Copying the text style keeps font size, weight and alignment identical, so only the
            // colour differs and the shadow lines up exactly with the text.
            shadowStyle = new GUIStyle(textStyle);
            shadowStyle.normal.textColor = new Color(0f, 0f, 0f, SHADOW_ALPHA);
        }
    }
}
