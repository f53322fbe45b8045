using FistVR;
using UnityEngine;
using Xunit;

namespace PrineRen.Tests
{
    /// <summary>Base of the optics and head-gear tests: the player's rig as the game holds it. No callback may have thrown.</summary>
    public abstract class OpticsTest : SceneTest, System.IDisposable
    {
        public void Dispose() { Assert.Empty(EngineLoop.Exceptions); }

        /// <summary>A movement manager with a head and two empty hands, each with a palm; made current.</summary>
        protected static FVRMovementManager MakePlayer()
        {
            var player = Make<FVRMovementManager>("Player");
            player.Head = Make("Head", player.transform).transform;
            var left = Make<FVRViveHand>("LeftHand", player.transform);
            var right = Make<FVRViveHand>("RightHand", player.transform);
            left.OtherHand = right; right.OtherHand = left;
            left.PalmTransform = Make("Palm", left.transform).transform;
            right.PalmTransform = Make("Palm", right.transform).transform;
            player.Hands = new[] { left, right };
            GM.CurrentMovementManager = player;
            return player;
        }

        protected static void NearAngles(Vector3 expected, Vector3 actual)
        {
            Assert.InRange(Mathf.Abs(Mathf.DeltaAngle(expected.x, actual.x)), 0f, 0.01f);
            Assert.InRange(Mathf.Abs(Mathf.DeltaAngle(expected.y, actual.y)), 0f, 0.01f);
            Assert.InRange(Mathf.Abs(Mathf.DeltaAngle(expected.z, actual.z)), 0f, 0.01f);
        }
    }
}
