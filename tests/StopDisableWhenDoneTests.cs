using System.Linq;
using UnityEngine;
using Xunit;

public class StopDisableWhenDoneTests : SceneTest
{
    // A spawner as a prefab holds it: a plain root and a child with the root system (1 s, no loop)
    // and the script. Left inactive, for the test to add parts first.
    static GameObject Spawner()
    {
        var root = Make("Spawner", active: false);
        var core = Make("Core", root.transform);
        System(core, 1f);
        core.AddComponent<StopDisableWhenDone>();
        return root;
    }

    static ParticleSystem System(GameObject go, float duration, bool loop = false)
    {
        var ps = go.AddComponent<ParticleSystem>();
        var main = ps.main;
        main.loop = loop;
        main.duration = duration;
        return ps;
    }

    [Fact]
    public void ParksTheSpawnerOnceEverySystemHasBeenDoneForParkDelay()
    {
        var camera = Make("Main Camera").AddComponent<Camera>();
        var spawner = Spawner();
        var embers = System(Make("Embers", spawner.transform), 2f);
        var main = embers.main;
        main.startDelay = new ParticleSystem.MinMaxCurve(0f, 0.1f);
        spawner.SetActive(true);
        embers.Play();
        Assert.Equal(DepthTextureMode.Depth, camera.depthTextureMode);

        // The embers, after a random delay of up to 0.1 s, end by 2.1 s; quiet for ParkDelay (2 s)
        // after that.
        Run(3.9f, spawner);
        Assert.True(spawner.activeSelf);
        Run(0.75f, spawner);
        Assert.False(spawner.activeSelf);
    }

    [Theory]
    [InlineData("looping system")]
    [InlineData("sound")]
    public void ALoopingSystemOrAPlayingSoundHoldsTheSpawner(string part)
    {
        var spawner = Spawner();
        var holder = Make(part, spawner.transform);
        if (part == "sound") holder.AddComponent<AudioSource>().PlayOneShot(new AudioClip { name = "long", length = 5f });
        else System(holder, 1f, loop: true).Play();
        spawner.SetActive(true);
        Run(6.9f, spawner);
        Assert.True(spawner.activeSelf);
    }

    [Fact]
    public void AMovingRibbonHoldsTheSpawnerUntilItsLastPointHasAgedOut()
    {
        var spawner = Spawner();
        var debris = Make("Debris", spawner.transform);
        debris.AddComponent<CryRibbon>().Lifetime = 0.5f;
        spawner.SetActive(true);
        // The debris flies for 3 s; its last point ages out at 3.5 s, then ParkDelay runs.
        for (float t = 0f; t < 3f; t += Frame)
        {
            debris.transform.localPosition += new Vector3(0f, 0.1f, 0f);
            Run(Frame, spawner);
        }
        Run(2.4f, spawner);
        Assert.True(spawner.activeSelf);
        Run(0.9f, spawner);
        Assert.False(spawner.activeSelf);
    }

    [Fact]
    public void KeepsEightParkedDestroyingTheOldestAndAReusedSpawnerLeavesTheList()
    {
        var spawners = Enumerable.Range(0, 10).Select(i => Spawner()).ToArray();
        spawners[0].SetActive(true);
        spawners[1].SetActive(true);
        Run(4f, spawners);
        Assert.False(spawners[1].activeSelf);

        // The second is reused, and keeps running while eight more are parked.
        var reused = spawners[1].transform.GetComponentsInChildren<ParticleSystem>(true)[0];
        var main = reused.main;
        main.loop = true;
        spawners[1].SetActive(true);
        foreach (var spawner in spawners.Skip(2)) spawner.SetActive(true);
        Run(4f, spawners);

        Assert.True(spawners[0] == null);
        Assert.True(spawners[1] != null && spawners[1].activeSelf);
        Assert.True(spawners[2] != null && !spawners[2].activeSelf);
    }

    [Fact]
    public void WithoutAParentOrUnderAParticleSystemItOnlyDisablesItself()
    {
        var lone = Make("Lone", active: false);
        System(lone, 1f);
        var loneScript = lone.AddComponent<StopDisableWhenDone>();
        var parent = Make("Parent", active: false);
        System(parent, 1f);
        var sub = Make("Sub", parent.transform);
        System(sub, 1f);
        var subScript = sub.AddComponent<StopDisableWhenDone>();
        lone.SetActive(true);
        parent.SetActive(true);
        Run(4f, lone, parent);

        Assert.False(loneScript.enabled);
        Assert.False(subScript.enabled);
        Assert.True(lone.activeSelf);
        Assert.True(parent.activeSelf);
    }
}
