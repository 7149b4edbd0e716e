using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The pure rules audio, animation and effects (and the game around them) rest on.</summary>
public class RulesTests : SceneTest
{
    internal static AudioAsset.OutcomeAudioConfig Sound(string clip, float weight, float pitch = 1f, float volume = 1f)
    {
        return new AudioAsset.OutcomeAudioConfig
        {
            weight = weight,
            element = new AudioAsset.AudioConfig
            {
                audioClip = AudioClip.Create(clip, 4410, 1, 44100, false),
                pitchRange = new Vector2(pitch, pitch + 0.1f),
                volumeRange = new Vector2(volume, volume + 0.1f),
            },
        };
    }

    static void AssertClose(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-4f, $"expected {expected}, got {actual}");

    [Fact]
    public void WeightedRandomDrawsByRunningTotalsBoundaryRollsAndAddedOutcomesReplacePresets()
    {
        var random = new AudioAsset.WeightedRandomAudioConfig { outcomes = new[] { Sound("A", 1f), Sound("B", 3f), Sound("C", 2f) } };
        var counts = Enumerable.Range(0, 6000).GroupBy(_ => random.GetRandomElement().audioClip.name).ToDictionary(g => g.Key, g => g.Count());

        Assert.Equal(new[] { 1f, 4f, 6f }, (float[])Get(random, "cumulatedWeights"));
        Assert.InRange(counts["A"], 850, 1150);
        Assert.InRange(counts["B"], 2800, 3200);
        Assert.InRange(counts["C"], 1800, 2200);

        // A roll equal to a running total is an exact binary-search hit: it picks the outcome whose
        // weight closes that total. The weights are made from the roll the seed will give.
        Random.InitState(3);
        float roll = Random.value;
        Assert.True(roll >= 0.5f, "this seed must roll at least 0.5, so that 1 - roll is exact");
        var edge = new AudioAsset.WeightedRandomAudioConfig { outcomes = new[] { Sound("Low", roll), Sound("High", 1f - roll) } };
        Random.InitState(3);
        Assert.Equal("Low", edge.GetRandomElement().audioClip.name);

        // Once an outcome is added, only the added ones are drawn.
        random.AddOutcome(Sound("Added", 1f).element, 1f);
        Assert.All(Enumerable.Range(0, 50), _ => Assert.Equal("Added", random.GetRandomElement().audioClip.name));
    }

    class NumberConfig : WeightedRandomConfig<int>
    {
        public override Outcome<int>[] GetOutcomes() => new[] { new Outcome<int>(5, 0f), new Outcome<int>(7, 1f) };
    }

    [Fact]
    public void WeightedRandomConfigDrawsFromItsOutcomesOnceEnabled()
    {
        var config = ScriptableObject.CreateInstance<NumberConfig>();

        Assert.All(Enumerable.Range(0, 50), _ => Assert.Equal(7, config.GetRandomElement()));
        Assert.DoesNotContain("[Error]", log.ToString());
    }

    [Fact]
    public void MathHelperPlacesInFrontAndTurnsTopDownAndTiltsAJointAcrossTheHitDirection()
    {
        // RoomDirector places the map portal in front of the camera, at the camera's height.
        var viewer = new GameObject("Viewer").transform;
        viewer.SetPositionAndRotation(new Vector3(1f, 2f, 3f), Quaternion.Euler(30f, 90f, 0f));
        AssertClose(new Vector3(6f, 2f, 3f), MathHelper.GetPointInFront(viewer, 5f));

        // Things turn toward their target at a capped speed in degrees per second, heights ignored.
        HostLoop.RunFrame(0.5f);
        Vector3 target = new Vector3(10f, 5f, 0f);
        AssertClose(Quaternion.Euler(0f, 45f, 0f) * Vector3.forward, MathHelper.RotateTowardTopDown(Vector3.zero, target, Vector3.forward, 90f) * Vector3.forward);
        AssertClose(Vector3.right, MathHelper.RotateTowardTopDown(Vector3.zero, target, Vector3.forward, 1000f) * Vector3.forward);

        // Enemy hits: as a local rotation, it turns the joint about the world axis across the hit
        // direction and the joint's up.
        var joint = new GameObject("Joint").transform;
        joint.rotation = Quaternion.Euler(0f, 90f, 0f);
        Vector3 hit = new Vector3(1f, 0f, 1f);
        Quaternion local = MathHelper.Direction2LocalRotation(hit, joint, 40f);
        AssertClose(Quaternion.AngleAxis(40f, Vector3.Cross(hit, joint.up)) * joint.rotation * Vector3.forward, joint.rotation * local * Vector3.forward);

        // A segment from inside the unit circle crosses it once, at its exit; one wholly inside
        // crosses it only as a continuous line.
        Vector2 first = Vector2.zero, second = Vector2.zero;
        Assert.Equal(1, MathHelper.LineCircleIntersection(ref first, ref second, new Vector2(0.5f, 0f), new Vector2(3f, 0f), Vector2.zero, 1f));
        Assert.Equal(new Vector2(1f, 0f), first);
        Assert.Equal(0, MathHelper.LineCircleIntersection(ref first, ref second, new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f), Vector2.zero, 1f));
        Assert.Equal(2, MathHelper.LineCircleIntersection(ref first, ref second, new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f), Vector2.zero, 1f, true));
        Assert.Equal((new Vector2(-1f, 0f), new Vector2(1f, 0f)), (first, second));
    }

    [Fact]
    public void RandomIndexWrapsAroundAndShuffleKeepsTheElementsBeforeItsStart()
    {
        int[] array = { 0, 1, 2, 3, 4 };
        List<int> list = array.ToList();
        var starts = new HashSet<int>();
        for (int seed = 0; seed < 20; seed++)
        {
            Random.InitState(seed);
            int start = Random.Range(0, array.Length);
            starts.Add(start);
            int expected = start == 2 || start == 3 ? 3 : 1;
            Random.InitState(seed);
            Assert.Equal(expected, array.GetRandomIndex(x => x % 2 == 1));
            Random.InitState(seed);
            Assert.Equal(expected, list.GetRandomIndex(x => x % 2 == 1));
        }
        Assert.Contains(4, starts);
        Assert.Equal(-1, array.GetRandomIndex(x => x > 9));
        Assert.Equal(-1, list.GetRandomIndex(x => x > 9));

        int[] shuffled = Enumerable.Range(0, 10).ToArray();
        List<int> shuffledList = Enumerable.Range(0, 10).ToList();
        shuffled.Shuffle(4);
        shuffledList.Shuffle(4);
        foreach (IList<int> result in new IList<int>[] { shuffled, shuffledList })
        {
            Assert.Equal(new[] { 0, 1, 2, 3 }, result.Take(4));
            Assert.Equal(Enumerable.Range(4, 6), result.Skip(4).OrderBy(x => x));
            Assert.NotEqual(Enumerable.Range(4, 6), result.Skip(4));
        }
    }
}
