using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartAndRunTests : SceneTest
{
    [Fact]
    public void StartLoadsProfileModsAndLanguageThenStartsTheRun()
    {
        StartGame();

        string output = log.ToString();
        Assert.Contains("[Log] Player1", output);
        Assert.Contains("Total valid mods count: 1", output);
        Assert.Equal("en", Game.modsDirector.AvailableTypingLanguages.Single().id);
        Assert.True(Game.textInputDirector.canIgnoreCase);
        Assert.False(Game.textInputDirector.canSkipNumbers);
        Assert.True(Game.runDirector.IsRunActive());
        Assert.Contains("\"directoryName\": \"Core\"", File.ReadAllText("StreamingAssets/Profiles/Player1/ModDatabase.json"));
        AssertNoException();
    }

    [Fact]
    public void RunEntersTheStartRoomAndSpawnsAnEnemyWithItsTypingBox()
    {
        StartGame();
        RunUntil(() => scene.Show().Contains("["), 5f, "a typing box");

        Assert.Contains("Map generated!", log.ToString());
        Assert.Contains("Health: 100", scene.Show());
        Assert.Equal(new Vector3(0f, 1.7f, -10f), scene.camera.transform.position);
        var enemy = (Enemy)scene.startRoom.nodes.OfType<CreateThingRoomNode>().Single().GetValue(null);
        Assert.Equal(Thing.State.Active, enemy.GetState());
        Assert.Equal(1f, Game.runDirector.GetChannelDifficultyFactor());
        RunFor(10.1f);
        Assert.Equal(1.01f, Game.runDirector.GetChannelDifficultyFactor(), 4);
        AssertNoException();
    }
}
