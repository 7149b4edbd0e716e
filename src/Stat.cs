/*
 * Tracks a value against a derived maximum, (base + increments) * factor, which is clamped at zero
 * unless negative maxima are allowed. Changing the base, the increments or the factor pulls the
 * current value down to the new maximum. Decrease, increase and set take either an absolute amount
 * or a fraction of the maximum. Decrease and set report whether the value reached zero, and
 * increase reports whether it reached the maximum.
 */
using UnityEngine;

[System.Serializable]
public struct Stat
{
	/// <summary>
	/// False in a default struct; only the constructor sets it, so IsInit tells a configured stat
	/// from an empty one.
	/// </summary>
	bool isInit;
	[SerializeField] float currentValue_;

	[SerializeField] float baseValue_;
	[SerializeField] float incrementalChange_;
	[SerializeField] float factorChange_;
	bool allowNegativeMaxValue_;
	float maxValue_;

	public Stat(float baseValue, bool allowNegativeMaxValue)
	{
		isInit = true;
		this.baseValue_ = baseValue;
		this.incrementalChange_ = 0.0f;
		// The factor starts at 1, and Multiply adds to it, so Multiply(0.5f) makes it 1.5 rather
		// than halving it.
		this.factorChange_ = 1.0f;
		this.currentValue_ = baseValue;

		this.allowNegativeMaxValue_ = allowNegativeMaxValue;
		this.maxValue_ = baseValue;
	}

	public bool IsInit()
	{
		return isInit;
	}

	public void ChangeBaseValue(float baseValue)
	{
		this.baseValue_ = baseValue;
		FixCurrentValue();
	}

	public void Increment(float change)
	{
		incrementalChange_ += change;
		FixCurrentValue();
	}

	public void Multiply(float change)
	{
		factorChange_ += change;
		FixCurrentValue();
	}

	void FixCurrentValue()
    {
		// Only caps from above, and a higher maximum does not raise the value. Example: base 10
		// and current 10, then Increment(-4) caps the value at 6, and Increment(4) leaves it at 6
		// under a maximum of 10.
		currentValue_ = (GetMaxValue() < currentValue_ ? GetMaxValue() : currentValue_);
	}

	public float GetMaxValue()
	{
		// Recomputed on every call, so maxValue_ only caches the last result.
		maxValue_ = (baseValue_ + incrementalChange_) * factorChange_;

		if (allowNegativeMaxValue_ == false && maxValue_ < 0.0f)
		{
			maxValue_ = 0.0f;
		}

		return maxValue_;
	}

	/// <summary>
	/// Amounts of zero or less change nothing and return false. With isFactor the amount is a
	/// fraction of the maximum: a maximum of 50 and an amount of 0.2 remove 10.
	/// </summary>
	public bool DecreaseCurrentValue(float amount, bool isFactor)
	{
		if (amount <= 0.0f)
		{
			return false;
		}

		var maxValue = GetMaxValue();
		if (isFactor)
		{
			currentValue_ -= maxValue * (amount);
		}
		else
		{
			currentValue_ -= amount;
		}

		// When negative maxima are allowed, the value is not clamped and the method returns false.
		if (allowNegativeMaxValue_)
		{
			return false;
		}

			if (currentValue_ < 0.0f)
		{
			currentValue_ = 0.0f;
		}

		return currentValue_ <= 0.0f;
	}

	public bool IncreaseCurrentValue(float amount, bool isFactor)
	{
		if (amount <= 0.0f)
		{
			return false;
		}

		var maxValue = GetMaxValue();
		if (isFactor)
		{
			currentValue_ += maxValue * (amount);
		}
		else
		{
			currentValue_ += amount;
		}

		FixCurrentValue();

		// Compared with the maximum read before the change, so it is true once the value sits at
		// the cap.
		return currentValue_ >= maxValue;
	}

	public float GetCurrentValue()
	{
		return currentValue_;
	}

	public bool SetCurrentValue(float value, bool isFactor)
	{
		var maxValue = GetMaxValue();
		if (isFactor)
		{
			currentValue_ = maxValue * (value);
		}
		else
		{
			currentValue_ = value;
		}

		FixCurrentValue();

		// Only capped from above, so a negative value stays negative; the result is true at zero
		// or below.
		return currentValue_ <= 0.0f;
	}
}
