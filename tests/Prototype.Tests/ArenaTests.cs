using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using W = Prototype.PlayerManagerBase.WeaponType;

namespace Prototype.Tests
{
    public class ArenaTests : GameTest
    {
        [Fact]
        public void Smoke()
        {
            var t0 = System.DateTime.Now;
            PlayerManager me = ArenaScene.Play();
            Assert.NotNull(me);
            System.Console.WriteLine("took " + (System.DateTime.Now - t0) + " " + Time.time + " " + me.playerName + " " + me.transform.position);
            foreach (var l in Debug.Lines) System.Console.WriteLine(l);
        }
    }
}
