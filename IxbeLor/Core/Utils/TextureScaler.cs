namespace IxbeLor.Core.Utils {
    using UnityEngine;
    using UnityEngine.Rendering;
    /// <summary>
    /// Scales on the GPU by drawing into a temporary render texture and reading it back, so it
    /// needs the main thread.
    /// </summary>
    public static class TextureScaler {
        /// <summary>
        /// Returns a new ARGB32 texture with mipmaps. src keeps its size, but its filterMode
        /// becomes mode and it is re-applied.
        /// </summary>
        public static Texture2D Scaled(Texture2D src, int width, int height, FilterMode mode = FilterMode.Bilinear) {
            Rect texR = new Rect(0, 0, width, height);
            GpuScale(src, width, height, mode);
            Texture2D result = new Texture2D(width, height, TextureFormat.ARGB32, true);
            result.Reinitialize(width, height);
            // Reads from RenderTexture.active, which GpuScale left set to the scaled target.
            result.ReadPixels(texR, 0, 0, true);
            result.Apply(true);
            // Must come after ReadPixels, because releasing first would leave nothing to read
            // from.
            ReleaseActiveTarget();
            return result;
        }
        /// <summary>
        /// Scales the texture data of the given texture.
        /// </summary>
        /// <param name="tex">Texture to scale</param>
        /// <param name="width">New width</param>
        /// <param name="height">New height</param>
        /// <param name="mode">Filtering mode</param>
        public static void Scale(Texture2D tex, int width, int height, FilterMode mode = FilterMode.Bilinear) {
            Rect texR = new Rect(0, 0, width, height);
            GpuScale(tex, width, height, mode);
            // Update new texture
            tex.Reinitialize(width, height);
            tex.ReadPixels(texR, 0, 0, true);
            // Apply only uploads tex's own pixels, so the temporary target can be released before
            // it.
            ReleaseActiveTarget();
            tex.Apply(true);
        }
        // Internal utility that renders the source texture into the RTT - the scaling method itself.
        static void GpuScale(Texture2D src, int width, int height, FilterMode fmode) {
            //We need the source texture in VRAM because we render with it
            src.filterMode = fmode;
            src.Apply(true);
            //Using RTT for best quality and performance
            var rtt = RenderTexture.GetTemporary(width, height, 32);
            // Stays active after return. Callers must call ReleaseActiveTarget after reading, or
            // the temporary texture never goes back to the pool.
            Graphics.SetRenderTarget(rtt);
            //Setup 2D matrix in range 0..1, so nobody needs to care about sized
            GL.LoadPixelMatrix(0, 1, 1, 0);
            //Then clear & draw the texture to fill the entire RTT.
            GL.Clear(true, true, new Color(0, 0, 0, 0));
            Graphics.DrawTexture(new Rect(0, 0, 1, 1), src);
        }
        // Releases the RTT left active by GpuScale once its pixels have been read.
        static void ReleaseActiveTarget() {
            // Releases whatever target is active now, so nothing may change the render target
            // between GpuScale and this call.
            RenderTexture rtt = RenderTexture.active;
            RenderTexture.active = null;
            RenderTexture.ReleaseTemporary(rtt);
        }
    }
}
