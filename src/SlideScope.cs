/*
 * Each frame, sets the camera's field of view straight from the slide object's local x rotation,
 * so turning the slide zooms.
 */
using UnityEngine;

namespace PrineRen
{
    public class SlideScope : MonoBehaviour
    {
        public GameObject SlideRot;

        public Camera Cam1;

        private RenderTexture rt1;
        private Material mt1;

        public MeshRenderer mr1;

        public Shader sd;

      void Update()
      {
        Cam1.fieldOfView=SlideRot.transform.localEulerAngles.x;
      }
    }
}
