// Stand-in for the game's interaction core (namespace FistVR): interactive objects, the player's
// hands and their input, and the GM statics. A plain stand-in: it holds state and, as the game's
// hand does, runs a held object's UpdateInteraction each frame.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    /// <summary>
    /// Grabbing links both sides. BeginInteraction and ForceSetInteractable set the hand's
    /// m_currentInteractable and the object's m_hand, each first clearing or ending the link left
    /// over from before. The hand's Update calls UpdateInteraction only while the object is held
    /// and points back at that same hand.
    /// </summary>
    public class FVRInteractiveObject : MonoBehaviour
    {
        public FVRViveHand m_hand;
        public bool m_isHeld;
        public bool IsHeld { get { return m_isHeld; } }

        public virtual void BeginInteraction(FVRViveHand hand)
        {
            if (m_hand != null && m_hand != hand) m_hand.m_currentInteractable = null;
            m_hand = hand;
            m_isHeld = true;
            hand.m_currentInteractable = this;
        }
        public virtual void UpdateInteraction(FVRViveHand hand) { }
        public virtual void EndInteraction(FVRViveHand hand)
        {
            if (m_hand != null && m_hand.m_currentInteractable == this) m_hand.m_currentInteractable = null;
            m_hand = null;
            m_isHeld = false;
        }
        public void ForceBreakInteraction()
        {
            if (m_hand != null) EndInteraction(m_hand);
        }
    }

    public class FVRPhysicalObject : FVRInteractiveObject
    {
        public bool IsInWater;
        public FVRQuickBeltSlot.QuickbeltSlotType QBSlotType;
        public FVRQuickBeltSlot m_quickbeltSlot;
    }

    public class HandInput
    {
        public float TriggerFloat;
        public bool TriggerPressed;
        public bool TouchpadPressed;
        public Vector2 TouchpadAxes;
        public Vector3 VelLinearWorld;
    }

    public class FVRViveHand : MonoBehaviour
    {
        public HandInput Input = new HandInput();
        public FVRViveHand OtherHand;
        public FVRMovementManager MovementManager;
        public Transform PalmTransform;
        public FVRInteractiveObject m_currentInteractable;
        public FVRInteractiveObject CurrentInteractable { get { return m_currentInteractable; } }

        /// <summary>Puts the object in this hand's slot, ending the interaction it held before.</summary>
        public void ForceSetInteractable(FVRInteractiveObject interactable)
        {
            if (m_currentInteractable != null && m_currentInteractable != interactable && m_currentInteractable.m_hand == this)
                m_currentInteractable.EndInteraction(this);
            m_currentInteractable = interactable;
        }

        private void Update()
        {
            if (m_currentInteractable != null && m_currentInteractable.IsHeld && m_currentInteractable.m_hand == this)
                m_currentInteractable.UpdateInteraction(this);
        }
    }

    public class FVRMovementManager : MonoBehaviour
    {
        public FVRViveHand[] Hands = new FVRViveHand[0];
        public Transform Head;
    }

    public class FVRPlayerBody : MonoBehaviour
    {
        public Transform Head;
        public Transform LeftHand;
        public Transform RightHand;
        internal float Health = 5000f;
        public List<FVRQuickBeltSlot> QBSlots_Internal = new List<FVRQuickBeltSlot>();
        public List<FVRQuickBeltSlot> QBSlots_Added = new List<FVRQuickBeltSlot>();
        public float GetPlayerHealth() { return Health; }
    }

    public class FVRQuickBeltSlot : MonoBehaviour
    {
        public enum QuickbeltSlotType { Standard }
        public FVRPhysicalObject CurObject;
    }

    public delegate void ShotFired(FVRFireArm firearm);
    public delegate void SosiggunFired(SosigWeapon weapon);

    public class FVRSceneSettings : MonoBehaviour
    {
        public event ShotFired ShotFiredEvent;
        public event SosiggunFired SosiggunFiredEvent;
        public void OnShotFired(FVRFireArm firearm) { if (ShotFiredEvent != null) ShotFiredEvent(firearm); }
        public void OnSosiggunFired(SosigWeapon weapon) { if (SosiggunFiredEvent != null) SosiggunFiredEvent(weapon); }
    }

    public class SosigWeapon : MonoBehaviour
    {
    }

    public static class GM
    {
        public static FVRMovementManager CurrentMovementManager;
        public static FVRPlayerBody CurrentPlayerBody;
        public static FVRSceneSettings CurrentSceneSettings;
        public static GameOptions Options = new GameOptions();
        public static TNH_Manager TNH_Manager;
        /// <summary>Applies the options to the rendering quality; nothing is rendered here.</summary>
        public static void RefreshQuality() { }
    }
}
