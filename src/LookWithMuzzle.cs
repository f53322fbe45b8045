/*
 * Each physics step, sets the camera pivot's world rotation to the muzzle's rotation on the
 * mounted firearm. It resets the pivot's local rotation to zero when unmounted or when the mount's
 * object has no FVRFireArm.
 */
using UnityEngine;
using FistVR;

namespace PrineRen
{
  public class LookWithMuzzle : MonoBehaviour
  {
    public GameObject camerarot;
    public FVRFireArmAttachment att;

    void FixedUpdate()
    {
      if (att.curMount == null)
      {
        camerarot.transform.localEulerAngles = new Vector3(0, 0, 0);
      }
      else if (att.curMount != null)
      {
        if (att.curMount.MyObject.gameObject.GetComponent<FVRFireArm>() != null)
        {
          camerarot.transform.eulerAngles = att.curMount.MyObject.gameObject.GetComponent<FVRFireArm>().MuzzlePos.transform.eulerAngles;
        }
        else if (att.curMount.MyObject.gameObject.GetComponent<FVRFireArm>() == null)
        {
          camerarot.transform.localEulerAngles = new Vector3(0, 0, 0);
        }
      }
    }

  }
}
