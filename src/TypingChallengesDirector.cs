using UnityEngine;
using System.Collections.Generic;
using System;

public class TypingChallengesDirector : MonoBehaviour
{
    /// <summary>
    /// A dictionary of all TypingChallengeCollection categorized by context. Keys of this dictionary corresponds to the contextNames and are the same as in the ContextModel.
    /// </summary>
    private Dictionary<string, List<TypingChallengeCollection>> typingChallengeCollections;

    /// <summary>
    /// A dictionary of all ContextModel. Keys are the name of each context.
    /// </summary>
    private Dictionary<string, TypingContextModel> typingContextModels;

    /// <summary>
    /// Buffer array of the selected context indexes per player.
    /// </summary>
    private int[] selectedContextIndexes;

    /// <summary>
    /// Buffer array of the selected challenge indexes per player.
    /// </summary>
    private int[] selectedChallengeIndexes;

    /// <summary>
    /// Affect the basic context type for the next bot context sequence.
    /// </summary>
    private TypingContextModel basicContextModelReplacement;

    /// <summary>
    /// List of all typing contexts being used. If nothing is displayed, it is an empty list.
    /// </summary>
    private List<TypingContext> activeTypingContexts;

    /// <summary>
    /// Prepare the Dictionaries and Lists.
    /// </summary>
    private void Awake()
    {

        typingChallengeCollections = new Dictionary<string, List<TypingChallengeCollection>>();
        typingContextModels = new Dictionary<string, TypingContextModel>();
        activeTypingContexts = new List<TypingContext>();
    }

    /// <summary>
    /// Must be called before any input or selection call, since those index these arrays by player.
    /// </summary>
    public void PrepareSelectionIndexes(int playerCount)
    {
        selectedContextIndexes = new int[playerCount];
        selectedChallengeIndexes = new int[playerCount];
        ResetSelectionIndexes();
    }

    /// <summary>
    /// Set all indexes in the buffers to -1.
    /// </summary>
    private void ResetSelectionIndexes()
    {
        for (int i = 0; i < selectedChallengeIndexes.Length; i++)
        {
            selectedContextIndexes[i] = -1;
            selectedChallengeIndexes[i] = -1;
        }
    }

    /// <summary>
    /// Call this method to clear the content of the typing challenge collections.
    /// </summary>
    public void ClearCollections()
    {
        typingChallengeCollections.Clear();
        
    }

    /// <summary>
    /// Call this method to add a new context to the dictionary of contexts.
    /// </summary>
    /// <param name="contextModel"></param>
    public void AddContextModel(TypingContextModel contextModel)
    {
        // Dictionary.Add throws if a model with the same name was already added.
        typingContextModels.Add(contextModel.name, contextModel);
    }

    /// <summary>
    /// Call this to add a new Collection to the Director and organized it by context.
    /// </summary>
    /// <param name="collection"></param>
    public void AddCollection(TypingChallengeCollection collection)
    {
        // Each challenge is copied out, patched and written back; this matters if TypingChallenge
        // is a struct.
        for (int i = 0; i < collection.typingChallenges.Length; i++)
        {
            TypingChallenge challenge = collection.typingChallenges[i];
            // Reference text falls back to the display text, and then display text falls back to
            // reference, so either one alone is enough.
            if (challenge.referenceText == "" || challenge.referenceText == null) challenge.referenceText = challenge.displayText;
            if (challenge.displayText == "" || challenge.displayText == null)
            {
                if (challenge.referenceText == "" || challenge.referenceText == null)
                {
                    Debug.LogError(collection.name + " contains an empty typing challenge... Check the reference texts.");
                }
                challenge.displayText = challenge.referenceText;
            }
            challenge.ComputeDifficulty();
            collection.typingChallenges[i] = challenge;
        }
        
        //We create a cluster for each context model associated with this collection
        for (int i = 0; i<collection.contextKeys.Length; i++)
        {
            if (!typingChallengeCollections.ContainsKey(collection.contextKeys[i])) typingChallengeCollections.Add(collection.contextKeys[i], new List<TypingChallengeCollection>());
            typingChallengeCollections[collection.contextKeys[i]].Add(collection);
        }
    }

    /// <summary>
    /// Get all following chars of each challenge from all active typing contexts.
    /// </summary>
    public char[] GetChallengeNextChars()
    {
        int length = 0;
        for (int i = 0; i<activeTypingContexts.Count; i++)
        {
            length += activeTypingContexts[i].GetChallengeCount();
        }
        char[] result = new char[length];
        int count = 0;
        for (int i = 0; i < activeTypingContexts.Count; i++)
        {
            for (int j = 0; j< activeTypingContexts[i].GetChallengeCount(); j++)
            {
                result[count] = activeTypingContexts[i].GetChallengeCurrentChar(j);
                count++;
            }
        }
        return result;
    }
    
    /// <summary>
    /// Add challenges to the given array from a random available collection of the context.
    /// </summary>
    /// <param name="model">A context Model to send to the TypingChallenge to setup text.</param>
    /// <param name="challenges">An array reference to fill challenges in.</param>
    /// <param name="mandatoryNonRandomTcCount">The quantity of non random typing challenges that need to be put at the beginning of the array challenges.</param>
    public void GetChallenges(TypingContextModel model, ref TypingChallenge[] challenges, int challengeCount, int mandatoryNonRandomTcCount)
    {
        //Initialize list of chars
        char[] filteredChars = GetChallengeNextChars();

        //Search a random available collection that has enough challenges
        int randomAvailableCollectionIndex = GetRandomAvailableCollectionIndex(model.name, challengeCount, filteredChars);
        // When no collection is found, the challenges array is left unchanged.
        if (randomAvailableCollectionIndex < 0) return;

        //Add challenges to the list
        typingChallengeCollections[model.name][randomAvailableCollectionIndex].GetTypingChallenges(model, ref challenges, challengeCount, mandatoryNonRandomTcCount, filteredChars);
    }

    /// <summary>
    /// Returns a valid index to access a typing challenge collection, that have enough typings challenges available
    /// </summary>
    /// <param name="contextName">Context's name to use to access the right typing challenges list and context.</param>
    /// <param name="challengeCount">How many challenges will the context have to use?</param>
    public int GetRandomAvailableCollectionIndex(string contextName, int challengeCount, char[] filteredChars)
    {
        //Check the first time
        List<TypingChallengeCollection> collections = typingChallengeCollections.GetValueOrDefault(contextName, new List<TypingChallengeCollection>());
        int randomAvailableIndex = collections.GetRandomIndex((x) => { return x.HasEnoughTcAvailable(challengeCount, filteredChars); });
        if (randomAvailableIndex >= 0) return randomAvailableIndex;

        //Reset used status if all challenle collections are already used and we have no more available chllenges
        for (int i = 0; i < collections.Count; i++) collections[i].ResetIsUsedStatus();

        //Check for second time
        randomAvailableIndex = collections.GetRandomIndex((x) => { return x.HasEnoughTcAvailable(challengeCount, filteredChars); });
        if (randomAvailableIndex >= 0) return randomAvailableIndex;

        Debug.LogError(contextName + " has no valid typing challenge collection... Check the data");
        return -1;
    }

    /// <summary>
    /// Temporary method for Bot Timings for Success to change the basic context for the current mission.
    /// Set the basic context for the current wordblock.
    /// </summary>
    public void SetBasicContextReplacement(string contextName)
    {
        basicContextModelReplacement = typingContextModels[contextName];
    }

    /// <summary>
    /// Instantiate a new context from a valid context name and returns it.
    /// </summary>
    /// <param name="contextName">Name of the context to generate.</param>
    /// <param name="relatedThings">Reference of related thing that the context will go to.</param>
    /// <returns></returns>
    public TypingContext GetContext(string contextName, ref Thing[] relatedThings)
    {
        //Fetch context model
        if (!typingContextModels.ContainsKey(contextName)) return null;
        TypingContextModel contextModel = typingContextModels[contextName];

        //Instanticiate a context from the right type
        Type type = Type.GetType("TypingContext" + contextModel.type);
        // Type names are built as "TypingContext" plus the model type, so a model type must match
        // an existing class name suffix.
        if (type == null)
        {
            Debug.LogError(contextName + "'s type name is broken. Please check the context's mod data...");
            return null;
        }
        // The instance is registered only if Init succeeds; a failed context is never active.
        TypingContext typingContext = Activator.CreateInstance(type) as TypingContext;
        if (!typingContext.Init(contextModel, ref relatedThings))
        {
            return null;
        }

        //Add to the active context list and return reference.
        AddActiveTypingContext(typingContext);

        return typingContext;
    }

    /// <summary>
    /// Add a new active typing context to the list and setup his index.
    /// </summary>
    /// <param name="typingContext"></param>
    private void AddActiveTypingContext(TypingContext typingContext)
    {
        // Each context's index always equals its position in activeTypingContexts; removal keeps
        // this true.
        typingContext.index = activeTypingContexts.Count;
        activeTypingContexts.Add(typingContext);
    }

    /// <summary>
    /// Remove from the active typing context list. This method does deselect any context from any player.
    /// </summary>
    public void RemoveAndDeselectActiveTypingContext(TypingContext typingContext)
    {
        // Deselection must happen before RemoveAt, while the index still points at this context.
        DeselectContext(typingContext.index);
        activeTypingContexts.RemoveAt(typingContext.index);
        for (int i = 0; i < activeTypingContexts.Count; i++)
        {
            if (activeTypingContexts[i].index > typingContext.index) activeTypingContexts[i].index--;
        }

        //Update the selected indexes since the active context list was modified.
        for (int i = 0; i < selectedContextIndexes.Length; i++)
        {
            // Player selections above the removed slot shift down by one, so they keep pointing at
            // the same contexts.
            if (selectedContextIndexes[i] > typingContext.index) selectedContextIndexes[i]--;
        }
        
    }

    /// <summary>
    /// This is the gateway of the director to a keyboard input event.
    /// It will check and operates the detail for the given input.
    /// It will deselect boxes if a wrong input is made and check the right box to least on. 
    /// If no box is the choice of the action or is right even though a box is selected, it will select a typing box and process the input.
    /// </summary>
    /// <param name="inputChar">The character input by the player</param>
    public void ProcessKeyboardInput(char inputChar, int playerIndex)
    {
        //If no box is selected yet, the following actions are checked
        if (selectedContextIndexes[playerIndex] == -1)
        {
            //This if check if there is only one box that contains the input character and select if possible. Else, nothing will be processed.
            int matchingChallengeCount = 0; //Will only use it as a bool, since we will stop if there is more than 1.
            bool success = false;
            int contextIndex = -1;
            int challengeIndex = -1;
            // Every context with a matching first char is offered the key, so one keystroke may
            // advance several challenges. A selection happens only when exactly one matches and
            // its input call returned false.
            for (int h = activeTypingContexts.Count - 1; h >= 0; h--)
            {
                if (activeTypingContexts[h].SearchChallengeWithFirstChar(inputChar,  out int index))
                {
                    success = activeTypingContexts[h].ProcessInputChar(inputChar, index);
                    contextIndex = h;
                    challengeIndex = index;
                    matchingChallengeCount++;
                }
            }
            if (matchingChallengeCount == 1 && !success)
            {
                SelectContextAndChallenge(playerIndex, contextIndex, challengeIndex);
            }
        }
        //If a box is selected, the input is send to this box and nothing else.
        else
        {
            // While a player holds a selection, keys go only to that challenge and never select
            // another.
            activeTypingContexts[selectedContextIndexes[playerIndex]].ProcessInputChar(inputChar, selectedChallengeIndexes[playerIndex]);
        }
    }

    /// <summary>
    /// Assign a challenge to a player if selectable.
    /// </summary>
    /// <param name="playerIndex">Index of the player</param>
    /// <param name="activeContextIndex">Index of the active context.</param>
    /// <param name="challengeIndex">Index of the challenge in the context</param>
    public void SelectContextAndChallenge(int playerIndex, int activeContextIndex, int challengeIndex)
    {
        //Select the box in the context
        activeTypingContexts[activeContextIndex].SelectTypingBox(challengeIndex);

        //Save buffer values
        selectedContextIndexes[playerIndex] = activeTypingContexts[activeContextIndex].index;
        selectedChallengeIndexes[playerIndex] = challengeIndex;
    }

    /// <summary>
    /// Deselect the given context and remove it from any player selection status.
    /// </summary>
    public void DeselectContext(int contextIndex)
    {
        for (int i = 0; i < selectedContextIndexes.Length; i++)
        {
            if (selectedContextIndexes[i] == contextIndex)
            {
                // Clears every player who held any challenge in this context.
                activeTypingContexts[selectedContextIndexes[i]].DeselectTypingBox(selectedChallengeIndexes[i]);
                selectedContextIndexes[i] = -1;
                selectedChallengeIndexes[i] = -1;
            }
        }
    }

    public void DeselectPlayer(int playerIndex)
    {
        //Check if the player has no challenge selected. If so, return.
        if (selectedContextIndexes[playerIndex] == -1) return;
        //Else, deselect the box right away.
        activeTypingContexts[selectedContextIndexes[playerIndex]].DeselectTypingBox(selectedChallengeIndexes[playerIndex]);
        //Reset buffered indexes of the player.
        selectedContextIndexes[playerIndex] = -1;
        selectedChallengeIndexes[playerIndex] = -1;
    }

    public void DeselectChallenge(int contextIndex, int challengeIndex)
    {
        //For each player, check if they have the same selected index. If one player has no selection, the index of the buffer must be -1.
        for (int i = 0; i < selectedContextIndexes.Length; i++)
        {
            //Check if one of the players has selected this box.
            if (selectedContextIndexes[i] == contextIndex && selectedChallengeIndexes[i] == challengeIndex)
            {
                //If so, deselect the player's buffered indexes.
                selectedContextIndexes[i] = -1;
                selectedChallengeIndexes[i] = -1;
            }
        }
        // The box is deselected even when no player had selected it.
        activeTypingContexts[contextIndex].DeselectTypingBox(challengeIndex);
    }
    
    /// <summary>
    /// Cancel all active typing contextsin the queue. Useful to end a mission properly.
    /// </summary>
    public void CancelAllActiveTypingContexts()
    {
        // The count is captured first and element 0 is cancelled each time; this relies on Cancel
        // removing the context from the list.
        for (int i = activeTypingContexts.Count, j = 0; j < i; j++)
        {
            activeTypingContexts[0].Cancel();  
        }
    }
}
