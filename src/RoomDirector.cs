/*
 * Builds and tears down the current room from a RoomNodeGraph whose prefab carries a Room
 * component. GenerateRoom copies the prefab's scenery children into the scene, statically batches
 * them and moves the camera. RunRoomCanvas then bakes the nav mesh and starts the graph, which
 * Update steps every frame with a shared RuntimeData until StopCurrentRoomBehavior clears it.
 * EndRoom marks the room done on the map and places a portal on the nav mesh, and
 * DestroyCurrentRoom removes the baked data and every copied element.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;

public class RoomDirector : MonoBehaviour
{ 
	[SerializeField] protected NavMeshSurface navMeshSurface = null;
	private NavMeshQueryFilter navMeshFilter;
	
	protected BehaviorNodeGraph.RuntimeData behaviorRtData = new BehaviorNodeGraph.RuntimeData();

	[HideInInspector] public int walkableAreaMask;
	[HideInInspector] public int notWalkableAreaMask;
	[HideInInspector] public int notWalkableArea;
	

	private List<GameObject> currentRoomElements = new List<GameObject>();

	private RoomNodeGraph currentRoomNodeGraph;

	private void Awake()
	{
		// Area indices become bit masks for NavMesh filters; with Unity's default areas, Walkable
		// is 0, giving mask 1, and Not Walkable is 1, giving mask 2.
		walkableAreaMask = 1 << NavMesh.GetAreaFromName("Walkable");
		notWalkableArea = NavMesh.GetAreaFromName("Not Walkable");
		notWalkableAreaMask = 1 << notWalkableArea;
	}

	private void Update()
	{
		// No graph runs between StopCurrentRoomBehavior and the next GenerateRoom.
		if (currentRoomNodeGraph == null)
		{ return; }

		currentRoomNodeGraph.UpdateGraph(behaviorRtData);
	}

	public BehaviorNodeGraph.RuntimeData GetCurrentRoomBehaviorRtData()
	{
		return behaviorRtData;
	}

	public bool SampleNavMeshPos(Vector3 pos,out Vector3 resultPos, float maxDistance = 1f)
	{
		// The query uses the surface's agent type and only the Walkable area, so points on Not
		// Walkable areas are never snapped to.
		navMeshFilter.agentTypeID = navMeshSurface.agentTypeID;
		navMeshFilter.areaMask = walkableAreaMask;
		
		if (NavMesh.SamplePosition(pos, out NavMeshHit hit, maxDistance, navMeshFilter))
		{
			resultPos = hit.position;
			return true;
		}
		// On failure the input is echoed back, so callers must check the return value rather than
		// trust resultPos.
		resultPos = pos;
		return false;
	}

	public void EndRoom()
	{
		Game.instance.mapDirector.CompleteCurrentRoom();
		GeneratePortals();
	}

	private void GeneratePortals()
	{
		BiomeModel currentBiome = Game.instance.mapDirector.GetCurrentBiome();
		Thing portalThing = Game.instance.thingsDirector.GetThingInstance(currentBiome.mapPortal);

		// The point 5 units in front of the camera is snapped with its own height used as the
		// search distance.
		Vector3 portalPos = MathHelper.GetPointInFront(Game.instance.playerDirector.GetCamera(), 5f);

		if (!SampleNavMeshPos(portalPos, out portalPos, portalPos.y))
		{ 
			Debug.LogError("Could not place the portals at the desired position: " + portalPos);
			return;
		}
		// On the failure path above, the portal instance already created is left as it is, never
		// positioned or started.
		portalThing.SetPositionAndRotation(portalPos, Quaternion.identity);
		portalThing.StartThing();
	}

	public void GenerateRoom(RoomNodeGraph roomNodeGraph)
	{
		if (roomNodeGraph == null) { return; }

		Room roomReference = roomNodeGraph.roomPrefab.GetComponent<Room>();
		if (roomReference == null) { return; }

		// Elements from an earlier room are only dropped from this list, not destroyed, so
		// DestroyCurrentRoom has to run before a new room is generated.
		currentRoomElements.Clear();
		// Only direct children of the prefab are examined; room points, the camera start point and
		// camera points are markers and are never instantiated.
		for (int i = 0; i < roomNodeGraph.roomPrefab.childCount; i++)
		{
			Transform child = roomNodeGraph.roomPrefab.GetChild(i);
			bool isNonCombinableChild = false;
			for (int j = 0; j < roomReference.roomPoints.Length; j++)
			{
				if (child == roomReference.roomPoints[j])
				{
					isNonCombinableChild = true;
					break;
				}
			}
			if (!isNonCombinableChild)
			{
				if (child == roomReference.cameraStartPoint)
				{
					isNonCombinableChild = true;
				}
				else
				{
					for (int j = 0; j < roomReference.cameraPoints.Length; j++)
					{
						if (child == roomReference.cameraPoints[j])
						{
							isNonCombinableChild = true;
							break;
						}
					}
				}
				if (!isNonCombinableChild)
				{
					Transform roomElement = Instantiate(child);
					currentRoomElements.Add(roomElement.gameObject);
				}
			}
		}
		
		// The copies are batched with no root object, so they must stay static afterwards.
		StaticBatchingUtility.Combine(currentRoomElements.ToArray(), null);
		if(!navMeshSurface.enabled)
		{ 
			navMeshSurface.enabled = true;
		}
		currentRoomNodeGraph = roomNodeGraph;
		// The camera is placed from the prefab's own marker transform, since markers were not
		// copied into the scene.
		Game.instance.playerDirector.SetCameraPositionByTransform(roomReference.cameraStartPoint);

	}

	public void RunRoomCanvas()
	{
		// The nav mesh is baked here rather than in GenerateRoom, so RunRoomCanvas must follow
		// GenerateRoom; with currentRoomNodeGraph null, Run throws.
		navMeshSurface.BuildNavMesh();
		currentRoomNodeGraph.Run(behaviorRtData);
	}

	public void StopCurrentRoomBehavior()
	{
		// Clearing fromNode and the last executed nodes lets the same RuntimeData start fresh for
		// the next room's graph.
		behaviorRtData.fromNode = null;
		behaviorRtData._lastExecutedNodes.Clear();
		currentRoomNodeGraph = null;
	}

	public void DestroyCurrentRoom()
	{
		// Baked nav mesh data is removed first, then behavior stops, then the copied elements are
		// destroyed.
		navMeshSurface.RemoveData();
		StopCurrentRoomBehavior();
		
		for(int i = 0; i < currentRoomElements.Count; i++)
		{ 
			Destroy(currentRoomElements[i]);
		}
		currentRoomElements.Clear();
	}
	
}
