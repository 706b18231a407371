/*
 * xUnit tests for rifle scripts: the Vetterli lifter on a bolt-action rifle, the Cyclone lifter on
 * a closed-bolt weapon, and a modded rolling block. Helpers build each weapon inactive, fill in
 * the script's fields and then activate it. The tests then pose the bolt or press controls frame
 * by frame with Run, and read back transforms, proxy-round visibility, the weapon's private hammer
 * flag and console lines.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using FistVR;
using GarlaTro.Rifle;
using GarlaTro.Vetterli;
using GarlaTro.VetterliCyclone;
using UnityEngine;
using Xunit;
using HandleState = FistVR.BoltActionRifle_Handle.BoltActionHandleState;

public class FirearmTests : SceneTest
{
    /// <summary>
    /// The lifter's raised local position: it is given as upPosition and compared against the
    /// lifter once it has risen.
    /// </summary>
    static readonly Vector3 Up = new Vector3(0f, 1f, 0f);

    [Fact]
    public void VetterliLifterRisesAtTheRearAndLowersAtLowerSpeedOnceClosed()
    {
        var go = Make("Vetterli", active: false);
        var rifle = go.AddComponent<BoltActionRifle>();
        var lifter = Make("Lifter", go.transform).transform;
        var magazine = Make("Magazine", go.transform).AddComponent<FVRFireArmMagazine>();
        var round = Make("Proxy Round", magazine.transform);
        var script = go.AddComponent<VetterliLifter>();
        script.lifterTransform = lifter;
        script.magazine = magazine;
        script.upPosition = Up;
        go.SetActive(true);
        // Sets the rifle's handle state and bolt lerp, then runs for that many seconds, so the
        // script sees the pose over several frames.
        void Pose(HandleState state, float boltLerp, float seconds)
        {
            rifle.CurBoltHandleState = state;
            rifle.BoltLerp = boltLerp;
            Run(seconds);
        }

        // Proxies show only with the bolt back or the lifter lowering.
        Pose(HandleState.Forward, 0f, 0.1f);
        Assert.False(round.activeSelf);
        // 0.3 s with the bolt at the rear is enough for the lifter to reach Up exactly.
        Pose(HandleState.Rear, 1f, 0.3f);
        Assert.Equal(Up, lifter.localPosition);
        Pose(HandleState.Mid, 0f, 0.1f);
        Assert.False(round.activeSelf);
        // lowerSpeed 3: a third of a second down, about halfway after 0.15 s.
        Pose(HandleState.Forward, 0f, 0.15f);
        Assert.InRange(lifter.localPosition.y, 0.3f, 0.8f);
        Assert.True(round.activeSelf);
        // This makes 0.4 s in all since the bolt closed, past the third of a second, so the lifter
        // is fully down.
        Pose(HandleState.Forward, 0f, 0.25f);
        Assert.Equal(Vector3.zero, lifter.localPosition);
        // Opening the bolt halfway hides the proxies again before the next rise.
        Pose(HandleState.Mid, 0.5f, 0.1f);
        Assert.False(round.activeSelf);
        Pose(HandleState.Rear, 1f, 0.3f);
        Assert.Equal(Up, lifter.localPosition);
    }

    [Fact]
    public void VetterliLifterWithoutALifterLogsAnErrorAndDisablesItself()
    {
        // No lifterTransform is set. After a few frames the script must have switched itself off
        // and written its error to the console.
        var go = Make("Vetterli", active: false);
        go.AddComponent<BoltActionRifle>();
        var script = go.AddComponent<VetterliLifter>();
        go.SetActive(true);
        Run(0.05f);
        Assert.False(script.enabled);
        Assert.Contains("No lifter transform", Output);
    }

    // A closed-bolt weapon whose bolt runs from Z 0 forward to -0.1 rear.
    VetterliCycloneLifter Cyclone(out ClosedBolt bolt, out GameObject round)
    {
        // The weapon is built inactive so that every field is set before the script first runs;
        // one frame runs after activation, before any test moves the bolt.
        var go = Make("Cyclone", active: false);
        var weapon = go.AddComponent<ClosedBoltWeapon>();
        bolt = Make("Bolt", go.transform).AddComponent<ClosedBolt>();
        bolt.m_boltZ_rear = -0.1f;
        weapon.Bolt = bolt;
        var magazine = Make("Magazine", go.transform).AddComponent<FVRFireArmMagazine>();
        round = Make("Proxy Round", magazine.transform);
        var script = go.AddComponent<VetterliCycloneLifter>();
        // The bolt is left for the script to take from the rifle.
        script.rifle = weapon;
        script.magazine = magazine;
        script.lifterTransform = Make("Lifter", go.transform).transform;
        script.upPosition = Up;
        script.boltTransform = Make("Bolt Body", go.transform).transform;
        script.boltRearPos = new Vector3(0f, 0f, -0.08f);
        script.boltHandle = Make("Bolt Handle", go.transform).transform;
        script.boltHandleRearRot = new Vector3(0f, 0f, 60f);
        script.hammer = Make("Hammer", go.transform).transform;
        script.hammerBackPos = new Vector3(0f, 0f, -0.01f);
        // With this deadzone, -0.097 and -0.098 count as being at the rear stop of -0.1 in the
        // tests below, and -0.09 does not.
        script.boltDeadzone = 0.005f;
        go.SetActive(true);
        Run(Frame);
        return script;
    }

    // The hand draws the bolt to z over a few frames.
    static void Slide(ClosedBolt bolt, float z)
    {
        // Six equal steps of one frame each, ending exactly at z; going from 0 to -0.06, each step
        // is -0.01.
        float from = bolt.m_boltZ_current;
        for (int i = 1; i <= 6; i++)
        {
            bolt.m_boltZ_current = from + (z - from) * i / 6f;
            Run(Frame);
        }
    }

    // The weapon's private hammer flag, which the script reads and CockHammer sets.
    static readonly FieldInfo HammerField =
        typeof(ClosedBoltWeapon).GetField("m_isHammerCocked", BindingFlags.NonPublic | BindingFlags.Instance);

    /// <summary>
    /// Reads the private flag by reflection from the weapon held in the script's rifle field.
    /// </summary>
    static bool HammerCocked(VetterliCycloneLifter script) => (bool)HammerField.GetValue(script.rifle);

    [Fact]
    public void VetterliCycloneLifterFollowsTheBoltThroughACycle()
    {
        var script = Cyclone(out var bolt, out var round);
        // At -0.01 the handle is at 30 of its 60 degrees while the body has not moved, so the
        // handle turns before the body slides. At -0.06 the body is 0.04 into its 0.08 of travel
        // and the hammer is cocked.
        Slide(bolt, -0.01f);
        Assert.Equal(new Vector3(0f, 0f, 30f), script.boltHandle.localEulerAngles);
        Assert.Equal(Vector3.zero, script.boltTransform.localPosition);
        Slide(bolt, -0.06f);
        Assert.Equal(new Vector3(0f, 0f, -0.04f), script.boltTransform.localPosition);
        Assert.True(HammerCocked(script));
        Assert.Equal(script.hammerBackPos, script.hammer.localPosition);

        // At the full -0.1 the lifter reaches Up within 0.3 s, and the arrival at the rear is
        // sounded once.
        Slide(bolt, -0.1f);
        Run(0.3f);
        Assert.Equal(Up, script.lifterTransform.localPosition);
        Assert.Single(Regex.Matches(Output, "BoltSlideBack"));
        // -0.097 is 0.003 short of the rear, inside the deadzone, so the proxy still shows; -0.09
        // is outside it and hides the proxy.
        Slide(bolt, -0.097f);
        Assert.True(round.activeSelf);
        Slide(bolt, -0.09f);
        Assert.False(round.activeSelf);

        // Closing the bolt keeps the proxy hidden until the lifter has come down, 0.3 s later.
        Slide(bolt, 0f);
        Assert.False(round.activeSelf);
        Run(0.3f);
        Assert.Equal(Vector3.zero, script.lifterTransform.localPosition);
        Assert.True(round.activeSelf);
    }

    [Fact]
    public void VetterliCycloneCocksOncePerCycleAndSoundsOncePerArrivalAtTheRear()
    {
        var script = Cyclone(out var bolt, out _);
        Slide(bolt, -0.1f);
        // -0.098 stays inside the deadzone at the rear, so returning to -0.1 is not a new arrival
        // and the sound plays only once.
        Slide(bolt, -0.098f);
        Slide(bolt, -0.1f);
        Assert.Single(Regex.Matches(Output, "BoltSlideBack"));

        // The hammer falls; turning the handle again short of the forward stop does not cock it.
        HammerField.SetValue(script.rifle, false);
        // -0.006 is just past the deadzone from the forward stop at 0. The bolt therefore counts
        // as leaving the rear, giving a second sound on its return, but not as closing, so the
        // hammer stays down.
        Slide(bolt, -0.006f);
        Slide(bolt, -0.1f);
        Assert.False(HammerCocked(script));
        Assert.Equal(2, Regex.Matches(Output, "BoltSlideBack").Count);

        // A full close to 0 followed by a draw to -0.05 cocks the hammer again.
        Slide(bolt, 0f);
        Slide(bolt, -0.05f);
        Assert.True(HammerCocked(script));
    }

    // A rolling block whose breech swings from 0 to 60 degrees, with a round chambered.
    RollingBlockModded Block(bool spent, float pitch = 0f)
    {
        var block = Make("Rolling Block", active: false).AddComponent<RollingBlockModded>();
        // The pitch tilts the whole block about X; the ejection tests vary it.
        block.transform.rotation = Quaternion.Euler(pitch, 0f, 0f);
        block.Chamber = Make("Chamber", block.transform).AddComponent<FVRFireArmChamber>();
        block.Chamber.ProxyRound = Make("Proxy Round", block.Chamber.transform).transform;
        block.Chamber.IsFull = true;
        block.Chamber.IsSpent = spent;
        block.BreachBlockRots = new Vector2(0f, 60f);
        block.gameObject.SetActive(true);
        return block;
    }

    // One press on the hand's controller, then the hand keeps holding the weapon.
    static void Press(RollingBlockModded block, FVRViveHand hand, float seconds)
    {
        // The first call sees the press. The input is then replaced by an empty one, so the press
        // counts only once and every later call sees nothing pressed.
        block.UpdateInteraction(hand);
        hand.Input = new HandInput();
        for (float t = 0f; t < seconds; t += Frame)
        {
            block.UpdateInteraction(hand);
            Run(Frame);
        }
    }

    /// <summary>
    /// A hand with the touchpad down at vertical axis y; in these tests -1 opens the breech and 1
    /// closes it.
    /// </summary>
    static FVRViveHand Touchpad(float y) =>
        new FVRViveHand { Input = new HandInput { TouchpadDown = true, TouchpadAxes = new Vector2(0f, y) } };

    [Fact]
    public void RollingBlockDrawsTheRoundBackWithTheBlockAndSeatsItOnClosing()
    {
        var block = Block(spent: false);
        var round = block.Chamber.ProxyRound;
        Press(block, Touchpad(-1f), 0.1f);
        // After 0.1 s the block is part-way open and the round part-way back. By 0.4 s the round
        // has drawn the full 0.01 and is still chambered.
        Assert.InRange(round.localPosition.z, -0.009f, -0.001f);
        Run(0.3f);
        Assert.Equal(new Vector3(0f, 0f, -0.01f), round.localPosition);
        Assert.True(block.Chamber.IsFull);

        // Closing seats the round back at zero, with the chamber still full.
        Press(block, Touchpad(1f), 0.4f);
        Assert.Equal(Vector3.zero, round.localPosition);
        Assert.True(block.Chamber.IsFull);
    }

    [Theory]
    [InlineData(true, -90f, true)]
    [InlineData(false, -90f, false)]
    [InlineData(true, -20f, false)]
    public void OnlyASpentCaseTippedPastTheMinimumSlidesOutAndIsEjected(bool spent, float pitch, bool ejected)
    {
        // After two seconds open, only the spent case at -90 slides out: the chamber empties, the
        // ejection line is written and the proxy returns to zero. The other two cases stay drawn
        // back 0.01.
        var block = Block(spent, pitch);
        Press(block, Touchpad(-1f), 2f);
        Assert.Equal(!ejected, block.Chamber.IsFull);
        Assert.Equal(ejected, Output.Contains("ejects a spent case"));
        Assert.Equal(ejected ? Vector3.zero : new Vector3(0f, 0f, -0.01f), block.Chamber.ProxyRound.localPosition);
    }

    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void GasOutSeesTheBreachOpenOnlyWhenItHoldsNoSpentCase(bool spent, bool openForGasOut)
    {
        var block = Block(spent);
        Run(0.1f);
        // A closed breech never reads as open for gas-out. After opening, it does so only when the
        // case in the chamber is not spent.
        Assert.False(block.IsBreachOpenForGasOut);
        Press(block, Touchpad(-1f), 0.1f);
        Assert.Equal(openForGasOut, block.IsBreachOpenForGasOut);
    }

    [Fact]
    public void AnEmptyChamberMovesNothing()
    {
        var block = Block(spent: false);
        // With the chamber emptied the breech still opens, but the proxy round is not drawn back.
        block.Chamber.IsFull = false;
        Press(block, Touchpad(-1f), 0.4f);
        Assert.Equal(RollingBlock.RollingBlockState.RBI_BreachOpen, block.m_state);
        Assert.Equal(Vector3.zero, block.Chamber.ProxyRound.localPosition);
    }

    [Fact]
    public void InStreamlinedModeTheAXButtonOpensTheBreachAndTheTouchpadDoesNot()
    {
        var block = Block(spent: false);
        var hand = Touchpad(-1f);
        hand.IsInStreamlinedMode = true;
        // In streamlined mode the touchpad press is ignored and the block stays idle.
        Press(block, hand, 0.1f);
        Assert.Equal(RollingBlock.RollingBlockState.RBI_Idle, block.m_state);

        // After the first Press, hand.Input is the empty input that Press left behind, so AX is
        // the only control down for the second press. That press opens the breech and draws the
        // round back.
        hand.Input.AXButtonDown = true;
        Press(block, hand, 0.4f);
        Assert.Equal(new Vector3(0f, 0f, -0.01f), block.Chamber.ProxyRound.localPosition);
    }
}
