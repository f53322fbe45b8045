using UnityEngine;
using FistVR;

namespace PrineRen
{
  public class FireRope : MonoBehaviour
  {
    public ClosedBoltWeapon gun;
    public GameObject trigger;
    public FVRFireArmChamber chamber;
    public GameObject MuzzleFlash;
    public Transform muzzle;
    public bool fired = false;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
      // The muzzle flash spawns once per pull and resets only when the trigger returns below 0.1,
      // while Fire is called every frame the chamber is loaded.
      if (trigger.transform.localPosition.z >= 0.1)
      {
        if (chamber.IsFull && (!chamber.IsSpent))
        {
          gun.Fire();
          if (!fired)
          {
            Instantiate(MuzzleFlash, muzzle.transform.position, muzzle.transform.rotation);
            fired = true;
          }
        }
      }
      else if (trigger.transform.localPosition.z < 0.1)
      {
        fired = false;
      }
    }
  }
}
