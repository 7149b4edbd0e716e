using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class TypingTests : SceneTest
{
    // ---------- Helpers over the live scene ----------

    TypingChallengesDirector Challenges => Game.typingChallengesDirector;
    static string Word(TypingContext context, int challenge = 0) => ((TypingChallenge[])Get(context, "challenges"))[challenge].referenceText;
    static TypingBox Box(TypingContext context, int challenge = 0) => ((TypingBox[])Get(context, "typingBoxes"))[challenge];
    static int Progress(TypingContext context, int challenge = 0) => ((int[])Get(context, "challengeProgressions"))[challenge];
    static float SignAlpha(TypingBox box) => ((CanvasGroup)Get(box, "selectionSignCanvasGroup")).alpha;
    int SelectedContext => ((int[])Get(Challenges, "selectedContextIndexes"))[0];
    TypingBox[] Pool => (TypingBox[])Get(Game.typingBoxesDirector, "typingBoxes");
    static string First(string word) => word.Substring(0, 1).ToLower();

    TypingContext NewContext(string contextName, params Thing[] things)
    {
        TypingContext context = Challenges.GetContext(contextName, ref things);
        Assert.NotNull(context);
        context.Display();
        return context;
    }

    void AddSingleWordContext(string contextName, string word, string type = "Basic")
    {
        Challenges.AddContextModel(new TypingContextModel { name = contextName, type = type, minChallengeCount = 1 });
        var collection = new TypingChallengeCollection
        {
            name = contextName, compatibleLanguages = new[] { "en" }, contextKeys = new[] { contextName },
            typingChallenges = new[] { new TypingChallenge { displayText = word } },
        };
        collection.Init();
        Challenges.AddCollection(collection);
    }

    /// <summary>
    /// Starts the run, waits for the start room's grunt, then pauses every thing and cancels every
    /// context, so only the contexts a test makes take keys. The grunts it adds are started, sturdy
    /// and paused too.
    /// </summary>
    Enemy[] QuietSceneWithGrunts(params Vector3[] positions)
    {
        StartGame();
        RunUntil(() => scene.Show().Contains("["), 5f, "the start room's name box");
        var grunts = positions.Select(position =>
        {
            var grunt = (Enemy)Game.thingsDirector.GetThingInstance(scene.gruntModel);
            grunt.SetPositionAndRotation(position, Quaternion.identity);
            grunt.StartThing();
            grunt.health = new Stat(1000f, false);
            return grunt;
        }).ToArray();
        Game.thingsDirector.StopAllThings();
        Challenges.CancelAllActiveTypingContexts();
        RunFor(0.3f);
        return grunts;
    }

    // ---------- Typing through the scene ----------

    [Fact]
    public void TypingTheEnemyNameSelectsItsBoxHitsThenKillsTheEnemyAndReturnsTheBoxToThePool()
    {
        StartGame();
        RunUntil(() => scene.Show().Contains("["), 5f, "the enemy's name box");
        var enemy = (Enemy)scene.startRoom.nodes.OfType<CreateThingRoomNode>().Single().GetValue(null);
        var context = (TypingContext)Get(enemy, "inherentTypingContext");
        TypingBox box = Box(context);
        string name = Word(context);
        int kills = 0;
        Game.statsDirector.OnKillCountChangedEvent += count => kills = count;
        Assert.Contains($"[{name} / {name}]", scene.Show());

        Type(First(name));
        RunFor(0.2f);
        Assert.Equal(context.index, SelectedContext);
        Assert.Equal(1f, SignAlpha(box));
        Assert.Contains($"[{name} / {name.Substring(1)}]", scene.Show());
        Assert.Equal(20f, enemy.health.GetCurrentValue());

        Type(name.Substring(1));
        Assert.True(context.IsDone());
        Assert.Equal(Thing.State.Dead, enemy.GetState());
        Assert.Equal(1, kills);
        Assert.Equal(-1, SelectedContext);
        Assert.Equal(TypingBox.Status.Cached, box.status);
        var fractured = (Transform[])Get(Game.typingBoxEffectsDirector, "fracturedBoxes");
        Assert.True(fractured[0].gameObject.activeSelf, "the completion effect did not run");
        Assert.DoesNotContain(name, scene.Show());
        AssertNoException();
    }

    [Fact]
    public void CompletedBoxesReturnToThePoolSoMoreWordsThanBoxesCanBeTyped()
    {
        Enemy grunt = QuietSceneWithGrunts(Vector3.zero)[0];
        for (int i = 0; i < 25; i++)
        {
            TypingContext context = NewContext("EnemyName", grunt);
            Type(Word(context).ToLower());
            Assert.True(context.IsDone(), $"word {i} not completed");
        }
        Assert.DoesNotContain("Not enough cached typing boxes", log.ToString());
        Assert.All(Pool, box => Assert.Equal(TypingBox.Status.Cached, box.status));
        AssertNoException();
    }

    [Fact]
    public void GetContextReturnsNullWhenNoWordOrNoBoxIsLeft()
    {
        Enemy grunt = QuietSceneWithGrunts(Vector3.zero)[0];
        AddSingleWordContext("Apple", "apple");
        AddSingleWordContext("Acorn", "acorn");
        TypingContext apple = NewContext("Apple", grunt);
        Thing[] things = { grunt };

        Assert.Null(Challenges.GetContext("Acorn", ref things));
        Assert.Contains("Acorn has no valid typing challenge collection", log.ToString());
        Challenges.AddContextModel(new TypingContextModel { name = "Unlisted", type = "Basic", minChallengeCount = 1 });
        Assert.Null(Challenges.GetContext("Unlisted", ref things));
        Assert.Contains("Unlisted has no valid typing challenge collection", log.ToString());
        foreach (TypingBox box in Pool) box.status = TypingBox.Status.Hidden;
        Assert.Null(Challenges.GetContext("EnemyName", ref things));
        Assert.Contains("Not enough cached typing boxes...", log.ToString());

        Type("a");
        Assert.Equal(apple.index, SelectedContext);
        Assert.Equal(0, apple.index);
        AssertNoException();
    }

    // ---------- Matching rules ----------

    [Fact]
    public void CheckChallengeCharConsumesSkippableCharsBeforeAndAfterTheMatch()
    {
        StartGame();
        TextInputDirector input = Game.textInputDirector;
        Assert.Equal(3, input.CheckChallengeChar("- a", 0, 'a'));
        Assert.Equal(0, input.CheckChallengeChar("- a", 0, 'b'));
        Assert.Equal(3, input.CheckChallengeChar("bite?!", 3, 'e'));
        Assert.Equal('a', input.GetFirstNonSkippableCharacter("- Ab", 0));
        Assert.True(input.IsChallengeFiltered("...Orc", new[] { 'x', 'o' }));
        Assert.False(input.IsChallengeFiltered("Orc", new[] { 'r' }));
    }

    [Fact]
    public void CompareCharsFollowsCaseSkipAndLanguageReplacementRules()
    {
        StartGame();
        TextInputDirector input = Game.textInputDirector;
        TypingLanguage english = Game.modsDirector.AvailableTypingLanguages.Single(language => language.id == "en");
        Assert.Equal(CharCompareResult.Correct, input.CompareChars('a', 'A'));
        Assert.Equal(CharCompareResult.Skip, input.CompareChars('a', '!'));
        Assert.Equal(CharCompareResult.Correct, input.CompareChars('!', '!'));
        Assert.Equal(CharCompareResult.Correct, input.CompareChars('e', 'é'));
        Assert.Equal(CharCompareResult.Wrong, input.CompareChars('a', 'é'));

        // No case rule switches case ignoring off; null rules keep the replacements.
        input.SetTypingLanguage(new TypingLanguage { id = "plain", hasSkipSpacingRule = true, hasSkipSymbolsRule = true, hasSkipPunctuationRule = true, hasSkipNumbersRule = true });
        Assert.Equal(CharCompareResult.Wrong, input.CompareChars('a', 'A'));
        Assert.Equal(CharCompareResult.Correct, input.CompareChars('e', 'é'));
        Assert.False(input.canSkipNumbers);
        input.SetTypingLanguage(english);
        Assert.False(input.canIgnoreCase);
        Assert.True(input.canSkipSpacing);

        // New rules replace the old ones; only forced rules count, with rc's first char, adding up.
        input.SetTypingLanguage(new TypingLanguage
        {
            id = "custom", hasSkipSpacingRule = true, hasSkipSymbolsRule = true, hasSkipPunctuationRule = true,
            rules = new[]
            {
                new TypingLanguageRule { isForced = false, replacements = new[] { new CharReplacement { rc = "o", tcs = "ö" } } },
                new TypingLanguageRule { isForced = true, replacements = new[] { new CharReplacement { rc = "oe", tcs = "œ" }, new CharReplacement { rc = "u", tcs = "œ" } } },
            },
        });
        Assert.Equal(CharCompareResult.Wrong, input.CompareChars('e', 'é'));
        Assert.Equal(CharCompareResult.Wrong, input.CompareChars('o', 'ö'));
        Assert.Equal(CharCompareResult.Correct, input.CompareChars('o', 'œ'));
        Assert.Equal(CharCompareResult.Correct, input.CompareChars('u', 'œ'));
    }

    // ---------- Errors, selection and box kinds ----------

    [Fact]
    public void WrongKeysFailTheContextAtItsErrorLimit()
    {
        Enemy grunt = QuietSceneWithGrunts(Vector3.zero)[0];
        TypingContext attack = NewContext("EnemyAttack", grunt);
        TypingContext name = NewContext("EnemyName", grunt);
        string attackWord = Word(attack);
        string wrong = "qxz".First(c => char.ToLower(attackWord[1]) != c).ToString();

        Type(First(attackWord) + wrong + wrong);
        Assert.False(attack.IsDone());
        Assert.Equal(attack.index, SelectedContext);
        Type(wrong);
        Assert.True(attack.IsDone());
        Assert.Equal(-1, SelectedContext);
        Assert.Equal(TypingBox.Status.Completed, Box(attack).status);
        RunFor(0.3f);
        Assert.Equal(TypingBox.Status.Cached, Box(attack).status);

        // EnemyName has no error limit.
        string nameWord = Word(name);
        wrong = "qxz".First(c => char.ToLower(nameWord[1]) != c).ToString();
        Type(First(nameWord) + wrong + wrong + wrong + wrong);
        Assert.False(name.IsDone());
        Assert.Equal(1, Progress(name));
        AssertNoException();
    }

    [Fact]
    public void EscapeTabReturnBackspaceDropTheSelectionAndReactionBoxesShowNoSign()
    {
        Enemy grunt = QuietSceneWithGrunts(Vector3.zero)[0];
        AddSingleWordContext("NormalWord", "north");
        AddSingleWordContext("ReactionWord", "spark", "Reaction");
        TypingContext normal = NewContext("NormalWord", grunt);
        TypingContext reaction = NewContext("ReactionWord", grunt);
        TypingContext[] contexts = { normal, reaction };
        KeyCode[] keys = { KeyCode.Escape, KeyCode.Tab, KeyCode.Return, KeyCode.Backspace };
        for (int i = 0; i < keys.Length; i++)
        {
            TypingContext context = contexts[i % 2];
            Type(Word(context).Substring(i / 2, 1));
            RunFor(0.2f);
            AssertNoException();
            Assert.Equal(context.index, SelectedContext);
            Assert.Equal(i / 2 + 1, Progress(context));
            Assert.Equal(context == normal ? 1f : 0f, SignAlpha(Box(context)));

            Press(keys[i]);
            Assert.Equal(-1, SelectedContext);
            Assert.Equal(0f, SignAlpha(Box(context)));
        }
        Assert.Contains("[north / rth]", scene.Show());
        Assert.Contains("[ark]", scene.Show());
        AssertNoException();
    }

    [Fact]
    public void KeyMatchingTwoContextsSelectsNeitherUntilAUniqueKey()
    {
        Enemy grunt = QuietSceneWithGrunts(Vector3.zero)[0];
        AddSingleWordContext("AccentWord", "éclat");
        AddSingleWordContext("PlainWord", "echo");
        TypingContext accent = NewContext("AccentWord", grunt);
        TypingContext plain = NewContext("PlainWord", grunt);

        Type("ec");
        Assert.Equal(-1, SelectedContext);
        Assert.Equal(2, Progress(accent));
        Assert.Equal(2, Progress(plain));
        Type("l");
        Assert.Equal(accent.index, SelectedContext);
        Assert.Equal(3, Progress(accent));
        Assert.Equal(2, Progress(plain));
        AssertNoException();
    }

    [Fact]
    public void InstructionContextFailsOnAnInvalidAnswerAndCompletesOnTheValidOne()
    {
        Enemy[] grunts = QuietSceneWithGrunts(Enumerable.Range(0, 6).Select(i => new Vector3(i % 3 * 2f - 2f, 0f, i / 3 * 3f)).ToArray());

        // Challenges are [instruction, valid answer, invalid answer].
        TypingContext failing = NewContext("CasterInstruction", grunts[0], grunts[1], grunts[2]);
        var thingOf = (int[])Get(failing, "challengeIndexToThingIndexes");
        Type(Word(failing, 2).ToLower());
        Assert.True(failing.IsDone());
        Assert.Equal(Thing.State.Dead, grunts[thingOf[2]].GetState());
        Assert.Equal(Thing.State.Active, grunts[thingOf[1]].GetState());
        Assert.Equal(1000f, grunts[thingOf[0]].health.GetCurrentValue());
        RunFor(0.3f);
        Assert.Equal(TypingBox.Status.Cached, Box(failing, 1).status);

        TypingContext completing = NewContext("CasterInstruction", grunts[3], grunts[4], grunts[5]);
        thingOf = (int[])Get(completing, "challengeIndexToThingIndexes");
        string instruction = Word(completing, 0);
        Type(First(instruction));
        Assert.Equal(0, Progress(completing, 0));
        Assert.Equal(0f, SignAlpha(Box(completing, 0)));
        Press(KeyCode.Escape);
        Type(Word(completing, 1).Substring(Progress(completing, 1)).ToLower());
        Assert.True(completing.IsDone());
        Assert.Equal(980f, grunts[3 + thingOf[0]].health.GetCurrentValue());
        Assert.All(grunts.Skip(3), grunt => Assert.Equal(Thing.State.Active, grunt.GetState()));
        Assert.Equal(TypingBox.Status.Completed, Box(completing, 2).status);
        RunFor(0.3f);
        Assert.Equal(TypingBox.Status.Cached, Box(completing, 2).status);
        AssertNoException();
    }

    // ---------- Collections ----------

    [Fact]
    public void CollectionsGroupLinkedChallengesAndPickUnusedGroups()
    {
        StartGame();
        var collection = new TypingChallengeCollection
        {
            name = "Letters",
            typingChallenges = new[] { "a2", "b", "c", "d1", "e" }.Select(entry => new TypingChallenge
            {
                displayText = entry.Substring(0, 1), referenceText = entry.Substring(0, 1),
                linkedChallengeCount = entry.Length > 1 ? entry[1] - '0' : 0,
            }).ToArray(),
        };
        collection.Init();
        var groups = (int[][])Get(collection, "linkedChallengeIndexes");
        Assert.Equal(new[] { new[] { 0, 1, 2 }, new[] { 3, 4 } }, groups);

        var ordered = new TypingContextModel { areChallengesOrdered = true, areLinkedChallengesOrdered = true };
        TypingChallenge[] picked = null;
        int fixedCount = -1;
        string Pick(TypingContextModel model, int count, params char[] filtered) =>
            collection.GetTypingChallenges(model, ref picked, count, fixedCount, filtered) ? string.Concat(picked.Select(c => c.displayText)) : null;

        Assert.Equal("bc", Pick(ordered, 2, 'a'));
        Assert.Equal("de", Pick(ordered, 2));
        Assert.Equal("a", Pick(ordered, 1));
        Assert.Null(Pick(ordered, 1));
        Assert.False(collection.HasEnoughTcAvailable(1, new char[0]));
        collection.ResetIsUsedStatus();
        Assert.Equal("abc", Pick(ordered, 3));

        // Too few left marks the collection used; it refuses picks until reset.
        Assert.False(collection.HasEnoughTcAvailable(3, new char[0]));
        Assert.Null(Pick(ordered, 1));
        collection.ResetIsUsedStatus();

        var shuffled = new TypingContextModel();
        var seen = new System.Collections.Generic.HashSet<string>();
        for (int i = 0; i < 40; i++)
        {
            collection.ResetIsUsedStatus();
            seen.Add(Pick(shuffled, 2));
        }
        Assert.All(seen, pick => Assert.True(pick.All("abc".Contains) || pick.All("de".Contains), pick));
        Assert.Contains(seen, pick => pick.All("de".Contains));
        Assert.True(seen.Count(pick => pick.All("abc".Contains)) > 1, "members of a group are not shuffled");

        // A fixed first member that fills the count alone: it is the whole pick, even when the
        // group has more free members or none.
        collection.ResetIsUsedStatus();
        fixedCount = 1;
        Assert.Equal("a", Pick(ordered, 1));
        Assert.Equal("d", Pick(ordered, 1, 'e'));
    }

    // ---------- Layout ----------

    [Fact]
    public void BoxesAreClampedInsideTheCanvasAndPushedApart()
    {
        Enemy[] grunts = QuietSceneWithGrunts(new Vector3(100f, 0f, 0f), new Vector3(-3f, 0f, 0f), new Vector3(-3f, 0f, 0f), new Vector3(3f, 0f, 0f), new Vector3(3.5f, 0f, 0f));
        TypingBoxesDirector director = Game.typingBoxesDirector;
        int[] slots = grunts.Select(grunt => Array.IndexOf(Pool, Box(NewContext("EnemyName", grunt)))).ToArray();
        Rect[] Rects() => (Rect[])((Rect[])Get(director, "typingBoxRects")).Clone();
        foreach (int slot in slots) Call(director, "ComputeBoxRect", slot);
        Rect[] before = Rects();
        Assert.True(before[slots[1]].Overlaps(before[slots[2]]));
        Assert.True(before[slots[3]].Overlaps(before[slots[4]]));

        director.SortTypingBoxes();
        Rect[] after = Rects();
        var canvas = (Rect)Get(director, "canvasRect");
        Assert.Equal(960f - 20f, canvas.xMax);
        Assert.Equal(canvas.xMax, after[slots[0]].xMax, 3);
        Assert.Equal(after[slots[0]].center, Pool[slots[0]].targetPosition);

        // Same spot: one box is pushed straight up above the other.
        Rect low = after[slots[1]].y < after[slots[2]].y ? after[slots[1]] : after[slots[2]];
        Rect high = after[slots[1]].y < after[slots[2]].y ? after[slots[2]] : after[slots[1]];
        Assert.Equal(before[slots[1]].center.x, low.center.x, 3);
        Assert.Equal(before[slots[2]].center.x, high.center.x, 3);
        Assert.Equal(low.yMax, high.y, 3);

        // Side by side on one row: both move sideways until they just touch.
        Rect left = after[slots[3]], right = after[slots[4]];
        Assert.Equal(before[slots[3]].y, left.y, 3);
        Assert.Equal(before[slots[4]].y, right.y, 3);
        Assert.True(left.x < before[slots[3]].x && right.x > before[slots[4]].x);
        Assert.Equal(left.xMax, right.x, 2);

        RunFor(1f);
        Assert.Equal(after[slots[0]].center, Pool[slots[0]].GetRectTransform().anchoredPosition);
        AssertNoException();
    }
}
