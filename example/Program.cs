// The host's part, which the engine and the game do for real: it builds the objects a prefab would
// hold, adds the project's scripts with their settings, runs frames and prints what the scripts left.
using System;
using System.Collections.Generic;
using FistVR;
using GarlaTro.Rifle;
using GarlaTro.Vetterli;
using GarlaTro.VetterliCyclone;
using UnityEngine;

// One frame at 60 frames a second; every run below steps Time by this much.
const float Frame = 1f / 60f;

// Scripts are added and their fields set while an object is still inactive, and SetActive(true)
// comes last, so those settings are in place before the object turns active. A child made active
// under an inactive parent still waits for that parent.
GameObject Make(string name, Transform parent = null, bool active = true)
{
    var go = new GameObject(name);
    go.SetActive(active);
    go.transform.parent = parent;
    return go;
}

void Run(float seconds)
{
    // The 1e-4 margin absorbs float drift in t. Run(Frame) steps exactly once, and Run(0.1f) steps
    // six times rather than seven, because t after six frames is not below 0.0999.
    for (float t = 0f; t < seconds - 1e-4f; t += Frame) EngineLoop.Step(Frame);
}

Console.WriteLine("== PlayOnEnable");
var sparks = Make("Sparks", active: false);
var sparksPs = sparks.AddComponent<ParticleSystem>();
sparks.AddComponent<PlayOnEnable>();
// The stub ParticleSystem starts stopped, so this line shows the state before anything has acted
// on enabling.
Console.WriteLine($"before enable: playing {sparksPs.isPlaying}");
sparks.SetActive(true);
Console.WriteLine($"after enable: playing {sparksPs.isPlaying}");

Console.WriteLine("== RandomSpinOnSpawn");
var shell = Make("Shell", active: false);
var shellBody = shell.AddComponent<Rigidbody>();
var spin = shell.AddComponent<RandomSpinOnSpawn>();
spin.spinForce = 2f;
spin.torqueAxis = new Vector3(1f, 1f, 0f);
shell.SetActive(true);
// One frame, in which EngineLoop.Step sends the new script Start and then Update.
Run(Frame);
// The stub Rigidbody runs no physics, so angularVelocity shows only what torques have added, and
// eulerAngles gives each angle in 0..360.
Console.WriteLine($"heading {shell.transform.rotation.eulerAngles}, spin {shellBody.angularVelocity}");

Console.WriteLine("== SpawnDurationRuntime (Delay 0.5, Duration 2)");
var smoke = Make("Smoke", active: false);
var smokePs = smoke.AddComponent<ParticleSystem>();
var smokeEmission = smokePs.emission;
// Emission is off and the system is already playing before the script is added, so the script
// meets that state when the object turns on.
smokeEmission.enabled = false;
smokePs.Play();
var duration = smoke.AddComponent<SpawnDurationRuntime>();
duration.Delay = 0.5f;
duration.Duration = 2f;
smoke.SetActive(true);
// The stub draws no particles: this count is what it reports as live ones. It keeps IsAlive true
// after a plain Stop(), which stops emitting but clears nothing.
smokePs.particleCount = 40;
Console.WriteLine($"enabled: emission {smokePs.emission.enabled}, playing {smokePs.isPlaying}");
Run(2.4f);
Console.WriteLine($"t={Time.time:F2}: playing {smokePs.isPlaying}");
Run(0.2f);
Console.WriteLine($"t={Time.time:F2}: playing {smokePs.isPlaying}, alive with {smokePs.particleCount} particles {smokePs.IsAlive()}");

Console.WriteLine("== PlayRandomSoundOnSpawn");
var boom = Make("Boom", active: false);
var boomSound = boom.AddComponent<PlayRandomSoundOnSpawn>();
boomSound.spawnSounds = new[] { new AudioClip { name = "boom_a", length = 1f }, new AudioClip { name = "boom_b", length = 1f } };
boomSound.volume = 0.8f;
boom.SetActive(true);
Run(Frame);
// The host gives Boom no AudioSource, so this reads the one the scripts added.
var boomSource = boom.GetComponent<AudioSource>();
Console.WriteLine($"added source: 3D {boomSource.spatialBlend}, volume {boomSource.volume}, playOnAwake {boomSource.playOnAwake}, pitch {boomSource.pitch:F2}, playing {boomSource.isPlaying}");

Console.WriteLine("== CryEditClock in edit mode, with a CryRibbon (Lifetime 0.3)");
// From here Application.isPlaying is false, as in the editor, yet EngineLoop.Step still runs every
// script.
Application.isPlaying = false;
var trail = Make("Trail", active: false);
var ribbon = trail.AddComponent<CryRibbon>();
ribbon.Lifetime = 0.3f;
trail.SetActive(true);
double editorTime = 100.0;
for (int tick = 0; tick < 40; tick++)
{
    // The editor ticks every 20 ms; the trail is dragged for the first 10 ticks.
    editorTime += 0.02;
    // The clock moves first, then the drag, then the step, so CryRibbon's Update in that step sees
    // both the new clock frame and the new position.
    CryEditClock.Advance(editorTime);
    if (tick < 10) trail.transform.localPosition += new Vector3(0.1f, 0f, 0f);
    EngineLoop.Step(0.02f);
    // Editor time rises 0.02 per tick. Tick 20 comes 0.22 s after the last drag at tick 9, and
    // tick 39 comes 0.6 s after it, one on each side of the 0.3 s Lifetime.
    if (tick == 9 || tick == 20 || tick == 39)
        Console.WriteLine($"frame {CryEditClock.Frame}, Dt {CryEditClock.Dt:F3}, Now {CryEditClock.Now:F2}: ribbon busy {ribbon.IsBusy}");
}
// No Step follows either of these calls, so only the clock's own handling of a 1 ms gap and a 5 s
// gap is printed.
CryEditClock.Advance(editorTime + 0.001);
Console.WriteLine($"a tick 1 ms later: frame {CryEditClock.Frame}");
CryEditClock.Advance(editorTime + 5.0);
Console.WriteLine($"a tick 5 s later: frame {CryEditClock.Frame}, Dt {CryEditClock.Dt:F3}");
Application.isPlaying = true;
// Sets the clock beside Time.frameCount and Time.time now that play mode is back.
Console.WriteLine($"play mode: frame {CryEditClock.Frame} = {Time.frameCount}, Now {CryEditClock.Now:F2} = {Time.time:F2}");

Console.WriteLine("== StopDisableWhenDone");
// The stub's Camera.main is the first enabled camera on an active object, so this one counts as
// main without any tag.
var camera = Make("Main Camera").AddComponent<Camera>();
GameObject Spawner(int number)
{
    // A spawner prefab: a plain root, the root system with the script, embers, a ribbon and a sound.
    var root = Make($"Blast {number}", active: false);
    // The children are made active under an inactive root, so all of them turn on together at
    // root.SetActive(true).
    var core = Make("Core", root.transform).AddComponent<ParticleSystem>();
    var coreMain = core.main;
    coreMain.loop = false;
    // Core lasts 1 s and Embers 1.5 s, neither looping and both with no start delay. The stub's
    // Advance stops each one by itself once its time reaches that duration.
    coreMain.duration = 1f;
    core.gameObject.AddComponent<StopDisableWhenDone>();
    var embers = Make("Embers", root.transform);
    var embersMain = embers.AddComponent<ParticleSystem>().main;
    embersMain.loop = false;
    embersMain.duration = 1.5f;
    embers.AddComponent<PlayOnEnable>();
    Make("Debris", root.transform).AddComponent<CryRibbon>();
    var sound = Make("Sound", root.transform).AddComponent<PlayRandomSoundOnSpawn>();
    sound.spawnSounds = new[] { new AudioClip { name = "blast", length = 1.2f } };
    // With equal minimum and maximum pitch, the stub source counts as playing for exactly the
    // clip's 1.2 s.
    sound.minPitch = sound.maxPitch = 1f;
    root.SetActive(true);
    return root;
}
void RunSpawners(float seconds, params GameObject[] spawners)
{
    float start = Time.time;
    // Holds the spawners already reported, so each parking prints once.
    var parked = new HashSet<GameObject>();
    for (float t = 0f; t < seconds; t += Frame)
    {
        foreach (var spawner in spawners)
        {
            // Skips spawners that are gone, and those that are parked.
            if (spawner == null || !spawner.activeSelf) continue;
            // The engine's part: particles live while their system emits, and the debris flies for 0.5 s.
            foreach (var ps in spawner.transform.GetComponentsInChildren<ParticleSystem>(false)) ps.particleCount = ps.isPlaying ? 30 : 0;
            // Takes the first active CryRibbon under the spawner. The debris climbs 10 units a
            // second and stops at y 5, so it moves for 0.5 s and then stands, after which the
            // ribbon's points only age out.
            var debris = spawner.transform.GetComponentsInChildren<CryRibbon>(false)[0].transform;
            if (debris.localPosition.y < 5f) debris.localPosition += new Vector3(0f, 10f * Frame, 0f);
        }
        // The host writes counts and positions before the step, so the scripts read this frame's
        // values.
        EngineLoop.Step(Frame);
        foreach (var spawner in spawners)
            if (spawner != null && !spawner.activeSelf && parked.Add(spawner))
                Console.WriteLine($"{spawner.name} parked {Time.time - start:F2} s after its spawn");
    }
}
Console.WriteLine($"camera depth texture before: {camera.depthTextureMode}");
var first = Spawner(1);
// Printed right after SetActive(true) and before any frame runs, so only what happens on enabling
// shows here.
Console.WriteLine($"camera depth texture once a spawner is enabled: {camera.depthTextureMode}");
RunSpawners(4f, first);
// Eight more spawners run together: nine in all with Blast 1, which stays parked from the first
// run.
var more = new GameObject[8];
for (int i = 0; i < more.Length; i++) more[i] = Spawner(i + 2);
RunSpawners(4f, more);
// Reads whether Blast 1 has been destroyed once the ninth spawner has parked. Blast 2 should be
// inactive but not destroyed.
Console.WriteLine($"after a ninth is parked: Blast 1 destroyed {first == null}, Blast 2 parked and kept {more[0] != null && !more[0].activeSelf}");

Console.WriteLine("== VetterliLifter (lowerSpeed 3)");
var vetterli = Make("Vetterli", active: false);
var rifle = vetterli.AddComponent<BoltActionRifle>();
var lifter = Make("Lifter", vetterli.transform);
// The proxy round is the magazine's only child, and the stub's UpdateBulletDisplay sets each
// child's activeSelf to !HideAllProxies.
var magazine = Make("Magazine", vetterli.transform).AddComponent<FVRFireArmMagazine>();
var round = Make("Proxy Round", magazine.transform);
var vetterliLifter = vetterli.AddComponent<VetterliLifter>();
vetterliLifter.lifterTransform = lifter.transform;
vetterliLifter.magazine = magazine;
// The lifter's two end positions, 0.02 apart on Y.
vetterliLifter.downPosition = new Vector3(0f, -0.01f, 0f);
vetterliLifter.upPosition = new Vector3(0f, 0.01f, 0f);
vetterli.SetActive(true);
// Sets the rifle's handle state and BoltLerp as the game would, holds them for the given seconds,
// then prints. A null label runs without printing.
void Bolt(BoltActionRifle_Handle.BoltActionHandleState state, float lerp, float seconds, string label)
{
    rifle.CurBoltHandleState = state;
    rifle.BoltLerp = lerp;
    Run(seconds);
    if (label != null) Console.WriteLine($"{label}: lifter {lifter.transform.localPosition}, proxy round shown {round.activeSelf}");
}
Bolt(BoltActionRifle_Handle.BoltActionHandleState.Forward, 0f, 0.1f, "closed");
Bolt(BoltActionRifle_Handle.BoltActionHandleState.Mid, 0.5f, 0.1f, "bolt half back");
Bolt(BoltActionRifle_Handle.BoltActionHandleState.Rear, 1f, 0.5f, "bolt fully back");
Bolt(BoltActionRifle_Handle.BoltActionHandleState.Mid, 0.5f, 0.1f, "bolt half forward");
// These two holds make 0.5 s with the bolt closed, printed at 0.15 s and at the end.
Bolt(BoltActionRifle_Handle.BoltActionHandleState.Forward, 0f, 0.15f, "closed 0.15 s");
Bolt(BoltActionRifle_Handle.BoltActionHandleState.Forward, 0f, 0.35f, "closed 0.5 s");

Console.WriteLine("== VetterliCycloneLifter");
var cyclone = Make("Cyclone", active: false);
var weapon = cyclone.AddComponent<ClosedBoltWeapon>();
var bolt = Make("Bolt", cyclone.transform).AddComponent<ClosedBolt>();
// The bolt runs from Z 0 forward to -0.1 at the rear, so the Slide targets are fractions of that
// travel: -0.01 is 10% back, -0.06 is 60%, -0.09 is 10% forward from the rear.
bolt.m_boltZ_forward = 0f;
bolt.m_boltZ_rear = -0.1f;
weapon.Bolt = bolt;
var cycloneMagazine = Make("Magazine", cyclone.transform).AddComponent<FVRFireArmMagazine>();
var cycloneRound = Make("Proxy Round", cycloneMagazine.transform);
var driver = cyclone.AddComponent<VetterliCycloneLifter>();
driver.rifle = weapon;
driver.bolt = bolt;
driver.magazine = cycloneMagazine;
driver.lifterTransform = Make("Lifter", cyclone.transform).transform;
driver.upPosition = new Vector3(0f, 0.01f, 0f);
driver.boltTransform = Make("Bolt Body", cyclone.transform).transform;
driver.boltRearPos = new Vector3(0f, 0f, -0.08f);
driver.boltHandle = Make("Bolt Handle", cyclone.transform).transform;
driver.boltHandleRearRot = new Vector3(0f, 0f, 60f);
driver.hammer = Make("Hammer", cyclone.transform).transform;
driver.hammerBackPos = new Vector3(0f, 0f, -0.01f);
driver.boltDeadzone = 0.005f;
cyclone.SetActive(true);
void Report(string label) => Console.WriteLine($"{label}: bolt body {driver.boltTransform.localPosition}, handle {driver.boltHandle.localEulerAngles}, " +
    $"hammer {driver.hammer.localPosition}, lifter {driver.lifterTransform.localPosition}, proxy round shown {cycloneRound.activeSelf}");
void Slide(float toZ, float seconds)
{
    // The hand draws the bolt at an even speed.
    float fromZ = bolt.m_boltZ_current;
    // The cast truncates, so a time under one Frame gives no steps. Because i ends at frames, the
    // last step lands exactly on toZ.
    int frames = (int)(seconds / Frame);
    for (int i = 1; i <= frames; i++)
    {
        bolt.m_boltZ_current = fromZ + (toZ - fromZ) * i / frames;
        EngineLoop.Step(Frame);
    }
}
// One frame, so the driver's Start and first Update run before the first report.
Run(Frame);
Report("forward");
Slide(-0.01f, 0.1f);
Report("10% back");
Slide(-0.06f, 0.2f);
Report("60% back");
Slide(-0.1f, 0.2f);
// Holds the bolt at the rear for 0.3 s after the slide.
Run(0.3f);
Report("at the rear");
Slide(-0.09f, 0.05f);
Report("10% forward again");
Slide(0f, 0.3f);
Run(0.3f);
Report("forward again");

Console.WriteLine("== RollingBlockModded");
var block = Make("Rolling Block", active: false).AddComponent<RollingBlockModded>();
var chamber = Make("Chamber", block.transform).AddComponent<FVRFireArmChamber>();
chamber.ProxyRound = Make("Proxy Round", chamber.transform).transform;
chamber.IsFull = true;
block.Chamber = chamber;
// Closed at 0° and open at 60°. The base FVRUpdate swings 360° a second, so a full swing takes 1/6
// s.
block.BreachBlockRots = new Vector2(0f, 60f);
block.gameObject.SetActive(true);
var hand = new FVRViveHand();
// The touchpad reads down for one UpdateInteraction call only, then up on every frame after, as a
// single press. Each frame calls UpdateInteraction before the step.
void Press(float touchpadY, float seconds)
{
    hand.Input.TouchpadDown = true;
    hand.Input.TouchpadAxes = new Vector2(0f, touchpadY);
    block.UpdateInteraction(hand);
    hand.Input.TouchpadDown = false;
    for (float t = 0f; t < seconds; t += Frame)
    {
        block.UpdateInteraction(hand);
        EngineLoop.Step(Frame);
    }
}
// y -1 is a press in the lower half. 0.05 s is less than the 1/6 s a full swing takes at the base
// rate, so the block is caught partway.
Press(-1f, 0.05f);
Console.WriteLine($"opening: block at {block.m_curBreachRot:F0} deg, round at {chamber.ProxyRound.localPosition}");
// y 0 fails the base class's y > 0 test for closing.
Press(0f, 0.3f);
Console.WriteLine($"open: round at {chamber.ProxyRound.localPosition}, still chambered {chamber.IsFull}, open for gas-out {block.IsBreachOpenForGasOut}");
// y 1 is in the upper half, which the base UpdateInteraction takes as the close press for an open
// breech.
Press(1f, 0.3f);
Console.WriteLine($"closed: round at {chamber.ProxyRound.localPosition}, still chambered {chamber.IsFull}");
chamber.IsSpent = true;
// Euler(-90, 0, 0) turns local +Z to world up, since y' = -z·sin(-90°) = z. The muzzle points up
// and the breech's rear points down.
block.transform.rotation = Quaternion.Euler(-90f, 0f, 0f);
Console.WriteLine("fired, muzzle up (rear down):");
Press(-1f, 0.5f);
Console.WriteLine($"open: chamber full {chamber.IsFull}, round back at {chamber.ProxyRound.localPosition}");
