// Stand-in for the game's picture-in-picture scope (namespace FistVR): it holds the settings the
// project's components write and counts the updates they push. Each frame it hands its GUI canvas to
// its GUI drawers (it renders nothing itself).
using System;
using UnityEngine;

namespace FistVR
{
    [Serializable]
    public class PIPScopeNightVision
    {
        public float nightVisionTargetBrightness;
    }

    public class PIPScope : MonoBehaviour
    {
        public Color reticleIllumination;
        public PIPScopeNightVision nvDef = new PIPScopeNightVision();
        public float nightVisionManualGainFactor;
        public int updateCount;
        public void UpdateParameters() { updateCount++; }
        public bool enableNightvision;
        public bool enableThermal;
        public Camera scopeCam;
        public PIPScopeCamera pipScopeCam;
        public PIPScopeCamera thermalScopeCam;
        public float thermalOverlayFOV;
        public bool thermalOverlayCircular;
        public float cameraClipRearLens;
        public PIPScopeGUIDrawer[] guiDrawers = new PIPScopeGUIDrawer[0];
        public Canvas guiCanvas;
        public Vector2 guiCanvasSize;
        private void LateUpdate()
        {
            foreach (PIPScopeGUIDrawer drawer in guiDrawers)
                if (drawer != null && drawer.isActiveAndEnabled) drawer.DrawGUI(this, guiCanvas, guiCanvasSize);
        }
    }

    /// <summary>A camera a scope renders through.</summary>
    public class PIPScopeCamera : MonoBehaviour
    {
        public Camera cam;
    }
}
