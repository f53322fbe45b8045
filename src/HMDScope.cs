/*
 * Each physics step, shows the headset piece only while the attachment is mounted. It enables the
 * screen and camera while the headset's local z rotation is above 45 degrees and disables them
 * below 45.
 */
using UnityEngine;
using FistVR;

namespace PrineRen
{
  public class HMDScope : MonoBehaviour
  {
    public FVRFireArmAttachment main;
    public GameObject HMDpiece;
    public GameObject HMD;
    public GameObject Screen;
    public GameObject Cam;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void FixedUpdate()
    {
      if (main.curMount != null)
      {
        HMDpiece.SetActive(true);
      }
      else if (main.curMount == null)
      {
        HMDpiece.SetActive(false);
      }
      // At exactly 45 neither branch runs, so the screen and camera keep their state.
      if (HMD.transform.localEulerAngles.z > 45)
      {
        Screen.SetActive(true);
        Cam.SetActive(true);
      }
      else if (HMD.transform.localEulerAngles.z < 45)
      {
        Screen.SetActive(false);
        Cam.SetActive(false);
      }
    }
  }
}
