// Stand-in for the game's picture-in-picture scope (namespace FistVR): it holds the settings the
// project's components write and counts the updates they push.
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
    }
}
