using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;
using static Prototype.Tests.ArenaScene;
namespace Prototype.Tests
{
    public class ScratchArenaA : GameTest
    {
        [Fact]
        public void NoAssist()
        {
            PlayerManager me = Play();
            me.myWeapon.aimAssistAngle = 0;
            PlayerManager target = Monkey(me.transform.position + new Vector3(1.3f, 0f, 8f), PlayerManagerBase.WeaponType.Punch);
            CrossPlatformInputManager.SetAxis("VerticalRight", 1); Engine.Step();
            CrossPlatformInputManager.SetAxis("VerticalRight", 0); Engine.Step();
            System.Console.WriteLine("FWD " + me.RotationPivot.forward);
            Engine.Run(1f);
            System.Console.WriteLine("LIFE " + target.playerLife);
        }
    }
}
