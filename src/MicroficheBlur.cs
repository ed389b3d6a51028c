/*
 * Blurs a camera's rendered image. OnRenderImage copies the frame into a same-sized temporary
 * texture with a four-tap blit at one-texel offsets, runs iterations passes of FourTapCone that
 * each sample four diagonal taps further out than the last, and blits the final buffer to the
 * destination. All instances share one static material, built lazily from the blur shader, and
 * Start disables the component when image effects or that shader are unsupported.
 */
using System;
using UnityEngine;


[ExecuteInEditMode]
[AddComponentMenu ("Image Effects/Blur/Microfiche Blur")]
public class MicroficheBlur : MonoBehaviour {
    public Shader blurShader = null;

    /// <summary>
    /// Static, so the first instance to reach the getter decides which shader the shared material
    /// uses. After OnDisable destroys it, Unity's null check reports it as null and the next access
    /// rebuilds it.
    /// </summary>
    static Material m_Material = null;
    protected Material material {
        get {
            if (m_Material == null) {
                m_Material = new Material (blurShader);
                m_Material.hideFlags = HideFlags.DontSave;
            }
            return m_Material;
        }
    }

    [Range (0, 10)]
    [SerializeField]
    public int iterations = 3;

    [Range (0, 1)]
    [SerializeField]
    public float blurSpread = 0.6f;

    protected void OnDisable() {
        if (m_Material) {
            DestroyImmediate (m_Material);
        }
    }

    protected void Start() {
        if (!SystemInfo.supportsImageEffects) {
            enabled = false;
            return;
        }
 
        if (!blurShader || !material.shader.isSupported) {
            enabled = false;
            return;
        }
    }

    // Performs one blur iteration.
    public void FourTapCone (RenderTexture source, RenderTexture dest, int iteration) {
        // The tap offset grows with each pass from half a texel, so pass 0 blurs too. With spread
        // 0.6, pass 0 samples at 0.5 and pass 2 at 1.7.
        float off = 0.5f + iteration * blurSpread;
        Graphics.BlitMultiTap (source, dest, material, new Vector2(-off, -off), new Vector2(-off, off), new Vector2( off, off), new Vector2( off, -off));
    } 

    private void DownSample4x (RenderTexture source, RenderTexture dest) {
        float off = 1.0f;
        Graphics.BlitMultiTap (source, dest, material, new Vector2(-off, -off), new Vector2(-off, off), new Vector2( off,  off), new Vector2( off, -off));
    }

    // Called by the camera to apply the image effect
    void OnRenderImage (RenderTexture source, RenderTexture destination) {
        var rtW = source.width;
        var rtH = source.height;

        var buffer = RenderTexture.GetTemporary (rtW, rtH, 0);
        DownSample4x (source, buffer);

        // Each pass reads the previous buffer, writes a fresh temporary and releases the old one,
        // so at most two temporaries are held at once. With iterations 0 the output is just the
        // initial copy.
        for(int i = 0; i < iterations; i++) {
            RenderTexture buffer2 = RenderTexture.GetTemporary (rtW, rtH, 0);
            FourTapCone (buffer, buffer2, i);
            RenderTexture.ReleaseTemporary (buffer);
            buffer = buffer2;
        }
        Graphics.Blit (buffer, destination);
        RenderTexture.ReleaseTemporary (buffer);
    }
}
