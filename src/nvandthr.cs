/*
 * Switches a picture-in-picture scope between night vision and thermal using two sight flippers as
 * buttons and a power knob, checked each physics step. With the knob's local z above 15, both
 * modes are off and any flipped flipper is pushed back to large aperture. Below 15, a flipper
 * found at small aperture turns on its mode and turns off the other. It is then reset at once, and
 * a click plays.
 */
using UnityEngine;
using FistVR;

namespace PrineRen
{
    public class nvandthr : MonoBehaviour
    {
        public PIPScope scope;
    public FistVR.AR15HandleSightFlipper nv;
    public FistVR.AR15HandleSightFlipper thr;
    public GameObject power;
    public FistVR.AudioEvent click;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void FixedUpdate()
    {
      if (power.gameObject.transform.localEulerAngles.z > 15)
      {
        scope.enableThermal = false; scope.enableNightvision = false;
        if (!nv.m_isLargeAperture)
        {
          nv.m_isLargeAperture = true; FistVR.SM.PlayCoreSound(FistVR.FVRPooledAudioType.GenericClose, click, base.transform.position);

        }
        if (!thr.m_isLargeAperture)
        {
          thr.m_isLargeAperture = true; FistVR.SM.PlayCoreSound(FistVR.FVRPooledAudioType.GenericClose, click, base.transform.position);

        }
      }
      else if (power.gameObject.transform.localEulerAngles.z < 15)
      {
        if (!nv.m_isLargeAperture)
        {
          nv.m_isLargeAperture = true; scope.enableNightvision = true; scope.enableThermal = false; FistVR.SM.PlayCoreSound(FistVR.FVRPooledAudioType.GenericClose, click, base.transform.position);

        }
        // If both flippers were flipped in the same step, thermal wins because this branch runs
        // second.
        if (!thr.m_isLargeAperture)
        {
          thr.m_isLargeAperture = true; scope.enableNightvision = false; scope.enableThermal = true; FistVR.SM.PlayCoreSound(FistVR.FVRPooledAudioType.GenericClose, click, base.transform.position);
        }
      }
    }
  }
}
