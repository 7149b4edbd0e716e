/*
 * Tracks per-run statistics, resets them in InitRunStats and counts enemy kills reported by
 * things, raising OnKillCountChangedEvent with each new total.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatsDirector : MonoBehaviour
{
	public struct RunStats
	{
		public float typingTime;
		public int validCharacterCount;
		public Dictionary<char, int> errorsTracker;
		public int enemyKillCount;
	}
	
	private RunStats runStats;
	
	public void InitRunStats()
	{
		runStats = new RunStats()
		{
			errorsTracker = new Dictionary<char, int>()
		};
	}
	public void OnThingKill(Thing thing)
	{
		// Matches the exact runtime type, so an instance of a subclass of Enemy is not counted.
		if (thing.GetType() == typeof(Enemy))
		{
			runStats.enemyKillCount++;
			OnKillCountChangedEvent?.Invoke(runStats.enemyKillCount);
		}
	}

	public event OnKillCountChangedDelegate OnKillCountChangedEvent;
	public delegate void OnKillCountChangedDelegate(int killCount);
}
