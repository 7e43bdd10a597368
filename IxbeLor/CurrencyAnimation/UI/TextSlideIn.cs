/*
 * Animates a TextMeshPro label one character at a time. ShowTextWithAnim shifts every glyph's
 * vertices by characterInYOffset and makes them transparent, then moves each glyph in turn back to
 * its laid-out position at alpha 255. HideTextWithAnim moves glyphs by characterOutYOffset toward
 * transparency, starting with the last character. Both edit the vertex and color arrays in
 * textInfo.meshInfo directly and re-upload every sub-mesh after each change. Each character takes
 * characterSpeed seconds, so ten characters take about 0.3 s by default. Both methods are async
 * void, so callers can't await them.
 */
using IxbeLor.Core.Utils;
using TMPro;
using UnityEngine;

namespace IxbeLor.CurrencyAnimation.UI
{
    public class TextSlideIn : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI textMeshProUGUI;

        /// <summary>
        /// Seconds per character, passed to ProgressInTime.
        /// </summary>
        [SerializeField]
        private float characterSpeed = .03f;

        /// <summary>
        /// Vertical offset in mesh units where glyphs start; a negative value places them below
        /// their final line.
        /// </summary>
        [SerializeField]
        private float characterInYOffset = -50;
        [SerializeField]
        private float characterOutYOffset = 50;

        public async void ShowTextWithAnim(string text)
        {
            textMeshProUGUI.text = text;
            // Need to force the text object to be generated so we have mesh data available.
            textMeshProUGUI.ForceMeshUpdate();

            TMP_TextInfo textInfo = textMeshProUGUI.textInfo;
            // Stores four corners per character, because each TMP character is a quad of four
            // vertices starting at vertexIndex.
            var finalPos = new Vector3[textInfo.characterCount][];
            for (int i = 0; i < textInfo.characterCount; i++)
            {
                finalPos[i] = new Vector3[4];
            }

            // Scan all characters in the text
            for (int i = 0; i < textInfo.characterCount; ++i)
            {
                var charInfo = textInfo.characterInfo[i];
                var verts = textInfo.meshInfo[charInfo.materialReferenceIndex].vertices;
                var colors = textInfo.meshInfo[charInfo.materialReferenceIndex].colors32;

                for (int j = 0; j < 4; j++)
                {
                    var origin = verts[charInfo.vertexIndex + j];
                    finalPos[i][j] = origin;
                    // Drops the glyph by the offset and clears its alpha, while finalPos keeps the
                    // laid-out position to return to.
                    verts[charInfo.vertexIndex + j] = new Vector3(origin.x, origin.y + characterInYOffset, origin.z);
                    colors[charInfo.vertexIndex + j].a = 0;
                }
            }

            // Uploads the shifted, transparent start pose to every sub-mesh before the first
            // await.
            for (int i = 0; i < textInfo.meshInfo.Length; ++i)
            {
                var meshInfo = textInfo.meshInfo[i];
                meshInfo.mesh.vertices = meshInfo.vertices;
                meshInfo.mesh.colors32 = meshInfo.colors32;
                textMeshProUGUI.UpdateGeometry(meshInfo.mesh, i);
            }

            for (int i = 0; i < textInfo.characterCount; ++i)
            {
                var charInfo = textInfo.characterInfo[i];
                var verts = textInfo.meshInfo[charInfo.materialReferenceIndex].vertices;
                var colors = textInfo.meshInfo[charInfo.materialReferenceIndex].colors32;
                // Characters animate strictly one after another, and each is awaited before the
                // next starts.
                await TaskHelper.ProgressInTime(characterSpeed, value =>
                {
                    for (int j = 0; j < 4; j++)
                    {
                        var origin = verts[charInfo.vertexIndex + j];
                        // Lerps from the current vertex rather than from the start pose, so
                        // progress compounds; at value 0.5, half of the remaining distance to
                        // finalPos is covered.
                        verts[charInfo.vertexIndex + j] = Vector3.Lerp(origin, finalPos[i][j], value);
                        // Alpha moves toward 255 in the same compounding way, and the byte cast
                        // truncates.
                        colors[charInfo.vertexIndex + j].a = (byte)Mathf.Lerp(colors[charInfo.vertexIndex + j].a, 255, value);
                        // Upload the mesh with the revised information
                        for (int k = 0; k < textInfo.meshInfo.Length; ++k)
                        {
                            var meshInfo = textInfo.meshInfo[k];
                            meshInfo.mesh.vertices = meshInfo.vertices;
                            meshInfo.mesh.colors32 = meshInfo.colors32;
                            textMeshProUGUI.UpdateGeometry(meshInfo.mesh, k); 
                        }
                    }
                }, true);
            }
        }
        
        public async void HideTextWithAnim()
        {
            // Need to force the text object to be generated so we have mesh data available.
            textMeshProUGUI.ForceMeshUpdate();

            // Works on the mesh of the text already set and leaves the text string unchanged.
            TMP_TextInfo textInfo = textMeshProUGUI.textInfo;
            var finalPos = new Vector3[textInfo.characterCount][];
            for (int i = 0; i < textInfo.characterCount; i++)
            {
                finalPos[i] = new Vector3[4];
            }

            // Scan all characters in the text
            for (int i = 0; i < textInfo.characterCount; ++i)
            {
                var charInfo = textInfo.characterInfo[i];
                var verts = textInfo.meshInfo[charInfo.materialReferenceIndex].vertices;

                for (int j = 0; j < 4; j++)
                {
                    var origin = verts[charInfo.vertexIndex + j];
                    // Targets are the current positions shifted by characterOutYOffset; with 50, a
                    // vertex at y 10 heads to y 60.
                    finalPos[i][j] = new Vector3(origin.x, origin.y + characterOutYOffset, origin.z);
                }
            }

            // Reverse order hides the last character first.
            for (int i = textInfo.characterCount - 1; i >= 0; --i)
            {
                var charInfo = textInfo.characterInfo[i];
                var verts = textInfo.meshInfo[charInfo.materialReferenceIndex].vertices;
                var colors = textInfo.meshInfo[charInfo.materialReferenceIndex].colors32;
                await TaskHelper.ProgressInTime(characterSpeed, value =>
                {
                    for (int j = 0; j < 4; j++)
                    {
                        var origin = verts[charInfo.vertexIndex + j];
                        verts[charInfo.vertexIndex + j] = Vector3.Lerp(origin, finalPos[i][j], value);
                        // Alpha falls toward 0 by the same compounding lerp.
                        colors[charInfo.vertexIndex + j].a = (byte)Mathf.Lerp(colors[charInfo.vertexIndex + j].a, 0, value);
                        // Upload the mesh with the revised information
                        for (int k = 0; k < textInfo.meshInfo.Length; ++k)
                        {
                            var meshInfo = textInfo.meshInfo[k];
                            meshInfo.mesh.vertices = meshInfo.vertices;
                            meshInfo.mesh.colors32 = meshInfo.colors32;
                            textMeshProUGUI.UpdateGeometry(meshInfo.mesh, k); 
                        }
                    }
                }, true);
            }
        }

        /// <summary>
        /// Replaces the text at once, with no animation.
        /// </summary>
        public void SetText(string text)
        {
            textMeshProUGUI.text = text;
        }
        public void SetColorPreset(TMP_ColorGradient textColorPreset)
        {
            textMeshProUGUI.colorGradientPreset = textColorPreset;
        }
    }
}
