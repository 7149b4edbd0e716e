/*
 * Turns typed characters into input for the typing challenges and decides how a typed character
 * matches challenge text. While active, OnGUI forwards each character event for player 0, and
 * Update deselects that player on Escape, Tab, Return or Backspace. CompareChars checks for an
 * exact match, then marks skippable targets, then tries case folding and per-language
 * alternatives. CheckChallengeChar builds on it to count how many challenge characters one
 * keystroke covers. SetTypingLanguage switches off skip flags the language lacks and rebuilds the
 * alternatives table from its forced rules.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

public class TextInputDirector : MonoBehaviour
{
	/// <summary>
	/// Maps a challenge character to the other characters also accepted for it; built by
	/// SetTypingLanguage.
	/// </summary>
	private Dictionary<char, char[]> charComparisonAlternatives = new Dictionary<char, char[]>();
	
	private string typingLanguageId;
	public bool canSkipSpacing;
	public bool canSkipSymbols;
	public bool canSkipPunctuations;
	public bool canSkipNumbers;
	public bool canIgnoreCase;
	public char[] nonInputKeyStrokes = new char[0];
	private Event keyStrokeEvent;


	protected bool isActive = false;
	
	public void Activate()
	{
		isActive = true;
	}
	public void Deactivate()
	{
		isActive = false;
	}

	private void OnGUI()
	{
		if (!isActive)
		{
			return;
		}
		keyStrokeEvent = Event.current;

		if (!keyStrokeEvent.isKey)
		{ return; }
		if (keyStrokeEvent.type != EventType.KeyDown)
		{ return; }
		// Unity sends a typed key as two KeyDown events, one with a keyCode and no character and
		// one with KeyCode.None carrying the character; only the second is processed.
		if (keyStrokeEvent.keyCode != KeyCode.None)
		{ return; }
		if (CatchNonTextInputKeyStrokes(keyStrokeEvent))
		{ 
			return;
		}
		Game.instance.typingChallengesDirector.ProcessKeyboardInput(keyStrokeEvent.character, 0);
		// Use marks the event consumed so other OnGUI code does not also react to it.
		keyStrokeEvent.Use();
	}

	private bool CatchNonTextInputKeyStrokes(Event keyStrokeEvent)
	{
		for (int i = 0; i < nonInputKeyStrokes.Length; i++)
		{
			if (keyStrokeEvent.character == nonInputKeyStrokes[i])
			{
				return true;
			}
		}
		return false;
	}

	private void Update()
	{
		if (!isActive)
		{
			return;
		}
		if (Input.GetKeyDown(KeyCode.Tab))
		{
			UnityEngine.Debug.Log("TAB pressed and catched!");
		}
		if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Tab)
		 || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Backspace))
		{
			Game.instance.typingChallengesDirector.DeselectPlayer(0);
		}
	}
	public bool IsSkippableChar(char c)
	{
		// Each flag only widens what counts as skippable; with all flags off nothing is skippable.
		if (canSkipSpacing && char.IsWhiteSpace(c))
		{
			return true;
		}
		if (canSkipSymbols && char.IsSymbol(c))
		{
			return true;
		}
		if (canSkipPunctuations && char.IsPunctuation(c))
		{
			return true;
		}
		if (canSkipNumbers && char.IsNumber(c))
		{
			return true;
		}
		return false;
	}
	public bool IsChallengeFiltered(string challengeStr, char[] filteredChars)
	{
		for (int i = 0; i < filteredChars.Length; i++)
		{ 
			// Only the first non-skippable character from index 0 decides: a nonzero count means a
			// filtered character starts the challenge.
			if(CheckChallengeChar(challengeStr, 0, filteredChars[i]) > 0)
			{ 
				return true;
			}
		}
		return false;
	}
	
	public int CheckChallengeChar(string challengeStr, int challengeCharIndex, char inputChar)
	{
		// Starts at 1 to count the matched character itself; each skipped leading character adds
		// one.
		int skipCount = 1;
		for (int tcCharIndex = challengeCharIndex; tcCharIndex < challengeStr.Length; tcCharIndex++)
		{
			CharCompareResult compareResult = CompareChars(inputChar, challengeStr[tcCharIndex]);
			switch(compareResult)
			{
				case CharCompareResult.Wrong:
					return 0;
				case CharCompareResult.Skip:
					skipCount++;
					break;
				case CharCompareResult.Correct:
					// Trailing skippable characters are added only if they run to the end of the
					// string; the next Correct or Wrong returns skipCount alone. With punctuation
					// skippable and input 'a', "a!" returns 2 and "a, b" returns 1; with spacing
					// skippable, " a" returns 2.
					int remainingCharCount = 0;
					for (int remainingIndex = tcCharIndex + 1; remainingIndex < challengeStr.Length; remainingIndex++)
					{
						compareResult = Game.instance.textInputDirector.CompareChars(inputChar, challengeStr[remainingIndex]);
						switch (compareResult)
						{
							case CharCompareResult.Correct:
							case CharCompareResult.Wrong:
								return skipCount;
							case CharCompareResult.Skip:
								break;
							default:
								continue;
						}
						remainingCharCount++;
					}
					return skipCount + remainingCharCount;
			}
		}
		UnityEngine.Debug.LogError("Should not happen...");
		return 0;
	}

	public char GetFirstNonSkippableCharacter(string tcStr, int startIndex)
	{
		for (int i = startIndex; i < tcStr.Length; i++)
		{
			if (!IsSkippableChar(tcStr[i]))
			{
				return char.ToLower(tcStr[i]);
				
			}
		}
		// If everything from startIndex on is skippable, the character at startIndex is returned;
		// startIndex must lie inside the string.
		return char.ToLower(tcStr[startIndex]);
	}
	public CharCompareResult CompareChars(char c, char targetChar)
	{
		// The exact check comes first, so a skippable character that is typed exactly still counts
		// as Correct.
		if (c.Equals(targetChar))
		{ return CharCompareResult.Correct; }

		if(IsSkippableChar(targetChar))
		{
			return CharCompareResult.Skip;
		}

		if(canIgnoreCase)
		{
			if (char.IsUpper(targetChar))
			{
				// The alternatives lookup below also uses the lowered target, so with
				// canIgnoreCase an entry keyed on 'e' also serves 'E'.
				targetChar = char.ToLower(targetChar);
			}
			if (char.IsUpper(c))
			{
				c = char.ToLower(c);
			}
			if (c.Equals(targetChar))
			{
				return CharCompareResult.Correct;
			}
		}

		if (charComparisonAlternatives.ContainsKey(targetChar))
		{
			for(int i = 0; i < charComparisonAlternatives[targetChar].Length; i++)
			{
				if(charComparisonAlternatives[targetChar][i].Equals(c))
				{
					return CharCompareResult.Correct;
				}
			}
		}

		return CharCompareResult.Wrong;
	}

	public void SetTypingLanguage(TypingLanguage language)
	{
		typingLanguageId = language.id;
		
		// Flags are only turned off here, never on, so for a language that has a rule the flag
		// keeps its current value.
		if (!language.hasSkipSpacingRule)
		{
			canSkipSpacing = false;
		}
		if (!language.hasSkipSymbolsRule)
		{
			canSkipSymbols = false;
		}
		if (!language.hasSkipPunctuationRule)
		{
			canSkipPunctuations = false;
		}
		if (!language.hasSkipNumbersRule)
		{
			canSkipNumbers = false;
		}
		if (!language.hasCaseReplacementRule)
		{
			canIgnoreCase = false;
		}

		// With no rules the alternatives table keeps its current entries.
		if(language.rules == null)
		{
			return;
		}
		charComparisonAlternatives.Clear();
		for (int i = 0; i < language.rules.Length; i++)
		{
			// Only forced rules add alternatives; the first character of each replacement's rc is
			// added for every character in tcs.
			if(language.rules[i].isForced)
			{
				for (int j = 0; j < language.rules[i].replacements.Length; j++)
				{
					CharReplacement charReplacement = language.rules[i].replacements[j];
					if(charReplacement.rc.Length > 0)
					{
						for (int k = 0; k < charReplacement.tcs.Length; k++)
						{
							if (charComparisonAlternatives.ContainsKey(charReplacement.tcs[k]))
							{
								// A target already present gets the new alternative appended, so
								// several rules can add choices for one character.
								List<char> alternativeChars = charComparisonAlternatives[charReplacement.tcs[k]].ToList();
								alternativeChars.Add(charReplacement.rc[0]);
								charComparisonAlternatives[charReplacement.tcs[k]] = alternativeChars.ToArray();
							}
							else
							{
								charComparisonAlternatives.Add(charReplacement.tcs[k], new char[] { charReplacement.rc[0] });
							}
						}
					}
				}
			}
		}
	}
}
