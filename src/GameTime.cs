/*
 * Keeps a pausable game clock and schedules delayed callbacks. Update advances the clock only
 * while not paused, and GetDeltaTime returns zero during a pause. DelayAction builds a Timer, runs
 * its coroutine on this component and returns it, so callers can pause, stop or loop it. Timers
 * measure Unity's Time.time, so SetPause does not hold them back; only a timer's own Pause does.
 */
using System;
using System.Collections;
using UnityEngine;

public class GameTime : MonoBehaviour
{
	/// <summary>
	/// Seconds accumulated while unpaused, reset to zero in Start.
	/// </summary>
	float _time;
	bool _isPause;

	private void Start()
	{
		_time = 0.0f;
		_isPause = false;
	}

	private void Update()
	{
		if (_isPause)
		{
			return;
		}

		_time += Time.deltaTime;
	}

	public void SetPause(bool isPause)
	{
		_isPause = isPause;
	}

	public bool IsPause()
	{
		return _isPause;
	}

	public float GetTime()
	{
		return _time;
	}

	public float GetDeltaTime()
	{
		if (_isPause)
		{
			return 0.0f;
		}

		return Time.deltaTime;
	}

	/// <summary>
	/// Returns null when the callback is null, so callers must check the result before using the
	/// timer.
	/// </summary>
	public Timer DelayAction(float delay, System.Action callback)
	{
		if (callback == null)
		{
			return null;
		}

		Timer timer = new Timer();

		timer.Start(delay, callback, this);
		// The handle is kept so Stop can end the coroutine; destroying this component or
		// deactivating its object ends every running timer.
		timer.coroutine = StartCoroutine(timer.Next());

		return timer;
	}

	[System.Serializable]
	public class Timer
	{
		float startTime_;
		float endTime_;
		float delay_;
		bool isPaused_;
		bool isDone_;
		int loopCount_;
		int loopTarget_;

		System.Action callback_;
		public Coroutine coroutine;

		GameTime manager_;

		public void Start(float delay, System.Action callback, GameTime manager)
		{
			// A delay of zero or less becomes one frame's delta, so the callback waits at least a
			// frame instead of firing during the call.
			if(delay <= 0.0f)
            {
				delay = Time.deltaTime;
            }

			startTime_ = Time.time;
			endTime_ = startTime_ + delay;
			delay_ = delay;
			isPaused_ = false;
			isDone_ = false;
			loopCount_ = 0;
			loopTarget_ = 0;
			callback_ = callback;
			manager_ = manager;
			// coroutine is assigned in Game Time manager
		}

		public void Play()
		{
			isPaused_ = false;
		}

		public void Pause()
		{
			isPaused_ = true;
		}

		/// <summary>
		/// Does nothing once the timer has finished or when no coroutine is set; with complete true
		/// the callback runs once before stopping. A stopped timer still reports IsDone as false.
		/// </summary>
		public void Stop(bool complete = false)
		{
			if (isDone_ || coroutine == null)
			{
				return;
			}

			if (complete)
			{
				callback_();
			}

			manager_.StopCoroutine(coroutine);
		}

		/// <summary>
		/// Only affects the spacing of later loops, not the current end time. As in Start, a delay
		/// of zero or less is raised to one frame.
		/// </summary>
		public void SetDelay(float delay)
		{
			delay_ = delay <= 0.0f ? Time.deltaTime : delay;
		}

		public IEnumerator Next()
		{
			bool isTimeUp = false;

			while (isTimeUp == false)
			{
				if (isPaused_)
				{
					// While paused, the end time moves back by each frame's delta, so paused
					// frames do not count toward the delay.
					endTime_ += Time.deltaTime;
				}

				if (Time.time > endTime_)
				{
					isTimeUp = true;

					callback_();

					// Loop rule: a target of 0 fires once, a negative target loops forever, and a
					// positive n fires n times in total. Example: with SetLoops(3), the count goes
					// to 1 and rearms, to 2 and rearms, then to 3 and stops.
					if (loopTarget_ != 0)
					{
						loopCount_++;

						if (loopTarget_ < 0 || (loopTarget_ > 0 && loopCount_ < loopTarget_))
						{
							// The next end is measured from the previous end rather than from now;
							// if Time.time is already past it, the loop fires again in the same
							// frame.
							endTime_ += delay_;
							isTimeUp = false;
						}
					}
				}
				else
				{
					yield return null;
				}
			}

			isDone_ = true;
		}

		/// <summary>
		/// Returns the timer so the call can be chained after DelayAction; the target is read only
		/// when the timer fires.
		/// </summary>
		public Timer SetLoops(int loopTarget)
		{
			loopTarget_ = loopTarget;
			return this;
		}

		public bool IsDone()
		{
			return isDone_;
		}
	}
}
