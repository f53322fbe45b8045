/*
 * Renders the camera into a square render texture at Start and builds a new material from the
 * shader around it, passing the vignette, eye relief and reticle fields before putting it on the
 * mesh renderer.
 */
using UnityEngine;

namespace PrineRen
{
public class AddScope : MonoBehaviour
{
    public Camera cam;
    public Shader shad;
    public MeshRenderer mr1;
    public int reticlesize = 1024;

    public float _VR = 0.0f;
    public float _VS = 0.25f;
    public float _ER = 1;
    public float _RS = 4.12f;
    public float _ROX = 0;
    public float _ROY = 0;

    void Start()
    {
        // The side is reticlesize pixels with a 16-bit depth buffer; the fields are only read
        // here, so changes after Start have no effect.
        RenderTexture renderTexture = new RenderTexture(reticlesize, reticlesize, 16, RenderTextureFormat.ARGB32);
        renderTexture.Create();

        cam.targetTexture = renderTexture;

        Material mat = new Material(shad);
        mat.SetTexture("_MainTex", renderTexture);
        mat.SetFloat("_VignetteRadius", _VR);
        mat.SetFloat("_VignetteSmoothness", _VS);

        mat.SetFloat("_EyeRelief", _ER);

        // Assign Reticle
        mat.SetTexture("_ReticleTex", renderTexture);
        mat.SetFloat("_ReticleScale", _RS);
        mat.SetFloat("_ReticleOffsetX", _ROX);
        mat.SetFloat("_ReticleOffsetY", _ROY);

        mr1.material = mat;

    }

    // Update is called once per frame
    void Update()
    {
      
    }
}
}
