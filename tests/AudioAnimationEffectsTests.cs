/*
 * Drives the game's audio, animation, keyframe tools and effects through the scene host, and
 * checks their results against game time. Tests build their objects in code, mostly after
 * StartGame, and often set or read private fields by name through Set and Get. They then advance
 * time with RunFrame, RunFor or RunUntil and compare what they see. Helpers build one-slot
 * keyframes, animations from (duration, ease, keyframe) tuples, and a three-transform rig whose
 * alternate index sends Left's slot to Right. Poses are compared within small tolerances, and
 * every test ends with AssertNoException.
 */
using System.IO;
using System.Linq;
using CYVELIA.Animation;
using DG.Tweening;
using UnityEngine;
using Xunit;

/// <summary>Audio, the animation system and keyframe tool, and the effects.</summary>
public class AudioAnimationEffectsTests : SceneTest
{
    /// <summary>
    /// Elapsed times in the animation checks are measured on the game clock, so they follow the
    /// host's simulated frames rather than wall time.
    /// </summary>
    float Now => Game.time.GetTime();

    /// <summary>
    /// Advances the host by exactly one FrameTime step, for checks that need the result of a single
    /// update.
    /// </summary>
    void RunFrame() => HostLoop.RunFrame(FrameTime);

    /// <summary>
    /// Two positions count as equal when they are less than 0.001 apart, which absorbs float error
    /// from easing and transform math.
    /// </summary>
    static void AssertClose(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");

    /// <summary>
    /// Rotations are compared by the angle between them (under 0.1 degree), and a failure prints
    /// Euler angles, which are easier to read than raw quaternions.
    /// </summary>
    static void AssertClose(Quaternion expected, Quaternion actual) => Assert.True(Quaternion.Angle(expected, actual) < 0.1f, $"expected {expected.eulerAngles}, got {actual.eulerAngles}");

    /// <summary>
    /// Checks a whole local pose in the shape that Pose writes it: a position, a rotation about Y
    /// only, and a uniform scale.
    /// </summary>
    static void AssertPose(Transform transform, Vector3 position, float yaw, float scale)
    {
        AssertClose(position, transform.localPosition);
        AssertClose(Quaternion.Euler(0f, yaw, 0f), transform.localRotation);
        AssertClose(Vector3.one * scale, transform.localScale);
    }

    // ---------- Audio ----------

    [Fact]
    public void MusicPlaysAtStartAndTheTestKeyPlaysWeightedVariations()
    {
        // Music is expected to be playing as soon as the game starts, with no frames run first.
        StartGame();
        // Get reads the director's private musicAudioSource field by name.
        var music = (AudioSource)Get(Game.audioDirector, "musicAudioSource");
        Assert.Equal(("Blank", true, true), (music.clip.name, music.isPlaying, music.loop));
        Assert.Equal(0.5f, music.volume, 5);
        // The pitch is only checked to lie within 0.9 to 1.1, not against one exact value.
        Assert.InRange(music.pitch, 0.9f, 1.1f);

        // The tester's fields are filled in code right after AddComponent, before any frame runs,
        // so the first T press already sees them.
        var tester = new GameObject("AudioTest").AddComponent<AudioTest>();
        tester.audioSource = tester.gameObject.AddComponent<AudioSource>();
        tester.audioAsset = ScriptableObject.CreateInstance<AudioAsset>();
        tester.audioAsset.delay = 1f;
        // Two outcomes, Low and High, with first numbers 1 and 3; the count check further down
        // expects High about three presses in four.
        tester.audioAsset.audioConfigs = new AudioAsset.WeightedRandomAudioConfig { outcomes = new[] { RulesTests.Sound("Low", 1f, 0.5f, 0.2f), RulesTests.Sound("High", 3f, 1.5f, 0.8f) } };
        int highCount = 0;
        for (int i = 0; i < 40; i++)
        {
            // The pitch before the press is kept so that each play can be required to set a new
            // pitch.
            float lastPitch = tester.audioSource.pitch;
            Press(KeyCode.T);
            AudioSource source = tester.audioSource;
            bool isHigh = source.clip.name == "High";
            highCount += isHigh ? 1 : 0;
            // Each play's pitch and volume are expected in a band 0.1 wide above the outcome's
            // numbers, e.g. High gives pitch 1.5 to 1.6 and volume 0.8 to 0.9.
            Assert.InRange(source.pitch, isHigh ? 1.5f : 0.5f, isHigh ? 1.6f : 0.6f);
            Assert.InRange(source.volume, isHigh ? 0.8f : 0.2f, isHigh ? 0.9f : 0.3f);
            Assert.NotEqual(lastPitch, source.pitch);
            Assert.False(source.loop);
        }
        // At 3 in 4 the expected count is 30 of 40; the 22 to 38 window leaves room for the random
        // spread.
        Assert.InRange(highCount, 22, 38);

        // The clip lasts at most 0.2 s; the asset's delay keeps it playing for a second first.
        RunFor(0.9f);
        Assert.True(tester.audioSource.isPlaying);
        // At 1.3 s both the 1 s delay and the clip's at most 0.2 s have passed, so playback must
        // be over.
        RunFor(0.4f);
        Assert.False(tester.audioSource.isPlaying);
        AssertNoException();
    }

    // ---------- Animation ----------

    static SvAnimationKeyFrame Pose(int transformIndex, Vector3 position, float yaw, float scale)
    {
        // Init(1) makes room for exactly one slot; slot 0 is written for the given transform index
        // with position, rotation and scale all marked present.
        var keyFrame = ScriptableObject.CreateInstance<SvAnimationKeyFrame>();
        keyFrame.Init(1);
        keyFrame.WriteFromData(0, transformIndex, true, position, true, Quaternion.Euler(0f, yaw, 0f), true, Vector3.one * scale, false);
        return keyFrame;
    }

    /// <summary>
    /// Each step gets the same overshoot, 1.70158; among the eases used here, Linear and OutQuad,
    /// it has no effect.
    /// </summary>
    static SvAnimation Animation(bool isLooping, int loopingStepIndex, params (float duration, Ease ease, SvAnimationKeyFrame keyFrame)[] steps)
    {
        var animation = ScriptableObject.CreateInstance<SvAnimation>();
        animation.isLooping = isLooping;
        animation.loopingStepIndex = loopingStepIndex;
        // The tuples are turned into steps in their given order, so the index in loopingStepIndex
        // counts from the first tuple.
        animation.steps = steps.Select(s => new SvAnimationStep { duration = s.duration, easing = s.ease, overshoot = 1.70158f, keyFrame = s.keyFrame }).ToArray();
        return animation;
    }

    /// <summary>A rig whose motion transforms are [Rig, Left, Right], with Right the alternate of Left.</summary>
    static (AnimationSystem system, Transform left, Transform right) NewRig()
    {
        // The rig stays inactive while its fields are set, so the AnimationSystem runs its
        // activation callbacks only after motionRoots and the index arrays are in place.
        var rig = new GameObject("Rig");
        rig.SetActive(false);
        var left = new GameObject("Left").transform;
        left.SetParent(rig.transform, false);
        var right = new GameObject("Right").transform;
        right.SetParent(rig.transform, false);
        var system = rig.AddComponent<AnimationSystem>();
        system.motionRoots = new[] { rig.transform };
        system.presetMotionTransforms = new Transform[0];
        // Base index 1 is Left and alternate index 2 is Right, following the [Rig, Left, Right]
        // order.
        system.transformIndexesBase = new[] { 1 };
        system.transformIndexesAlt = new[] { 2 };
        rig.SetActive(true);
        return (system, left, right);
    }

    // Step durations are not whole frames, so no frame lands on a step boundary.
    readonly SvAnimationKeyFrame reach = Pose(1, new Vector3(2f, 0f, 0f), 90f, 2f);
    /// <summary>
    /// reach moves transform 1 (Left) to x 2, yaw 90, scale 2; rest moves it to y 1, yaw 0, scale
    /// 1.
    /// </summary>
    readonly SvAnimationKeyFrame rest = Pose(1, new Vector3(0f, 1f, 0f), 0f, 1f);
    /// <summary>
    /// As a property, wave builds a new animation on every read: 0.75 s Linear to reach, then 0.55
    /// s OutQuad to rest, 1.3 s in all.
    /// </summary>
    SvAnimation wave => Animation(false, 0, (0.75f, Ease.Linear, reach), (0.55f, Ease.OutQuad, rest));

    [Fact]
    public void AnimationStepsFollowTheirEasingMirrorOntoAlternateIndexesAndLoopFromTheLoopingStep()
    {
        StartGame();
        var (system, left, right) = NewRig();
        int ends = 0;
        float start = Now;
        system.PlayAnimation(wave, () => ends++);

        RunUntil(() => Now - start >= 0.4f);
        // In the Linear step x grows as 2·t/0.75; at t = 0.4 that is about 1.067.
        Assert.Equal(2f * (Now - start) / 0.75f, left.localPosition.x, 3);
        RunUntil(() => Now - start > 0.75f);
        // Once past 0.75 s the first step is over, and Left holds reach exactly.
        AssertPose(left, new Vector3(2f, 0f, 0f), 90f, 2f);
        RunUntil(() => Now - start >= 1.05f);
        float p = (Now - start - 0.75f) / 0.55f;
        // OutQuad maps progress p to 1−(1−p)². At t = 1.05, p = 0.3/0.55 ≈ 0.545, the eased value
        // is ≈ 0.793, and x = 2 − 2·0.793 ≈ 0.413.
        Assert.Equal(2f - 2f * (1f - (1f - p) * (1f - p)), left.localPosition.x, 3);
        // The callback must not fire before the 1.3 s total.
        Assert.Equal(0, ends);
        // The end callback fires once, within a second of the last check.
        RunUntil(() => ends == 1, 1f, "the callback");
        AssertPose(left, new Vector3(0f, 1f, 0f), 0f, 1f);

        // Mirrored on the alternate indexes: Right takes Left's keyframe with x and yaw negated.
        start = Now;
        system.PlayAnimation(wave, isMirrored: true, isUsingAltIndexes: true);
        RunUntil(() => Now - start > 0.75f);
        // Right takes the mirrored reach while Left keeps the rest pose from the first run, so the
        // alternate indexes send the slot to Right instead of also moving Left.
        AssertPose(right, new Vector3(-2f, 0f, 0f), -90f, 2f);
        AssertPose(left, new Vector3(0f, 1f, 0f), 0f, 1f);
        // This passes the 1.3 s end of the mirrored run, so it does not overlap the looping run
        // below.
        RunFor(0.6f);

        // The loop re-schedules from step 1: later passes run step 1 alone, so Left stays at rest.
        int loops = 0;
        // In the looping run the first pass takes 0.35 + 0.35 s, and the callback counts each
        // finished pass.
        system.PlayAnimation(Animation(true, 1, (0.35f, Ease.Linear, reach), (0.35f, Ease.Linear, rest)), () => loops++);
        RunUntil(() => loops == 1, 1f, "the first pass");
        float firstPassEnd = Now, furthest = 0f;
        RunUntil(() => { furthest = Mathf.Max(furthest, left.localPosition.x); return loops == 3; }, 2f, "two more passes");
        // Two later passes of only step 1 take 2 × 0.35 = 0.7 s; the window up to 0.9 s allows for
        // whole frames.
        Assert.InRange(Now - firstPassEnd, 0.7f, 0.9f);
        // The furthest x seen after the first pass stays 0, so reach (x 2) is never replayed.
        Assert.Equal(0f, furthest, 4);
        AssertNoException();
    }

    [Fact]
    public void ZeroDurationLastStepsEndTheirAnimationAndKeyFramesKeepTheTransformIndexGiven()
    {
        StartGame();
        var (system, left, right) = NewRig();
        int ends = 0;
        // A timed step followed by two zero-duration steps still fires the callback and ends on
        // the last of them, reach.
        system.PlayAnimation(Animation(false, 0, (0.35f, Ease.Linear, rest), (0f, Ease.Linear, rest), (0f, Ease.Linear, reach)), () => ends++);
        RunUntil(() => ends == 1, 1f, "the timed animation's end");
        AssertPose(left, new Vector3(2f, 0f, 0f), 90f, 2f);
        // With only zero-duration steps the callback still fires, and Left lands on the last
        // keyframe, rest.
        system.PlayAnimation(Animation(false, 0, (0f, Ease.Linear, reach), (0f, Ease.Linear, rest)), () => ends++);
        RunUntil(() => ends == 2, 1f, "the snapping animation's end");
        AssertPose(left, new Vector3(0f, 1f, 0f), 0f, 1f);

        // Left's pose written for slot 0 as transform 2 moves Right, not the rig (transform 0).
        var copy = ScriptableObject.CreateInstance<SvAnimationKeyFrame>();
        copy.Init(1);
        // Records Left's current local pose (rest) into slot 0, tagged with transform index 2.
        copy.WriteFromTransform(0, 2, left);
        // The pose is checked right after the call, with no frame run, so PlayKeyFrame is expected
        // to apply it at once.
        system.PlayKeyFrame(copy);
        AssertPose(right, new Vector3(0f, 1f, 0f), 0f, 1f);
        // The rig root (transform 0) must stay where it was.
        Assert.Equal(Vector3.zero, system.transform.localPosition);
        AssertNoException();
    }

    [Fact]
    public void AnimationToolsSaveTPoseAndChangedTransformsAndTheirHotkeysPausePlaybackAndStopItComplete()
    {
        StartGame();
        var (system, left, right) = NewRig();
        // Left's position before the tools start is the value expected in the T-pose file.
        left.localPosition = new Vector3(0f, 1f, 0f);
        var toolsObject = new GameObject("Hero");
        // The tools object is configured while inactive and activated only after every field is
        // set.
        toolsObject.SetActive(false);
        var tools = toolsObject.AddComponent<AnimationTools>();
        tools.animationSystem = system;
        tools.keyFramesFolder = Path.Combine(runFolder, "Keyframes");
        tools.keyFrameSuffix = "Wave";
        tools.isTesting = tools.completeOnStop = true;
        (tools.test1, tools.pause, tools.resume, tools.stop, tools.testKf) = (KeyCode.A, KeyCode.P, KeyCode.R, KeyCode.X, KeyCode.K);
        tools.testAnimation = wave;
        toolsObject.SetActive(true);
        // Saved files are read back from the keyframes folder under names built from the object's
        // name "Hero" and a suffix.
        SvAnimationKeyFrame Read(string name) => JsonUtility.FromJson<SvAnimationKeyFrame>(File.ReadAllText(Path.Combine(tools.keyFramesFolder, $"Animation-KeyFrame-Hero-{name}.json")));

        // T saves the T-pose with all three transforms, indexes 0, 1 and 2.
        Press(KeyCode.T);
        left.localPosition = new Vector3(0f, 3f, 0f);
        // After Left moves to y 3, S saves only the changed transform (index 1), with only its
        // position marked, as an absolute pose.
        Press(KeyCode.S);
        tools.saveKeyFrameAsTranslation = true;
        // With saveKeyFrameAsTranslation set, S saves the offset from the T-pose instead: (0,3,0)
        // − (0,1,0) = (0,2,0).
        Press(KeyCode.S);

        // Three files result: TPose, Wave-0 and Wave-1, with the suffix numbered on each S save.
        Assert.Equal(3, Directory.GetFiles(tools.keyFramesFolder).Length);
        SvAnimationKeyFrame tPose = Read("TPose");
        Assert.Equal(new[] { 0, 1, 2 }, tPose.transformIndexes);
        Assert.Equal(new Vector3(0f, 1f, 0f), tPose.positions[1]);
        SvAnimationKeyFrame moved = Read("Wave-0");
        Assert.Equal(new[] { 1 }, moved.transformIndexes);
        Assert.Equal((true, false, false), (moved.hasPositions[0], moved.hasRotations[0], moved.hasScales[0]));
        Assert.Equal((false, new Vector3(0f, 3f, 0f)), (moved.isTranslation, moved.positions[0]));
        SvAnimationKeyFrame offset = Read("Wave-1");
        Assert.Equal((true, new Vector3(0f, 2f, 0f)), (offset.isTranslation, offset.positions[0]));

        // Hotkeys (the system updates before the tools each frame): a pause shifts the schedule by
        // the paused time, and stopping completes to the last keyframe.
        left.localPosition = Vector3.zero;
        // A plays testAnimation, which is wave, from Left at zero.
        Press(KeyCode.A);
        float start = Now;
        RunUntil(() => Now - start >= 0.3f);
        Press(KeyCode.P);
        float pausedAt = Now, pausedX = left.localPosition.x;
        RunFor(0.5f);
        Press(KeyCode.R);
        // Over 0.5 s of pause, Left's x does not move.
        Assert.Equal(pausedX, left.localPosition.x);
        float pausedFor = Now - pausedAt;
        RunFrame();
        // Taking the pause out of the elapsed time gives the animation's own time, so x still
        // follows 2·t/0.75 in the first, Linear step.
        Assert.Equal(2f * (Now - start - pausedFor) / 0.75f, left.localPosition.x, 3);
        Press(KeyCode.X);
        // X with completeOnStop set jumps straight to the last keyframe, rest, checked before any
        // frame runs.
        AssertPose(left, new Vector3(0f, 1f, 0f), 0f, 1f);
        RunFor(0.3f);
        // Nothing resumes after the stop.
        AssertPose(left, new Vector3(0f, 1f, 0f), 0f, 1f);
        tools.testKeyFrame = moved;
        Press(KeyCode.K);
        // K plays testKeyFrame, here the absolute Wave-0 pose, so Left goes to y 3 and Right,
        // which has no slot in it, stays at zero.
        Assert.Equal(new Vector3(0f, 3f, 0f), left.localPosition);
        Assert.Equal(Vector3.zero, right.localPosition);
        AssertNoException();
    }

    // ---------- Effects ----------

    static Effect NewEffect(string name, float duration, float doneDelay = 0f, Transform parent = null)
    {
        var gameObject = new GameObject(name);
        // Without a parent the object is marked as an asset so it serves as a prefab, and
        // AnimateFromPosition returns a new copy of it. With a parent it becomes a child effect.
        if (parent == null) HostLoop.MarkAsAsset(gameObject);
        else gameObject.transform.SetParent(parent, false);
        var effect = gameObject.AddComponent<Effect>();
        GameScene.Set(effect, "duration", duration);
        GameScene.Set(effect, "doneDelay", doneDelay);
        // The single ParticleSystem sits on the effect's own object and is its only delayed
        // particle system.
        GameScene.Set(effect, "delayedParticleSystems", new[] { gameObject.AddComponent<ParticleSystem>() });
        return effect;
    }

    [Fact]
    public void EffectRunsItsSubEffectChainThenIsCachedAndAChildEffectEndsWithItsThing()
    {
        StartGame();
        // Spark lasts 0.5 s with a 0.25 s done delay, and its end sub-effect Smoke, a child, lasts
        // 0.5 s. Aura has no duration, a 0.25 s done delay and detaches when done.
        Effect sparkPrefab = NewEffect("Spark", 0.5f, 0.25f);
        GameScene.Set(sparkPrefab, "onEndSubEffect", NewEffect("Smoke", 0.5f, parent: sparkPrefab.transform));
        Effect auraPrefab = NewEffect("Aura", 0f, 0.25f);
        GameScene.Set(auraPrefab, "doneIsDetach", true);

        Effect spark = sparkPrefab.AnimateFromPosition(new Vector3(1f, 2f, 3f));
        GameObject smoke = spark.transform.GetChild(0).gameObject;
        // The returned effect is a new instance, not the prefab itself.
        Assert.NotSame(sparkPrefab, spark);
        Assert.Equal(new Vector3(1f, 2f, 3f), spark.transform.position);
        RunFor(0.4f);
        Assert.False(smoke.activeSelf);
        RunFor(0.2f);
        // Smoke is off at 0.4 s and on at 0.6 s, so it starts when Spark's 0.5 s duration ends.
        Assert.True(smoke.activeSelf);
        RunFor(0.5f);
        Assert.False(spark.GetComponent<ParticleSystem>().IsAlive(false));
        Assert.True(spark != null);
        RunFor(0.3f);
        // At 1.1 s the particles are no longer alive and the instance still exists. By 1.4 s
        // Unity's == null reports it gone.
        Assert.True(spark == null);

        var anchor = new GameObject("Anchor").transform;
        anchor.SetPositionAndRotation(new Vector3(5f, 0f, 0f), Quaternion.Euler(0f, 90f, 0f));
        Effect attached = auraPrefab.AnimateFromTransform(anchor, true, Vector3.forward);
        Effect placed = auraPrefab.AnimateFromTransform(anchor, false, Vector3.forward);
        Assert.Same(anchor, attached.transform.parent);
        Assert.Null(placed.transform.parent);
        AssertClose(new Vector3(6f, 0f, 0f), attached.transform.position);
        // The anchor sits at x 5 and is turned 90° about Y, so a local forward offset (0,0,1)
        // becomes (1,0,0) in the world. Both auras land at (6,0,0), one parented to the anchor and
        // one not.
        AssertClose(new Vector3(6f, 0f, 0f), placed.transform.position);

        // A child effect on the enemy's kill ends with its death: detached, it outlives the enemy
        // by its done delay.
        scene.gruntModel.onKillEffect = new ThingEffect { effect = auraPrefab, attachPoint = Thing.AttachPoint.Torso, isChild = true, offset = Vector3.up };
        var enemy = (Enemy)scene.startRoom.nodes.OfType<CreateThingRoomNode>().Single().GetValue(null);
        RunUntil(() => scene.Show().Contains("["), 5f, "the enemy's word");
        // The screen shows the enemy's word as "[… / word]"; the text after " / " is typed to kill
        // it.
        Type(scene.Show().Split('[')[1].Split(']')[0].Split(" / ")[1]);
        Effect aura = enemy.limbs[0].transform.GetComponentInChildren<Effect>();
        // The aura sits under the first limb at the offset given.
        Assert.Equal(Vector3.up, aura.transform.localPosition);
        RunFor(0.8f);
        Assert.True(aura.GetComponent<ParticleSystem>().IsAlive(false));
        RunUntil(() => enemy == null, 1f, "the enemy's death");
        // When the enemy dies the aura is detached and its particles have stopped.
        Assert.True(aura != null && aura.transform.parent == null);
        Assert.False(aura.GetComponent<ParticleSystem>().IsAlive(false));
        RunFor(0.3f);
        // 0.3 s later, past the 0.25 s done delay, the aura is gone, while the two anchor auras
        // still exist.
        Assert.True(aura == null);
        Assert.True(attached != null && placed != null);
        AssertNoException();
    }

    [Fact]
    public void LightAfterImageLineAndDissolveEffectsAnimateTheirTargets()
    {
        StartGame();
        var light = new GameObject("Light").AddComponent<Light>();
        var lightEffect = light.gameObject.AddComponent<LightEffect>();
        GameScene.Set(lightEffect, "mLight", light);
        GameScene.Set(lightEffect, "colorConfig", new TweenConfigColor { duration = 1f, value = Color.red });
        GameScene.Set(lightEffect, "intensityConfigs", new[] { new TweenConfigFloat { duration = 0.5f, value = 3f }, new TweenConfigFloat { duration = 0.5f, value = 0f } });
        // Color goes to red over 1 s. Intensity goes to 3 in 0.5 s and then to 0 in 0.5 s. Range
        // goes to 20 over 1 s.
        GameScene.Set(lightEffect, "rangeConfigs", new[] { new TweenConfigFloat { duration = 1f, value = 20f } });

        // The slot past the drawn ones keeps the snapshot that left the trail; with one after-image
        // the in-between slots lead to it.
        var trail = new GameObject("Trail").AddComponent<AfterImageEffect>();
        // Five slots for trail, (2 after-images × (1 + 1 in-between) + 1), against 3 for blur, (1
        // × 2 + 1), as the position arrays below show.
        GameScene.Set(trail, "defaultConfig", new AfterImageEffect.Config { afterImageCount = 2, interImageCount = 1, isDisplayedOnStart = true, tintGradient = new Gradient() });
        var blur = new GameObject("Blur").AddComponent<AfterImageEffect>();
        GameScene.Set(blur, "defaultConfig", new AfterImageEffect.Config { afterImageCount = 1, interImageCount = 1, isDisplayedOnStart = true, tintGradient = new Gradient() });
        for (int x = 1; x <= 3; x++)
        {
            // Both objects are moved to x 1, 2 and 3 over three frames.
            trail.transform.position = blur.transform.position = new Vector3(x, 0f, 0f);
            RunFrame();
        }
        // Newest snapshot first, with a halfway point between each pair: 3, 2.5, 2, 1.5, 1.
        var trailPositions = new[] { new Vector3(3f, 0f, 0f), new Vector3(2.5f, 0f, 0f), new Vector3(2f, 0f, 0f), new Vector3(1.5f, 0f, 0f), new Vector3(1f, 0f, 0f) };
        Assert.Equal(trailPositions.Take(3), (Vector3[])Get(blur, "positions_"));
        Assert.Equal(trailPositions, (Vector3[])Get(trail, "positions_"));
        MaterialPropertyBlock Tint() => ((MaterialPropertyBlock[])Get(trail, "mpbs_"))[0];
        trail.ChangeGradient(new Gradient());
        // Keeps the tint block made by ChangeGradient, so it can be compared after the revert.
        MaterialPropertyBlock special = Tint();
        trail.Hide();
        trail.transform.position = new Vector3(9f, 0f, 0f);
        RunFrame();
        // While hidden, moving the object and running a frame leaves the snapshots unchanged.
        Assert.Equal(trailPositions, (Vector3[])Get(trail, "positions_"));
        // A revert while hidden still rebuilds the tints from the default gradient.
        trail.RevertGradientToDefault();
        Assert.NotSame(special, Tint());

        RunFor(0.4f);
        Assert.InRange(light.intensity, 2.5f, 3f);
        // At 0.4 s the values are only checked within ranges, which leaves room for the easing
        // curve.
        Assert.InRange(light.range, 14f, 16f);
        Assert.InRange(light.color.g, 0.4f, 0.6f);
        RunFor(0.6f);
        Assert.Equal(0f, light.intensity, 4);
        Assert.Equal(20f, light.range, 4);
        // After 1 s every tween has ended on its last value, so intensity is 0 from the second
        // config.
        Assert.Equal(Color.red, light.color);

        // Each start/end pair gets subLineCount segments strictly between its ends, the mesh's -Y
        // along the line (within the random variation).
        var tracer = new GameObject("Tracer").AddComponent<LineTracer>();
        tracer.lineMat = new Material(Shader.Find("Line"));
        tracer.TraceLines(new[] { Vector3.zero, new Vector3(7f, 0f, 0f), Vector3.zero, new Vector3(0f, 14f, 0f) });
        var matrices = (Matrix4x4[])Get(tracer, "lineMatrices");
        // 12 matrices, 6 for each start/end pair.
        Assert.Equal(12, matrices.Length);
        for (int j = 0; j < 6; j++)
        {
            Assert.Equal(new Vector3(j + 1f, 0f, 0f), matrices[j].MultiplyPoint3x4(Vector3.zero));
            // The segments sit at the 6 inner points that split each line into 7 parts: every unit
            // on the 7-long x line, and every 2 on the 14-long y line.
            Assert.Equal(new Vector3(0f, 2f * (j + 1f), 0f), matrices[6 + j].MultiplyPoint3x4(Vector3.zero));
            // The mesh's down axis points along its line, with a dot product above 0.99 after
            // normalizing.
            Assert.True(Vector3.Dot(matrices[j].MultiplyVector(Vector3.down).normalized, Vector3.right) > 0.99f);
            Assert.True(Vector3.Dot(matrices[6 + j].MultiplyVector(Vector3.down).normalized, Vector3.up) > 0.99f);
        }

        // In UI mode the screen points are placed in the world each frame, each time from the screen.
        var uiTracer = new GameObject("UiTracer").AddComponent<LineTracer>();
        uiTracer.lineMat = tracer.lineMat;
        GameScene.Set(uiTracer, "isUi", true);
        GameScene.Set(uiTracer, "isConstantUpdate", true);
        uiTracer.TraceLines(new[] { new Vector3(100f, 50f, 0f), new Vector3(800f, 50f, 0f) });
        for (int frame = 0; frame < 2; frame++)
        {
            RunFrame();
            // The first segment sits 1/7 of the way from 100 to 800 in screen x, which is 200,
            // placed at depth 10. It is checked again on the second frame.
            AssertClose(Camera.main.ScreenToWorldPoint(new Vector3(200f, 50f, 10f)), ((Matrix4x4[])Get(uiTracer, "lineMatrices"))[0].MultiplyPoint3x4(Vector3.zero));
        }

        // Bolts dissolve with the arrival config when they arrive (the kill that follows is
        // ignored), and with the kill config when killed in flight.
        scene.boltModel.onDeathDelay = 2f;
        GameScene.Set(scene.boltModel.prefab.GetComponent<ProjectileDissolveOnKill>(), "dissolveOnKillAmountTweenConfig", new TweenConfigFloat { duration = 0.3f, value = 0.5f });
        Projectile Bolt() { var bolt = (Projectile)Game.thingsDirector.GetThingInstance(scene.boltModel); bolt.StartThing(); return bolt; }
        Projectile arriving = Bolt(), killed = Bolt();
        RunFrame();
        // arriving gets a target one unit ahead and is cast, while killed is killed in flight.
        arriving.SetTargetPosition(arriving.transform.position + Vector3.forward);
        arriving.Cast(null);
        killed.Kill();
        RunFor(0.8f);
        Material arrivedMaterial = arriving.GetComponentsInChildren<MeshRenderer>(true)[0].material;
        Material killedMaterial = killed.GetComponentsInChildren<MeshRenderer>(true)[0].material;
        Assert.Equal(1f, arrivedMaterial.GetFloat("_DissolveAmount"), 4);
        // The arrived bolt reaches full dissolve (1). The killed one stops at the kill config's
        // 0.5, with its dissolve texture offset moved.
        Assert.Equal(0.5f, killedMaterial.GetFloat("_DissolveAmount"), 4);
        Assert.NotEqual(Vector2.zero, killedMaterial.GetTextureOffset("_DissolveTex"));
        // The prefab's shared material stays at 0, so the dissolve is set on per-instance
        // materials.
        Assert.Equal(0f, scene.boltModel.prefab.GetComponentsInChildren<MeshRenderer>(true)[0].sharedMaterial.GetFloat("_DissolveAmount"));
        AssertNoException();
    }

    [Fact]
    public void AHitOnAShowingBorderRestartsItsTweens()
    {
        StartGame();
        var feedbacks = scene.camera.GetComponent<PlayerHitFeedbacks>();
        PlayerHitFeedbacks.Config config = scene.slashAttack.playerHitFeedbacksConfig;
        var border = ((SpriteRenderer[])Get(feedbacks, "hitFeedbackRenderers"))[1];
        // Border 1 is shown, and shown again 0.7 s later while still showing.
        Call(feedbacks, "ShowHitFeedback", 1, config);
        RunFor(0.7f);
        Call(feedbacks, "ShowHitFeedback", 1, config);
        RunFor(0.3f);
        Assert.True(border.enabled);
        // 0.3 s after the second hit the border is still on, with dissolve no higher than 0.5.
        Assert.InRange(border.material.GetFloat("_DissolveAmount"), 0f, 0.5f);
        RunFor(0.6f);
        // 0.9 s after the second hit, and 1.6 s after the first, the border is off.
        Assert.False(border.enabled);
        AssertNoException();
    }

    [Fact]
    public void CompletionEffectsTakeTheirOwnFracturedBoxesAndDestroyTheirTexturesOnHiding()
    {
        StartGame();
        TypingBoxEffectsDirector director = Game.typingBoxEffectsDirector;
        var fractured = (Transform[])Get(director, "fracturedBoxes");
        var boxes = (TypingBox[])Get(Game.typingBoxesDirector, "typingBoxes");
        // The boxes' original parent, which they are expected to return to once cached.
        Transform canvas = boxes[0].transform.parent;

        // The ring's last slot is next: the second box takes the first slot.
        GameScene.Set(director, "nextFracturedBoxIndex", 1);
        boxes[0].PlayCompleteFeedbacks();
        boxes[1].PlayCompleteFeedbacks();
        // After one frame both boxes are Cached and back under the canvas, and every fractured box
        // is active.
        RunFrame();
        Assert.All(boxes.Take(2), box => Assert.Equal((TypingBox.Status.Cached, canvas), (box.status, box.transform.parent)));
        Assert.All(fractured, box => Assert.True(box.gameObject.activeSelf));

        // The pieces hide after 2 s, and the texture made for them is destroyed.
        Texture texture = ((Material[])Get(director, "fracturedBoxesMats"))[0].mainTexture;
        RunFor(2.1f);
        Assert.All(fractured, box => Assert.False(box.gameObject.activeSelf));
        // After 2.1 s the pieces are hidden. The saved texture is still a Texture2D reference but
        // reads as null, so it was destroyed.
        Assert.True(texture is Texture2D && texture == null);
        AssertNoException();
    }

    [Fact]
    public void CfxScriptsStopDestroyOrDeactivateAndMoveTheirObjects()
    {
        // Each effect object is created with a ParticleSystem already on it.
        GameObject Fx(string name) => new GameObject(name, typeof(ParticleSystem));
        var destroyed = Fx("Destroyed").AddComponent<CFX_AutoDestructShuriken>();
        var deactivated = Fx("Deactivated").AddComponent<CFX_AutoDestructShuriken>();
        deactivated.OnlyDeactivate = true;
        GameObject looped = Fx("Looped");
        // The looped object stays inactive while the stopper and mover are set up.
        looped.SetActive(false);
        var stopper = looped.AddComponent<CFX_AutoStopLoopedEffect>();
        stopper.effectDuration = 0.4f;
        var translate = looped.AddComponent<CFX_Demo_Translate>();
        translate.speed = 2f;
        looped.SetActive(true);
        var rotor = new GameObject("Rotor").AddComponent<CFX_AutoRotate>();
        rotor.rotation = new Vector3(0f, 90f, 0f);
        var orbit = new GameObject("Orbit").AddComponent<CFX_Demo_RotateCamera>();
        orbit.rotationCenter = new GameObject("Center").transform;
        orbit.transform.position = new Vector3(10f, 0f, 0f);
        orbit.speed = 90f;
        var turned = new GameObject("Turned").AddComponent<CFX_Demo_RandomDir>();
        turned.min = turned.max = new Vector3(10f, 20f, 30f);
        var drift = new GameObject("Drift").AddComponent<CFX_Demo_RandomDirectionTranslate>();
        (drift.axis, drift.baseDir, drift.speed) = (Vector3.right, new Vector3(0f, 0f, 2f), 1f);

        // The expected values below fit 30 frames as one second: a 90° turn at 90°/s, and drift z
        // = 2 from baseDir z 2.
        for (int i = 0; i < 30; i++) RunFrame();

        Assert.False(stopper.GetComponent<ParticleSystem>().isPlaying || translate.enabled);
        // Moving at 2 units/s for the 0.4 s effect gives z ≈ 0.8, after which both the particles
        // and the mover stop.
        Assert.InRange(stopper.transform.position.z, 0.7f, 0.9f);
        AssertClose(Quaternion.Euler(0f, 90f, 0f), rotor.transform.rotation);
        // A quarter turn about Center takes the orbit from (10,0,0) to (0,0,−10).
        AssertClose(new Vector3(0f, 0f, -10f), orbit.transform.position);
        AssertClose(Quaternion.Euler(10f, 20f, 30f), turned.transform.rotation);
        Assert.Equal(2f, drift.transform.position.z, 3);
        Assert.Equal(0f, drift.transform.position.y);
        // Drift moves only along z at base speed, plus a random x along its axis inside 0.01 to 1.
        Assert.InRange(drift.transform.position.x, 0.01f, 1f);

        Assert.True(destroyed != null && deactivated.gameObject.activeSelf);
        destroyed.GetComponent<ParticleSystem>().Stop();
        deactivated.GetComponent<ParticleSystem>().Stop();
        RunFor(0.6f);
        // Once the particles stop, the default script destroys its object and the OnlyDeactivate
        // one only deactivates it.
        Assert.True(destroyed == null && deactivated != null);
        Assert.False(deactivated.gameObject.activeSelf);
        AssertNoException();
    }
}
