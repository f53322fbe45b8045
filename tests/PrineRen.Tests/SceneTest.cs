using System;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one scene in static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrineRen.Tests
{
    /// <summary>Base of every test that builds a scene: empties it first, and builds objects as a prefab would hold them.</summary>
    public abstract class SceneTest
    {
        protected SceneTest() { EngineLoop.Reset(); }

        protected static GameObject Make(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        protected static T Make<T>(string name, Transform parent = null) where T : Component
        {
            return Make(name, parent).AddComponent<T>();
        }

        protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
        {
            Assert.True((expected - actual).magnitude < tolerance, "expected " + expected + ", got " + actual);
        }

        protected static void Frames(int count)
        {
            for (int i = 0; i < count; i++) EngineLoop.Step();
        }
    }
}
