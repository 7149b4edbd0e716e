/*
 * Drives a single run. StartRun ends any run still active, resets the difficulty factor and starts
 * its periodic increase. It then prepares players, the world graph, the map floor, typing boxes,
 * input and stats in that order. PlayersDeath freezes play and opens the run-over menu, while
 * CleanRun hides HUDs, destroys things and the room, and marks the run inactive.
 */
using UnityEngine;

public class RunDirector : MonoBehaviour
{
	[SerializeField] protected WorldGraph testWorldGraph;
	[SerializeField] protected Character[] characters;
	protected WorldGraph currentRunWorldGraph;
	private bool isRunActive = false;
	private GameTime.Timer difficultyIncreaseTimer = new GameTime.Timer();
	private float channelDifficultyFactor;
	
	public void ModifyChannelDifficultyFactor(float modifier)
	{
		// Modifiers add to the factor, so +0.2 on a factor of 1.05 gives 1.25.
		channelDifficultyFactor += modifier; 
	} 
	public float GetChannelDifficultyFactor()
	{ 
		return channelDifficultyFactor;
	}
	
	public void StartRun()
	{
		if (isRunActive)
		{
			PlayersDeath();
			CleanRun();
		}
		
		channelDifficultyFactor = 1;
		Debug.LogWarning("Difficulty Hack - Clean me up asap");
		// Stopping the old timer keeps increases from stacking across restarts; six 10-second
		// ticks raise the reset factor of 1 to 1.06.
		difficultyIncreaseTimer?.Stop();
		difficultyIncreaseTimer = Game.instance.time.DelayAction(10, () => { channelDifficultyFactor += .01f; }).SetLoops(-1);

		Game.instance.playerDirector.PreparePlayers(characters);
		currentRunWorldGraph = testWorldGraph;
		currentRunWorldGraph.Reset();
		currentRunWorldGraph.NextFloor(0);
		Game.instance.mapDirector.StartFloor();
		
		Game.instance.typingBoxesDirector.Display();
		Game.instance.textInputDirector.Activate();
		Game.instance.statsDirector.InitRunStats();
		isRunActive = true;
	}

	public void PlayersDeath()
	{
		Game.instance.thingsDirector.StopAllThings();
		Game.instance.typingChallengesDirector.CancelAllActiveTypingContexts();
		Game.instance.textInputDirector.Deactivate();
		Game.instance.roomDirector.StopCurrentRoomBehavior();
		Game.instance.menuDirector.OpenMenu(MenuDirector.MenuState.RunOverMenu);
	}


	public void CleanRun()
	{
		Game.instance.hudDirector.HideAllHuds();
		Game.instance.thingsDirector.DestroyAllThings();
		Game.instance.roomDirector.DestroyCurrentRoom();
		currentRunWorldGraph = null;
		isRunActive = false;
	}

	public bool IsRunActive()
	{ 
		return isRunActive;
	}

}
