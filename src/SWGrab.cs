using System;
using UnityEngine;
using UnityEngine.UI;
using FistVR;

namespace PrineRen
{

  // Grabbing any replacement grip point redirects it to the hidden primary
  // grabbable, while the grip component keeps sole ownership of the steering.
  public class SWGrab : FVRInteractiveObject
  {
    public FVRInteractiveObject SW;
    public void Update()
    {
      Fiat131SteeringInput input = SW != null ? SW.GetComponent<Fiat131SteeringInput>() : null;
      // While the steering input is active it handles the grip points itself, so the redirect only
      // runs without it.
      if (input != null && input.enabled)
        return;
      if(m_hand != null)
        {
        FVRViveHand tempHand = m_hand;
        ForceBreakInteraction();
        tempHand.ForceSetInteractable(SW);
        SW.BeginInteraction(tempHand);
        }
    }
  }
}
