using FistVR;
using UnityEngine;
using Xunit;

namespace PrineRen.Tests
{
    /// <summary>Scene helpers for the vehicle parts: the player's rig and the internal components.
    /// After each test no engine callback may have thrown.</summary>
    public abstract class VehicleTest : SceneTest, System.IDisposable
    {
        public void Dispose()
        {
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>The player's rig with two hands (each with a palm) and the scene settings.</summary>
        protected static FVRMovementManager Rig()
        {
            var rig = Make<FVRMovementManager>("Rig");
            rig.Hands = new[] { Hand("LeftHand", rig.transform), Hand("RightHand", rig.transform) };
            GM.CurrentMovementManager = rig;
            GM.CurrentSceneSettings = Make<FVRSceneSettings>("SceneSettings");
            return rig;
        }

        static FVRViveHand Hand(string name, Transform parent)
        {
            var hand = Make<FVRViveHand>(name, parent);
            hand.PalmTransform = Make("Palm", hand.transform).transform;
            return hand;
        }

        /// <summary>Adds a component whose class src/ declares without "public".</summary>
        protected static Component AddInternal(GameObject go, string type)
        {
            return go.AddComponent(typeof(SpeedAndRPM).Assembly.GetType("PrineRen." + type, true));
        }

        protected static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field).SetValue(target, value);
        }
    }
}
