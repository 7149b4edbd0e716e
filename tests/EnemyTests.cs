/*
 * Plays enemies against the player through the scene host, then checks the rules beneath them
 * directly. Scene tests spawn the start room's grunt, or a caster, and advance game time. They
 * read the screen text from scene.Show(), where a typing word appears as "/ word]", and read
 * private state by name through Get. Later tests build Stat values and small behavior node graphs
 * and call them without playing the scene. The final timer test calls StartGame but then works
 * through Game.time alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using XNode;

/// <summary>
/// Enemies, and player damage and death: the start room's grunt and a spawned caster
/// played through the scene, then the rules they rest on.
/// </summary>
public class EnemyTests : SceneTest
{
    /// <summary>
    /// Reads the start room's single create-thing node; its value is null until the grunt has
    /// spawned.
    /// </summary>
    Enemy StartRoomGrunt() => (Enemy)scene.startRoom.nodes.OfType<CreateThingRoomNode>().Single().GetValue(null);

    static Enemy.Attack AttackOf(Enemy enemy) => (Enemy.Attack)Get(enemy, "attack");

    static Enemy.EnemyState StateOf(Enemy enemy) => (Enemy.EnemyState)Get(enemy, "enemyState");

    /// <summary>
    /// The reference text of one challenge of a typing context, by default the first.
    /// </summary>
    static string Word(TypingContext context, int challenge = 0) => ((TypingChallenge[])Get(context, "challenges"))[challenge].referenceText;

    /// <summary>
    /// The word of a thing's own typing context, that is, its name.
    /// </summary>
    static string NameOf(Thing thing) => Word((TypingContext)Get(thing, "inherentTypingContext"));

    /// <summary>
    /// Active typing contexts whose model has the given name, such as "EnemyName" or "MapPortal".
    /// </summary>
    IEnumerable<TypingContext> ActiveContexts(string modelName) =>
        ((List<TypingContext>)Get(Game.typingChallengesDirector, "activeTypingContexts")).Where(c => ((TypingContextModel)Get(c, "model")).name == modelName);

    SpriteRenderer[] HitBorders() => (SpriteRenderer[])Get(scene.camera.GetComponent<PlayerHitFeedbacks>(), "hitFeedbackRenderers");

    Enemy SpawnGrunt()
    {
        StartGame();
        // Waits up to 5 s for the start room to spawn its grunt.
        RunUntil(() => StartRoomGrunt() != null, 5f, "the grunt");
        return StartRoomGrunt();
    }

    /// <summary>
    /// Tighter than the animation tests' tolerance: the engagement positions are expected to match
    /// within 0.0001.
    /// </summary>
    static void AssertNear(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-4f, $"expected {expected}, got {actual}");

    [Fact]
    public void GruntWalksUpChannelsAndSlashesUntilThePlayerDiesAndTheRunIsOver()
    {
        Enemy grunt = SpawnGrunt();
        Enemy.Attack attack = AttackOf(grunt);
        // Waits up to 15 s for the grunt to walk in and begin channelling.
        RunUntil(() => attack.status == Enemy.Attack.Status.Channel, 15f, "the channel");

        // It stands on the attack slot of its engagement line, with its attack word shown.
        Assert.Equal(0, attack.engagementPositionIndex);
        AssertNear(Game.playerDirector.GetEngagementLinePosition(attack.engagementLineIndex, 0), grunt.transform.position);
        Assert.Contains("/ " + Word(attack.typingContext) + "]", scene.Show());

        // The attack bar fills during the channel.
        var bar = (UnityEngine.UI.Image)Get(((TypingBox[])Get(attack.typingContext, "typingBoxes"))[0], "attackBarMask");
        RunFor(1f);
        float early = bar.fillAmount;
        RunFor(1f);
        // The fill rises by more than 0.05 between 1 s and 2 s of channelling and is still below
        // 1.
        Assert.InRange(early, 0.05f, bar.fillAmount - 0.05f);
        Assert.True(bar.fillAmount < 1f);

        RunUntil(() => scene.Show().Contains("Health: 80"), 5f, "the first slash");
        // The first slash takes 100 health to 80 and turns on exactly one hit border.
        Assert.Single(HitBorders(), border => border.enabled);
        RunFor(1.2f);
        Assert.DoesNotContain(HitBorders(), border => border.enabled);
        // 1.2 s later the border is off and the attack is in Recover.
        Assert.Equal(Enemy.Attack.Status.Recover, attack.status);

        RunUntil(() => scene.Show().Contains("Health: 60"), 10f, "the second slash");
        RunUntil(() => scene.Show().Contains("Menu Run over"), 40f, "the run-over menu");

        // PlayersDeath: things stopped, contexts cancelled, input off, room graph stopped.
        string screen = scene.Show();
        Assert.Contains("Health: 0", screen);
        Assert.Contains("Menu Run over: <New run> <Main menu>", screen);
        Assert.DoesNotContain("[", screen);
        Assert.False((bool)Get(Game.textInputDirector, "isActive"));
        Assert.Null(Get(Game.roomDirector, "currentRoomNodeGraph"));
        // The grunt is paused, not killed.
        Assert.True((bool)Get(grunt, "isPaused"));
        RunFor(6f);
        Assert.Equal(Enemy.Attack.Status.None, attack.status);
        // Even 6 s later its attack has reset to None while the thing stays Active.
        Assert.Equal(Thing.State.Active, grunt.GetState());
        AssertNoException();
    }

    [Fact]
    public void TypingTheGruntsNameKillsItCountsTheKillAndOpensTheMapPortal()
    {
        Enemy grunt = SpawnGrunt();
        string name = NameOf(grunt);
        RunUntil(() => scene.Show().Contains("/ " + name + "]"), 5f, "the grunt's name");
        int kills = 0;
        // Keeps the last kill count reported by the event.
        Game.statsDirector.OnKillCountChangedEvent += count => kills = count;

        // Letters before the last hit it (weapon damage each), but without the completed word a
        // killing hit leaves it at 1% of its max health.
        Type(name.Substring(0, name.Length - 1));
        // Guard: the letters typed so far must do enough damage to kill, or the 1% check below
        // would prove nothing.
        Assert.True((name.Length - 1) * scene.character.defaultWeapon.damage >= scene.gruntModel.baseHealth, "name too short for a soft kill");
        // A killing hit without the completed word leaves exactly 1% of max health.
        Assert.Equal(0.01f * grunt.health.GetMaxValue(), grunt.health.GetCurrentValue(), 4);
        Assert.Equal(Thing.State.Active, grunt.GetState());

        Type(name.Substring(name.Length - 1));
        Assert.Equal(Thing.State.Dead, grunt.GetState());
        Assert.Equal(Enemy.EnemyState.Dead, StateOf(grunt));
        // The last letter completes the name: the grunt dies and the kill count becomes 1.
        Assert.Equal(1, kills);
        Enemy.Limb limb = grunt.limbs[0];
        Assert.False(limb.rigidbody.isKinematic);
        // On death the limb's rigidbody is no longer kinematic and its collider is on.
        Assert.True(limb.collider.enabled);
        RunFor(scene.gruntModel.onDeathDelay / 2f);
        // Halfway through onDeathDelay the dissolve lies between 0.2 and 0.9, and the object still
        // exists.
        Assert.InRange(limb.materials[0].GetFloat("_DissolveAmount"), 0.2f, 0.9f);
        Assert.False(grunt == null);

        // OnDeath after onDeathDelay: the thing is removed and the room graph's onDeath ends the room.
        RunFor(scene.gruntModel.onDeathDelay / 2f + 0.1f);
        Assert.True(grunt == null);
        RunUntil(() => ActiveContexts("MapPortal").Any(), 3f, "the map portal");
        TypingContext portal = ActiveContexts("MapPortal").Single();
        RunUntil(() => scene.Show().Contains("/ " + Word(portal) + "]"), 3f, "the portal's word");
        // The portal's word is shown, and the dead grunt's name is not.
        Assert.DoesNotContain(name, scene.Show());
        AssertNoException();
    }

    [Fact]
    public void TypingTheAttackWordDuringTheChannelStunsTheGruntCancelsItsSlashAndRenewsItsName()
    {
        Enemy grunt = SpawnGrunt();
        Enemy.Attack attack = AttackOf(grunt);
        RunUntil(() => attack.status == Enemy.Attack.Status.Channel, 15f, "the channel");
        // Enough health to live through the word's hits, so the stun shows instead of a kill.
        grunt.health = new Stat(100f, false);
        var damages = new List<Enemy.Attack.Damage>();
        // Collects every hit on the player, to show later that the cancelled slash never landed.
        Game.playerDirector.OnDamageEvent += (damage, isDead) => damages.Add(damage);
        TypingContext context = attack.typingContext;
        string word = Word(context);

        Type(word);
        Assert.True(context.IsDone());
        Assert.Equal(Enemy.EnemyState.Stun, StateOf(grunt));
        Assert.Null(attack.typingContext);
        float weapon = scene.character.defaultWeapon.damage;
        // Every letter does weapon damage except the last, which does damage ×
        // lastLetterDamageBonusRatio. For example, 5 letters at 10 with ratio 2 give 100 − 40 − 20
        // = 40.
        Assert.Equal(100f - weapon * (word.Length - 1) - weapon * scene.character.defaultWeapon.lastLetterDamageBonusRatio, grunt.health.GetCurrentValue(), 3);

        // It recovers and channels a new attack; the interrupted slash never landed.
        RunUntil(() => attack.status == Enemy.Attack.Status.Channel, 10f, "the next channel");
        // The next channel gets a new typing context.
        Assert.NotSame(context, attack.typingContext);
        Assert.Empty(damages);
        Assert.Contains("Health: 100", scene.Show());

        // The recovery's new name replaces the old one, and the kill leaves no name behind.
        IEnumerable<TypingContext> names() => ActiveContexts("EnemyName").Where(c => ((Thing[])Get(c, "things")).Contains(grunt));
        // After the recovery exactly one name context is left, and its word is the grunt's current
        // name.
        Assert.Equal(NameOf(grunt), Word(Assert.Single(names())));
        grunt.Kill();
        Assert.Empty(names());
        AssertNoException();
    }

    [Fact]
    public void CastersBoltsFlyToThePlayerAndATypedBoltIsDestroyedBeforeItHits()
    {
        Enemy grunt = SpawnGrunt();
        // The grunt is paused so that only the caster attacks.
        grunt.PauseBehavior();
        // Weights 1 and 0 send the caster's random choice to its first port.
        GameScene.Set(scene.casterModel.nodeGraph.nodes.OfType<RandomOutputBehaviorNode>().Single(), "outputs", new[] { 1f, 0f });
        // A cast action without a projectile comes first, so bolt i is not cast action i.
        scene.boltAttack.castActions = scene.boltAttack.castActions.Prepend(new AttackModel.CastAction()).ToArray();
        var caster = (Enemy)Game.thingsDirector.GetThingInstance(scene.casterModel);
        // The caster stands at (3,0,4), 5 units from the origin.
        caster.SetPositionAndRotation(new Vector3(3f, 0f, 4f), Quaternion.identity);
        caster.StartThing();
        var damages = new List<Enemy.Attack.Damage>();
        Game.playerDirector.OnDamageEvent += (damage, isDead) => damages.Add(damage);
        Enemy.Attack attack = AttackOf(caster);

        // Channel: two bolts held by the caster, each with its reaction word.
        RunUntil(() => attack.status == Enemy.Attack.Status.Channel, 5f, "the bolts' channel");
        Assert.Same(scene.boltAttack, attack.model);
        // Two bolts are held during the channel.
        Assert.Equal(2, attack.projectiles.Count);
        // Each bolt starts after the channel delay of its own cast action (0 and 0.2s).
        Assert.NotNull(Get(attack.projectiles[0], "inherentTypingContext"));
        Assert.Null(Get(attack.projectiles[1], "inherentTypingContext"));
        RunFor(0.25f);
        Assert.NotNull(Get(attack.projectiles[1], "inherentTypingContext"));
        RunUntil(() => attack.status == Enemy.Attack.Status.Recover, 10f, "the cast");
        // Cancelling the instruction at recovery kills the bolt of the wrong answer; the other flies.
        Projectile flying = attack.projectiles.Single(bolt => bolt.GetState() == Thing.State.Active);
        Vector3 launch = flying.transform.position;
        RunFor(0.3f);
        // The surviving bolt moves within 0.3 s of the cast.
        Assert.NotEqual(launch, flying.transform.position);

        Type(NameOf(flying));
        // Typing the flying bolt's name kills it at once.
        Assert.Equal(Thing.State.Dead, flying.GetState());
        RunFor(5f);
        Assert.Empty(damages);
        // Five more seconds pass with no hit, and the player is still at 100.
        Assert.Contains("Health: 100", scene.Show());

        // The next volley's bolt is left alone and damages on arrival.
        RunUntil(() => damages.Count > 0, 20f, "a bolt's arrival");
        Enemy.Attack.Damage hit = Assert.Single(damages);
        Assert.True(hit.isProjectile);
        Assert.IsType<Projectile>(hit.sourceThing);
        Assert.Contains("Health: " + (100 - scene.boltAttack.damage), scene.Show());
        // A bolt hit is marked as coming from a projectile, lowers health by the bolt's damage,
        // and lights border 1.
        Assert.True(HitBorders()[1].enabled);
        AssertNoException();
    }

    [Fact]
    public void EngagementLinesSpreadBeforeTheCameraAndHandOutAttackSlotsBeforeWaitingOnes()
    {
        SpawnGrunt();
        PlayerDirector director = Game.playerDirector;
        // The attack points are worked out again before any position is read.
        director.CalculateAttackPoints();
        Transform camera = director.GetCamera();
        Vector3 forward = camera.forward;
        forward.y = 0f;
        // The scene's lines: 6 ahead of the camera, spread by 3; targets at 15% of the spread.
        for (int i = 0; i < 3; i++)
        {
            // Line i sits 6 ahead along the flattened forward and (i−1)·3 sideways, which puts the
            // lines at −3, 0 and +3.
            AssertNear(camera.position + forward * 6f + camera.right * (i - 1) * 3f, director.GetEngagementLinePosition(i, 0));
            // The target for line i is (i−1)·0.45 sideways from the camera: 15% of the 3 spread,
            // with no forward part.
            AssertNear(camera.position + camera.right * (i - 1) * 0.45f, director.GetEngamentLineTargetPosition(i));
        }

        Vector3 nearLeft = director.GetEngagementLinePosition(0, 0) + forward;
        var slots = new List<(EngagementStatus status, int line, int position)>();
        for (int n = 0; n < 10; n++)
        {
            int line = -1, position = -1;
            EngagementStatus status = director.EngagePlayers(nearLeft, false, ref line, ref position);
            slots.Add((status, line, position));
        }
        Assert.Equal(new[] { (EngagementStatus.Attacking, 0, 0), (EngagementStatus.Attacking, 1, 0), (EngagementStatus.Attacking, 2, 0) }, slots.Take(3));
        Assert.All(slots.Skip(3).Take(6), slot => Assert.Equal(EngagementStatus.Waiting, slot.status));
        // The next six are all Waiting and all different: two waiting slots on each of three
        // lines.
        Assert.Equal(6, slots.Skip(3).Take(6).Distinct().Count());
        // The tenth request is Blocked and its slot is left at −1, −1.
        Assert.Equal((EngagementStatus.Blocked, -1, -1), slots[9]);
        Assert.False(director.HasFreeAttackPosition());

        // Re-engaging frees the caller's slot first; staying in a full line is Blocked.
        int heldLine = 2, heldPosition = 1;
        Assert.Equal(EngagementStatus.Blocked, director.EngagePlayers(nearLeft, true, ref heldLine, ref heldPosition));
        Assert.Equal((0, -1), (heldLine, heldPosition));
        Assert.Equal(EngagementStatus.Blocked, director.EngagePlayers(nearLeft, true, ref heldLine, ref heldPosition));
        // 6 waiting slots minus the freed one leaves 5 taken.
        Assert.Equal(5, director.GetOccupiedWaitingPositionCount());
        int line2 = -1, position2 = -1;
        Assert.Equal(EngagementStatus.Waiting, director.EngagePlayers(director.GetEngagementLinePosition(2, 0), true, ref line2, ref position2));
        Assert.Equal((2, 1), (line2, position2));
    }

    [Fact]
    public void WithTwoPlayersLinesMapToPlayersAndTheRunEndsOnlyWhenBothAreDead()
    {
        StartGame();
        PlayerDirector director = Game.playerDirector;
        // Two players are prepared, both from the same character.
        director.PreparePlayers(new[] { scene.character, scene.character });
        Assert.Equal(0, director.GetPlayerIndexFromEngagementLineIndex(0));
        Assert.Equal(1, director.GetPlayerIndexFromEngagementLineIndex(2));
        // The middle line maps to either player at random; 40 draws are expected to show both.
        Assert.Equal(new[] { 0, 1 }, Enumerable.Range(0, 40).Select(_ => director.GetPlayerIndexFromEngagementLineIndex(1)).Distinct().OrderBy(i => i));

        var hits = new List<(int player, bool isDead)>();
        director.OnDamageEvent += (damage, isDead) => hits.Add((damage.targetPlayerIndex, isDead));
        var slash = new Enemy.Attack { model = scene.slashAttack };
        // With 100 health and slashes of 20, as the screen shows in the first test, this is 5
        // hits.
        int lethalHits = (int)Math.Ceiling(scene.character.baseHealth / scene.slashAttack.damage);
        for (int i = 0; i < lethalHits; i++)
        {
            director.DamagePlayer(new Enemy.Attack.Damage(slash, 0, null, Vector3.zero, false));
        }
        Assert.True(director.GetPlayer(0).IsDead());
        Assert.Equal((0, true), hits.Last());
        Assert.Equal(lethalHits, hits.Count);
        // One dead player does not end the run.
        Assert.DoesNotContain("Run over", scene.Show());
        for (int i = 0; i < lethalHits - 1; i++)
        {
            director.DamagePlayer(new Enemy.Attack.Damage(slash, 1, null, Vector3.zero, false));
        }
        Assert.DoesNotContain("Run over", scene.Show());
        director.DamagePlayer(new Enemy.Attack.Damage(slash, 1, null, Vector3.zero, false));
        Assert.True(director.GetPlayer(1).IsDead());
        Assert.Equal((1, true), hits.Last());
        // The run ends only when the second player dies.
        Assert.Contains("Menu Run over", scene.Show());
    }

    [Fact]
    public void ARefreshedNameOutOfSightKeepsOneDisplayTimerAndAThingWithoutAGraphResumes()
    {
        Enemy grunt = SpawnGrunt();
        grunt.PauseBehavior();
        Transform camera = scene.camera.transform;
        var outOfSight = (Enemy)Game.thingsDirector.GetThingInstance(scene.gruntModel);
        // The second grunt stands 5 units behind the camera, out of sight.
        outOfSight.SetPositionAndRotation(camera.position - camera.forward * 5f, Quaternion.identity);
        outOfSight.StartThing();
        outOfSight.PauseBehavior();
        // A timer counts as running while its coroutine's private done flag is false.
        bool Running(GameTime.Timer timer) => !(bool)Get(timer.coroutine, "done");
        var firstTimer = (GameTime.Timer)Get(outOfSight, "inherehentContextDisplayVisibilityTimer");
        RunFor(1f);
        // After 1 s out of sight, the name's display timer is still running.
        Assert.True(Running(firstTimer));

        // The refresh (as on a stun's recovery) replaces the looping timer; once in sight the new
        // name shows and no timer is left running.
        outOfSight.RefreshInherentTypingContext();
        var secondTimer = (GameTime.Timer)Get(outOfSight, "inherehentContextDisplayVisibilityTimer");
        outOfSight.SetPositionAndRotation(grunt.transform.position + Vector3.right, Quaternion.identity);
        RunFor(1f);
        Assert.Contains("/ " + NameOf(outOfSight) + "]", scene.Show());
        Assert.False(Running(firstTimer));
        // Both the replaced timer and the new one have stopped once the grunt is in sight.
        Assert.False(Running(secondTimer));

        // The map portal's model has no behaviour graph; pausing and resuming it (as a room's move
        // node does) only toggles its paused flag.
        var portal = (Interactible)Game.thingsDirector.GetThingInstance(scene.mapPortalModel);
        portal.StartThing();
        portal.PauseBehavior();
        portal.ResumeBehavior();
        // After pausing and resuming, the portal, which has no graph, is no longer paused.
        Assert.False((bool)Get(portal, "isPaused"));
        AssertNoException();
    }

    [Fact]
    public void StatMaxFollowsIncrementsAndFactorAndDepletionReportsDeath()
    {
        var stat = new Stat(10f, false);
        stat.Increment(2f);
        stat.Multiply(0.5f);
        // Max is (10 + 2) × (1 + 0.5) = 18, while the current value stays 10.
        Assert.Equal(18f, stat.GetMaxValue());
        Assert.Equal(10f, stat.GetCurrentValue());
        Assert.True(stat.IncreaseCurrentValue(100f, false));
        // An increase beyond max stops at max, 18.
        Assert.Equal(18f, stat.GetCurrentValue());
        Assert.False(stat.DecreaseCurrentValue(0.5f, true));
        // With the true flag the decrease is a ratio of max: 18 × 0.5 = 9, and false means it is
        // not depleted.
        Assert.Equal(9f, stat.GetCurrentValue());
        stat.Multiply(-1f);
        // The factor drops to 0.5, so max becomes 12 × 0.5 = 6, and the current 9 is cut to 6.
        Assert.Equal(6f, stat.GetCurrentValue());
        Assert.True(stat.DecreaseCurrentValue(50f, false));
        // Depleting to 0 returns true.
        Assert.Equal(0f, stat.GetCurrentValue());

        // With the flag false a negative base is raised to 0.
        Assert.Equal(0f, new Stat(-5f, false).GetMaxValue());
        var negative = new Stat(-5f, true);
        Assert.Equal(-5f, negative.GetMaxValue());
        Assert.False(negative.DecreaseCurrentValue(10f, false));
        // With the flag true, values may go below zero: −5 − 10 = −15, and the result is still
        // false.
        Assert.Equal(-15f, negative.GetCurrentValue());
    }

    [Fact]
    public void ConditionNodePassesOnceEveryTrueInputFiredUntilAFalseSourceLocksItAndEntryResetsIt()
    {
        var graph = ScriptableObject.CreateInstance<BehaviorNodeGraph>();
        var opener = GameScene.AddNode<BasicBehaviorNode>(graph);
        var first = GameScene.AddNode<BasicBehaviorNode>(graph);
        var second = GameScene.AddNode<BasicBehaviorNode>(graph);
        var locker = GameScene.AddNode<BasicBehaviorNode>(graph);
        var gate = GameScene.AddNode<ConditionBehaviorNode>(graph);
        // Two dynamic flow inputs; first and second both feed isTrue, locker feeds isFalse, opener
        // feeds the gate's main entry.
        gate.AddDynamicInput(typeof(BehaviorNode.Flow), fieldName: "isTrue");
        gate.AddDynamicInput(typeof(BehaviorNode.Flow), fieldName: "isFalse");
        GameScene.Connect(opener, "exit", gate);
        GameScene.Connect(first, "exit", gate, "isTrue");
        GameScene.Connect(second, "exit", gate, "isTrue");
        GameScene.Connect(locker, "exit", gate, "isFalse");
        GameScene.Connect(gate, "exit", GameScene.AddNode<BasicBehaviorNode>(graph));
        // Every node's ports are set up before the graph runs.
        foreach (BehaviorNode node in graph.nodes) node.InitPorts();
        var rtData = new BehaviorNodeGraph.RuntimeData();
        bool Passes(BehaviorNode from)
        {
            // The list is cleared before each run so that it holds only this run's nodes.
            rtData._lastExecutedNodes.Clear();
            graph.RunNode(gate, rtData, from);
            return rtData._lastExecutedNodes.Contains(gate);
        }

        Assert.False(Passes(first));
        Assert.True(Passes(second));
        Assert.False(Passes(second));
        Assert.False(Passes(locker));
        // first alone does not pass, both true sources together pass once, a repeat does not pass,
        // and after locker nothing passes.
        Assert.False(Passes(first));
        Assert.True(Passes(opener));
        Assert.False(Passes(first));
        // Entry from opener passes and clears the lock and the fired sources, so first and then
        // second pass again.
        Assert.True(Passes(second));
    }

    [Fact]
    public void RandomOutputNodeRunsTheNodesOnTheWeightedPort()
    {
        var graph = ScriptableObject.CreateInstance<BehaviorNodeGraph>();
        var random = GameScene.AddNode<RandomOutputBehaviorNode>(graph, "outputs 0", "outputs 1");
        var light = GameScene.AddNode<BasicBehaviorNode>(graph);
        var heavy = GameScene.AddNode<BasicBehaviorNode>(graph);
        var end = GameScene.AddNode<BasicBehaviorNode>(graph);
        GameScene.Connect(random, "outputs 0", light);
        GameScene.Connect(random, "outputs 1", heavy);
        GameScene.Connect(light, "exit", end);
        GameScene.Connect(heavy, "exit", end);
        // Weights 1 and 3 give heavy three runs in four, about 300 of 400; 260 to 340 leaves room
        // for the random spread.
        GameScene.Set(random, "outputs", new[] { 1f, 3f });
        foreach (BehaviorNode node in graph.nodes) node.InitPorts();

        var rtData = new BehaviorNodeGraph.RuntimeData();
        int heavyRuns = 0;
        for (int i = 0; i < 400; i++)
        {
            rtData._lastExecutedNodes.Clear();
            graph.RunNode(random, rtData, null);
            // Each run executes exactly one node after the random node, and records the random
            // node as fromNode.
            BehaviorNode ran = Assert.Single(rtData._lastExecutedNodes);
            Assert.Same(random, rtData.fromNode);
            if (ran == heavy) heavyRuns++;
        }
        Assert.InRange(heavyRuns, 260, 340);
    }

    [Fact]
    public void TimersLoopTheirCountForeverOrCompleteWhenStopped()
    {
        StartGame();
        int thrice = 0, forever = 0, stopped = 0;
        // One timer fires 3 times, one without end (−1), and one is stopped before it fires.
        GameTime.Timer looped = Game.time.DelayAction(1f, () => thrice++).SetLoops(3);
        GameTime.Timer endless = Game.time.DelayAction(1f, () => forever++).SetLoops(-1);
        GameTime.Timer completed = Game.time.DelayAction(1f, () => stopped++);
        // A zero delay counts as one frame, so an endless timer fires once a frame.
        int spins = 0;
        // Throws if this endless zero-delay timer fires more than 1000 times, which would mean it
        // spins inside one frame.
        Game.time.DelayAction(1f, () => { if (++spins > 1000) throw new InvalidOperationException("the timer spins in one frame"); }).SetLoops(-1).SetDelay(0f);
        completed.Stop(complete: true);
        // Stopping with complete set runs the action once at once.
        Assert.Equal(1, stopped);

        RunFor(5.5f);
        Assert.Equal(3, thrice);
        Assert.True(looped.IsDone());
        // By 5.5 s the three-loop timer is done after 3 fires, and the endless one has fired at 1,
        // 2, 3, 4 and 5 s.
        Assert.Equal(5, forever);
        Assert.False(endless.IsDone());
        Assert.Equal(1, stopped);
        Assert.InRange(spins, 130, 140); // a frame each, from 1s to 5.5s

        endless.Stop();
        RunFor(2f);
        // Stopping without complete adds no more fires.
        Assert.Equal(5, forever);
    }
}
