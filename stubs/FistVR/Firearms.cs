// Stand-in for the game's firearms (namespace FistVR). Fire() shoots only a full, unspent chamber,
// spends it and raises the scene's shot event, as the game does.
using UnityEngine;

namespace FistVR
{
    public class FVRFireArm : FVRPhysicalObject
    {
        public Transform MuzzlePos;
        public FVRFireArmRecoilProfile RecoilProfile;
        protected void RaiseShot()
        {
            if (GM.CurrentSceneSettings != null) GM.CurrentSceneSettings.OnShotFired(this);
        }
    }

    public class FVRFireArmChamber : FVRInteractiveObject
    {
        public bool IsFull;
        public bool IsSpent;
    }

    public class ClosedBoltWeapon : FVRFireArm
    {
        public FVRFireArmChamber Chamber;
        public bool Fire()
        {
            if (Chamber == null || !Chamber.IsFull || Chamber.IsSpent) return false;
            Chamber.IsSpent = true;
            RaiseShot();
            return true;
        }
    }
}
