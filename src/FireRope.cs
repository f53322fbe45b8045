/*
 * Each frame, fires the bolt weapon while a trigger object sits at or past 0.1 on its local z and
 * the chamber holds an unspent round.
 */
namespace PrineRen
{
    public class FireRope : UnityEngine.MonoBehaviour
    {
        public FistVR.ClosedBoltWeapon gun;
        public UnityEngine.GameObject trigger;
        public FistVR.FVRFireArmChamber chamber;
        public UnityEngine.GameObject MuzzleFlash;
        public UnityEngine.Transform muzzle;
        /// <summary>
        /// Makes only one muzzle flash spawn per pull; it is cleared once the trigger drops below
        /// 0.1.
        /// </summary>
        public bool fired = false;

        // Start is called before the first frame update
        private void Start()
        {
        }

        private void Update()
        {
            if (trigger.transform.localPosition.z >= 0.1f)
            {
                if (chamber.IsFull && !chamber.IsSpent)
                {
                    // Fire is called on every frame the condition holds, not only on the first.
                    gun.Fire();
                    if (!fired)
                    {
                        Instantiate(MuzzleFlash, muzzle.transform.position, muzzle.transform.rotation);
                        fired = true;
                    }
                }
            }
            else if (trigger.transform.localPosition.z < 0.1f)
            {
                fired = false;
            }
        }
    }
}
