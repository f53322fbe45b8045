/*
 * Shared scene helpers for the tank tests: they make items and components in controlled states,
 * place and count objects, set lever angles and compare vectors and rotations within small
 * tolerances.
 */
using System;
using System.Linq;
using FistVR;
using UnityEngine;
using Xunit;

namespace PrineRen.Tests
{
    /// <summary>Scene helpers for the tank parts.</summary>
    public abstract class TanksTest : SceneTest
    {
        /// <summary>
        /// Created on first use and kept inactive, so every prefab made under it stays out of the
        /// running scene.
        /// </summary>
        GameObject prefabs;

        /// <summary>An item whose prefab sits under an inactive holder, out of Find's and the loop's way, as an asset.</summary>
        protected FVRObject Prefab(string name, params Type[] components)
        {
            if (prefabs == null) { prefabs = Make("Prefabs"); prefabs.SetActive(false); }
            var go = Make(name, prefabs.transform);
            foreach (Type t in components) go.AddComponent(t);
            return new FVRObject { Prefab = go };
        }

        /// <summary>On an inactive object: Awake waits until the fields are set and the object is activated.</summary>
        protected static T Inactive<T>(string name) where T : Component
        {
            var go = Make(name);
            go.SetActive(false);
            return go.AddComponent<T>();
        }

        protected static int Count(string name)
        {
            // Counts Transforms, one per object; FindObjectsOfType skips inactive objects, so
            // prefabs are never counted, and names must match exactly, including (Clone).
            return UnityEngine.Object.FindObjectsOfType(typeof(Transform)).Count(t => t.name == name);
        }

        protected static GameObject At(string name, Vector3 position, Transform parent = null)
        {
            var go = Make(name, parent);
            go.transform.position = position;
            return go;
        }

        protected static void Near(Vector3 expected, Vector3 actual)
        {
            // Compares squared length, so the bound applies to distance squared and no square root
            // is taken.
            Assert.True((expected - actual).sqrMagnitude < 9.99999944E-11f, "expected " + expected + ", got " + actual);
        }

        protected static void Near(Quaternion expected, Quaternion actual)
        {
            // A dot product near 1 means the two unit rotations are nearly the same.
            Assert.True(expected.x * actual.x + expected.y * actual.y + expected.z * actual.z + expected.w * actual.w > 0.999999f, "expected " + expected + ", got " + actual);
        }

        /// <summary>
        /// Sets only the x turn and zeroes y and z, which is how the tests work levers and
        /// switches.
        /// </summary>
        protected static void X(GameObject g, float angle) { g.transform.localEulerAngles = new Vector3(angle, 0f, 0f); }

        protected static ClosedBoltWeapon Gun(string name, bool loaded)
        {
            var gun = Make<ClosedBoltWeapon>(name);
            // The chamber sits on the gun's own object; loaded only sets IsFull.
            gun.Chamber = gun.gameObject.AddComponent<FVRFireArmChamber>();
            gun.Chamber.IsFull = loaded;
            return gun;
        }
    }
}
