using System.Collections.Generic;
using UnityEngine;

public class PlayerDirector : MonoBehaviour
{
    /// <summary>
    /// Raised once per DamagePlayer call. When the hit killed the last living player, it is raised
    /// after PlayersDeath.
    /// </summary>
    public delegate void OnDamageDelegate(Enemy.Attack.Damage damage, bool isDead);
    public event OnDamageDelegate OnDamageEvent;
    /// <summary>
    /// Each line holds one attack slot at index 0 and waiting slots at 1 and 2.
    /// </summary>
    private List<EngagementLine> _engagementLines = new List<EngagementLine>();
    private Player[] players = new Player[0];

    [SerializeField] protected Camera _playerCamera;
    /// <summary>
    /// GetPlayerCameraPosition forces local x negative for player 0 and positive otherwise, so only
    /// its magnitude matters.
    /// </summary>
    [SerializeField] protected Vector3 _playerCameraOffset;
    [SerializeField] protected Vector3 _playerCameraOffsetSolo;
    private Transform _playerCameraTransform;

    [SerializeField] protected float _engagementLinesDistanceFromCamera;
    [SerializeField] protected float _engagementLinesHorizontalOffset;
    [SerializeField] protected Vector3 _engagementLinesWaitingPointsOffsetMid;
    [SerializeField] protected Vector3 _engagementLinesWaitingPointOffsetLeft;
    [SerializeField] protected Vector3 _engagementLinesWaitingPointOffsetRight;
    /// <summary>
    /// Expected to be 1 to 3. CalculateAttackPoints falls back to 2, but
    /// GetPlayerIndexFromEngagementLineIndex reads this raw value.
    /// </summary>
    [SerializeField] protected int _engagementLinesCount;
    [SerializeField] protected LayerMask playerVisibilityMask;

    #region Initialization
    void Awake()
    {
        _playerCameraTransform = _playerCamera.transform;
    }

    /// <summary>
    /// Replaces any earlier players, builds a HUD for each one and sizes the typing selection
    /// indexes to the character count.
    /// </summary>
    public void PreparePlayers(Character[] characters)
    {
        players = new Player[characters.Length];
        for (int i = 0; i < characters.Length; i++)
        {
            players[i] = new Player(characters[i]);
            Game.instance.hudDirector.PreparePlayerHud(players[i]);
        }

        Game.instance.typingChallengesDirector.PrepareSelectionIndexes(characters.Length);
    }

    #endregion

    void OnDrawGizmosSelected()
    {
        // Draws a cube on each engagement position and on each target position
        for (int i = 0; i < _engagementLines.Count; i++)
        {
            Gizmos.color = Color.red;
            for (int j = 0; j < _engagementLines[i].positions.Length; j++)
            {
                Gizmos.DrawCube(_engagementLines[i].positions[j], Vector3.one);
            }
            Gizmos.color = Color.green;
            Gizmos.DrawCube(_engagementLines[i].targetPosition, Vector3.one);
        }
    }

    public void CalculateAttackPoints()
    {
        int numberOfAttackPoints = _engagementLinesCount;

        // An out-of-range count is logged and replaced by 2 for this layout only; the serialized
        // field keeps its value.
        if (numberOfAttackPoints <= 0 || numberOfAttackPoints > 3)
        {
            Debug.LogError("maxAttackPoints can't be lower than 1 or higher than 3, check your data.");
            numberOfAttackPoints = 2;
        }

        // Each new line gets fresh arrays, so every occupation flag resets and slot indexes held
        // from before now point into all-free lines.
        _engagementLines.Clear();

        Vector3 forward = _playerCameraTransform.forward;
        // Flattening forward keeps the attack points at camera height even when the camera
        // pitches.
        forward.y = 0;
        forward.Normalize();

        Vector3 positionForward = _playerCameraTransform.position + (forward * _engagementLinesDistanceFromCamera);

        // With one line, the attack point sits straight ahead and its target is the camera itself.
        // The waiting slots use the mid offset and its x-mirror.
        if (numberOfAttackPoints == 1)
        {
            EngagementLine newEngagementLine = new EngagementLine(positionForward);
            newEngagementLine.targetPosition = _playerCameraTransform.position;

            Vector3 waitingPosition = positionForward + _playerCameraTransform.TransformDirection(_engagementLinesWaitingPointsOffsetMid);
            newEngagementLine.positions[1] = waitingPosition;

            Vector3 reversedWaitingPosition = _engagementLinesWaitingPointsOffsetMid;
            reversedWaitingPosition.x = -reversedWaitingPosition.x;
            waitingPosition = positionForward + _playerCameraTransform.TransformDirection(reversedWaitingPosition);
            newEngagementLine.positions[2] = waitingPosition;

            _engagementLines.Add(newEngagementLine);

            return;
        }

        for (int i = 0; i < numberOfAttackPoints; i++)
        {
            // Spreads the lines over -1..1: three lines give -1, 0, 1 and two lines give -1, 1.
            float newSample = i / (numberOfAttackPoints - 1f);
            newSample = (newSample * 2f) - 1;
            // For example, with a horizontal offset of 4 and three lines, the attack points lie 4
            // units left, centred and 4 units right along the camera's right.
            Vector3 newRightPosition = positionForward + (_playerCameraTransform.right * newSample * _engagementLinesHorizontalOffset);

            EngagementLine newEngagementLine = new EngagementLine(newRightPosition);
            // Targets fan out at 15% of that spacing around the camera, which is 0.6 units either
            // side in the example.
            newEngagementLine.targetPosition = _playerCameraTransform.position + (_playerCameraTransform.right * newSample * 0.15f * _engagementLinesHorizontalOffset);

            Vector3 relativeWaitingPoint;
            Vector3 relativeMirroredWaitingPoint;
            // Lines left of centre take the right offset first and lines right of centre take the
            // left offset. Only the centre line of three reaches the equality branch.
            if (i < ((numberOfAttackPoints - 1f) / 2f))
            {
                relativeWaitingPoint = _engagementLinesWaitingPointOffsetRight;
                relativeMirroredWaitingPoint = _engagementLinesWaitingPointOffsetLeft;
            }
            else if (i == ((numberOfAttackPoints - 1f) / 2f))
            {
                Debug.Log((numberOfAttackPoints - 1f) / 2f);
                relativeWaitingPoint = _engagementLinesWaitingPointsOffsetMid;
                relativeMirroredWaitingPoint = _engagementLinesWaitingPointsOffsetMid;
            }
            else
            {
                relativeWaitingPoint = _engagementLinesWaitingPointOffsetLeft;
                relativeMirroredWaitingPoint = _engagementLinesWaitingPointOffsetRight;
            }
            // The second slot negates x of its offset, so side lines get mirrored waiting pairs
            // and the centre line gets the mid offset reflected.
            relativeMirroredWaitingPoint.x = -relativeMirroredWaitingPoint.x;


            Vector3 waitingPosition = newRightPosition + _playerCameraTransform.TransformDirection(relativeWaitingPoint);
            newEngagementLine.positions[1] = waitingPosition;
            waitingPosition = newRightPosition + _playerCameraTransform.TransformDirection(relativeMirroredWaitingPoint);
            newEngagementLine.positions[2] = waitingPosition;
            _engagementLines.Add(newEngagementLine);
        }

    }

    public void FreeEngagementPosition(int engagementLineIndex, int positionIndex)
    {
        // A Blocked engagement keeps its line index with a position index of -1: no slot to free.
        if (engagementLineIndex <= -1 || positionIndex <= -1) return;
        // The list indexer returns a struct copy, but occupationStatus is an array, so this write
        // reaches the stored line.
        _engagementLines[engagementLineIndex].occupationStatus[positionIndex] = false;
    }

    public int GetOccupiedWaitingPositionCount()
    {
        int occuppiedPointCount = 0;

        for (int i = 0; i < _engagementLines.Count; i++)
        {
            // Starting at 1 skips the attack slot, so only waiting slots are counted;
            // HasFreeWaitingPosition does the same.
            for (int j = 1; j < _engagementLines[i].occupationStatus.Length; j++)
            {
                if (_engagementLines[i].occupationStatus[j] == true)
                    occuppiedPointCount += 1;
            }
        }

        return occuppiedPointCount;
    }

    public bool HasFreeWaitingPosition()
    {
        for (int i = 0; i < _engagementLines.Count; i++)
        {
            for (int j = 1; j < _engagementLines[i].occupationStatus.Length; j++)
            {
                if (_engagementLines[i].occupationStatus[j] == false)
                    return true;
            }
        }

        return false;
    }

    public bool HasFreeAttackPosition()
    {
        for (int i = 0; i < _engagementLines.Count; i++)
        {
            if (_engagementLines[i].occupationStatus[0] == false)
                return true;
        }
        return false;
    }

    public EngagementStatus EngagePlayers(Vector3 fromPos, bool stayInLine, ref int engagementLineIndex, ref int positionIndex)
    {
        // The old slot is released first, so a re-engaging caller does not keep it. Both indexes
        // then read -1 until a new slot is found.
        if (engagementLineIndex > -1) FreeEngagementPosition(engagementLineIndex, positionIndex);

        engagementLineIndex = -1;
        positionIndex = -1;

        if (stayInLine)
        {
            // In-line mode keeps the nearest line. If all three of its slots are full,
            // positionIndex stays -1 and the result is Blocked on that line.
            engagementLineIndex = GetClosestEngagementLineIndex(fromPos);
            _engagementLines[engagementLineIndex].GetFirstFreePositionIndex(ref positionIndex);
        }
        else
        {
            //Finds closest engagementLine
            int closestEngagementLineIndex = GetClosestEngagementLineIndex(fromPos);
            int closestFreeWaitingPositionIndexInClosestLine = -1;

            //Checks if position is free
            _engagementLines[closestEngagementLineIndex].GetFirstFreePositionIndex(ref closestFreeWaitingPositionIndexInClosestLine);

            //If it is, give it to the player
            if (closestFreeWaitingPositionIndexInClosestLine == 0)
            {
                engagementLineIndex = closestEngagementLineIndex;
                positionIndex = closestFreeWaitingPositionIndexInClosestLine;

                return OccupyEngagementLine(engagementLineIndex, positionIndex);
            }

            //Else searches for free waiting position in all engagement lines
            for (int i = 0; i < _engagementLines.Count; i++)
            {
                // A free attack slot in any line beats a waiting slot in the closest line.
                // Otherwise both indexes end up holding the last line whose first free slot was a
                // waiting slot.
                if (_engagementLines[i].GetFirstFreePositionIndex(ref positionIndex))
                {
                    engagementLineIndex = i;

                    //If the player got an attack position, return it
                    if (positionIndex == 0)
                    {
                        return OccupyEngagementLine(engagementLineIndex, positionIndex);
                    }
                }
            }

            //If there is a free waiting position, return it if we didn't find any attacking position
            if (closestFreeWaitingPositionIndexInClosestLine != -1)
            {
                // The closest line's waiting slot is preferred over waiting slots in other lines.
                engagementLineIndex = closestEngagementLineIndex;
                positionIndex = closestFreeWaitingPositionIndexInClosestLine;

                return OccupyEngagementLine(engagementLineIndex, positionIndex);
            }
        }

        // Reached in-line, or when the closest line is full. In that case it uses the loop's
        // waiting slot, or returns Blocked with both indexes at -1 when every line is full.
        return OccupyEngagementLine(engagementLineIndex, positionIndex);
    }

    public EngagementStatus OccupyEngagementLine(int engagementLineIndex, int positionIndex)
    {
        EngagementStatus engagementStatus = EngagementStatus.Blocked;
        // A negative slot writes nothing and yields Blocked. Otherwise the flag is set whatever
        // its previous value was.
        if (positionIndex >= 0)
        {
            _engagementLines[engagementLineIndex].occupationStatus[positionIndex] = true;
            if (positionIndex == 0)
            {
                engagementStatus = EngagementStatus.Attacking;
            }
            else
            {
                engagementStatus = EngagementStatus.Waiting;
            }
        }

        return engagementStatus;
    }

    public int GetRandomPlayerIndex()
    {
        return UnityEngine.Random.Range(0, players.Length);
    }

    public int GetPlayerIndexFromPosition(Vector3 fromPos)
    {
        if (players.Length <= 1)
        {
            return 0;
        }

        int engagementLineIndex = GetClosestEngagementLineIndex(fromPos);
        return GetPlayerIndexFromEngagementLineIndex(engagementLineIndex);
    }

    public int GetPlayerIndexFromEngagementLineIndex(int engagementLineIndex)
    {
        if (players.Length <= 1)
        {
            return 0;
        }

        // Maps a line to a side. With three lines, indexes 0, 1, 2 give -2, 0, 2: player 0, a
        // random 0 or 1, then player 1. With two lines they give -1 and 1.
        int playersRatio = (engagementLineIndex * 2) - (_engagementLinesCount - 1);

        if (playersRatio < 0)
        {
            return 0;
        }

        if (playersRatio == 0)
        {
            return UnityEngine.Random.Range(0, 2);
        }

        return 1;
    }

    public int GetClosestEngagementLineIndex(Vector3 fromPos)
    {
        int closestEngagementLineIndex = 0;
        // Compares squared distances to each attack slot. At least one line must exist, and ties
        // keep the lower index.
        float closestDistance = (fromPos - _engagementLines[0].positions[0]).sqrMagnitude;
        for (int i = 1; i < _engagementLines.Count; i++)
        {
            float newDistance = (fromPos - _engagementLines[i].positions[0]).sqrMagnitude;
            if (newDistance < closestDistance)
            {
                closestEngagementLineIndex = i;
                closestDistance = newDistance;
            }
        }

        return closestEngagementLineIndex;
    }

    public Vector3 GetEngagementLinePosition(int engagementLineIndex, int positionIndex)
    {
        return _engagementLines[engagementLineIndex].positions[positionIndex];
    }

    public Transform GetCamera()
    {
        return _playerCameraTransform;
    }

    public void SetCameraPositionByTransform(Transform transform)
    {
        _playerCameraTransform.SetPositionAndRotation(transform.position, transform.rotation);
        // Recomputing re-anchors the lines to the new pose and frees every slot.
        Game.instance.playerDirector.CalculateAttackPoints();
    }

    public Vector3 GetCameraPosition()
    {
        return _playerCameraTransform.position;
    }

    public Vector3 GetPlayerCameraPosition(int playerIndex)
    {
        if (players.Length == 1)
        {
            return _playerCameraTransform.TransformPoint(_playerCameraOffsetSolo);
        }

        // Taking the absolute value first keeps repeated calls stable, even though the player 0
        // branch leaves this field negated.
        _playerCameraOffset.x = Mathf.Abs(_playerCameraOffset.x);

        if (playerIndex == 0)
        {
            // Player 0 sits on the camera's left, matching the left lines that
            // GetPlayerIndexFromEngagementLineIndex gives it.
            _playerCameraOffset.x = -_playerCameraOffset.x;
            return _playerCameraTransform.TransformPoint(_playerCameraOffset);
        }
        else
        {
            return _playerCameraTransform.TransformPoint(_playerCameraOffset);
        }
    }

    public Vector3 GetEngagementLineTargetPositionFromPos(Vector3 fromPosition)
    {
        return GetEngamentLineTargetPosition(GetClosestEngagementLineIndex(fromPosition));
    }

    public Vector3 GetEngamentLineTargetPosition(int engagementLineIndex)
    {
        return _engagementLines[engagementLineIndex].targetPosition;
    }

    public void DamagePlayer(Enemy.Attack.Damage damage)
    {
        // Health falls by the attack model's damage, and Damage reports whether this player is now
        // dead.
        bool isDead = players[damage.targetPlayerIndex].Damage(damage.attackModel.damage);

        if (isDead)
        {
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i].IsDead() == false)
                {
                    // Others still live: the hit is reported, without PlayersDeath.
                    OnDamageEvent?.Invoke(damage, isDead);
                    return;
                }
            }

            // Reached only when every player is dead; the event below still fires afterwards.
            Game.instance.runDirector.PlayersDeath();
        }

        OnDamageEvent?.Invoke(damage, isDead);
    }

    public Player GetPlayer(int playerIndex)
    {
        return players[playerIndex];
    }

    public int GetPlayerCount()
    {
        return players.Length;
    }

    public bool IsThingInPlayersLineOfSight(Thing thing)
    {
        Vector3 pos = thing.position;

        pos.y += thing.GetModel().height * 0.5f;

        //Checks if thing is in view
        if (!_playerCamera.IsWithinCameraFieldOfView(pos))
        {
            return false;
        }

        // The ray stops at the target point, so colliders behind it do not count, and triggers
        // never block.
        Vector3 dir = pos - _playerCameraTransform.position;

        //Checks if thing is behind a wall
        if (Physics.Raycast(_playerCameraTransform.position, dir, dir.magnitude, playerVisibilityMask, QueryTriggerInteraction.Ignore))
        {
            return false;
        }

        return true;
    }
}
