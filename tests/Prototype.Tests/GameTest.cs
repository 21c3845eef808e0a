using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Prototype.Tests
{
    // Each test starts on a fresh engine stand-in (and so fresh Photon, PlayFab, Facebook and input stand-ins).
    public abstract class GameTest : IDisposable
    {
        protected GameTest()
        {
            Engine.Reset();
            // A fixed seed makes every test's random draws repeat from run to run.
            UnityEngine.Random.InitState(7);
        }

        public void Dispose()
        {
            Engine.Reset();
        }
    }
}
