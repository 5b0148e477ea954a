/*
 * Runs one POI's wandering cycle, which moves only when NPCManager calls TickDecision. Each call
 * first checks whether a pending move has arrived and then, if the current state's random minimum
 * time has passed, picks Idle, Loiter or Relocating by a weighted roll. Loiter and Relocating set
 * a navmesh destination, and arriving puts the POI into Cooldown. When alerted, each decision
 * instead sends the agent toward the player. Update then times how long the player stays within
 * killDistance and shows the loss screen once that reaches killHoldTime. SetSearching turns the
 * vision cone on or off.
 */
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(NavMeshAgent))]
public class POIController : MonoBehaviour
{
    [SerializeField] private GameObject visionCone;

    // State durations
    [Header("State Durations")]
    [SerializeField] private Vector2 idleDuration = new Vector2(6f, 12f);
    [SerializeField] private Vector2 loiterDuration = new Vector2(8f, 15f);
    [SerializeField] private Vector2 relocateDuration = new Vector2(12f, 20f);
    [SerializeField] private Vector2 cooldownDuration = new Vector2(4f, 8f);

    // Movement
    [Header("Movement")]
    [SerializeField] private float loiterRadius = 3f;

    // References
    [Header("References")]
    [SerializeField] private NPCClient npc;
    [SerializeField] private NavMeshAgent agent;

    // Death
    [SerializeField] private float killDistance = 1.5f;
    [SerializeField] private float killHoldTime = 1f;

    // States
    public bool alerted; // STATS ON EVERYONE
    public bool isSearching; // FLASHLIGHT
    /// <summary>
    /// Set only through EnterState. Cooldown is reached only by arriving at a loiter or relocate
    /// destination.
    /// </summary>
    private POIState currentState; // -Idle, -Loiter, -Relocating, -Cooldown
    private float stateEnterTime;
    private float minStateDuration;
    private string currentRoom; // Current Room POI is in

    // Arrival
    private bool hasPendingArrival;
    public NPCManager npcManager;
    private float killTimer;
    private bool hasKilled;

    public enum POIState { Idle, Loiter, Relocating, Cooldown }
    private Transform player;
    private void Awake()
    {
        if (!npc) 
            npc = GetComponent<NPCClient>();

        if (!agent) 
            agent = GetComponent<NavMeshAgent>();

        if (!npcManager)
            npcManager = GameObject.Find("NPCManager").GetComponent<NPCManager>();

        // Marks the NPC as a POI even when the controller is added at runtime, which keeps it out
        // of the regular crowd rounds.
        npc.isPoi = true;

        if (!visionCone)
            visionCone = transform.Find("VisionCone")?.gameObject;

        if (visionCone != null)
        {
            visionCone.GetComponent<POIVisionTrigger>().poi = this; // assign this POI to the vision trigger
            // The cone starts hidden and appears only through SetSearching.
            visionCone.SetActive(false); // default OFF
        }
    }

    private void Start()
    {
        // The starting room comes from the spawn position, so the first Loiter stays in that room.
        currentRoom = RoomManager.Instance.GetRoomNameFromPosition(transform.position);
        EnterState(POIState.Idle);

        GameObject playerObj = GameObject.Find("Player");

        if (playerObj != null)
        {
            player = playerObj.transform;
        }
        else
        {
            Debug.LogError("Player not found. Make sure Player is tagged correctly.");
        }
    }

    private void Update()
    {
        // Only chase when alerted
        if (!alerted || hasKilled || player == null)
            return;

        // Distance check with hold timer
        if (Vector3.Distance(transform.position, player.position) <= killDistance)
        {
            // Only continuous time in range counts. For example, with a hold time of 1 second, 0.6
            // seconds in range followed by a step out resets the timer to zero.
            killTimer += Time.deltaTime;

            if (killTimer >= killHoldTime)
            {
                // Latching this stops all further checks, so the loss screen is shown once.
                hasKilled = true;
                Debug.Log("Player remained in kill range long enough");
                GameObject.Find("UIDocumentManager").GetComponent<UIDocumentManager>().Show("Loss");
            }
        }
        else
        {
            killTimer = 0f; // reset if player escapes
        }
    }

    public void TickDecision()
    {
        // While alerted, the state timers and arrival checks are bypassed entirely, and the
        // destination is refreshed on every decision tick.
        if (alerted) {
            agent.SetDestination(GameObject.Find("Player").transform.position);
            return;
        }

        UpdateArrival();

        if (!CanChangeState())
            return;

        DecideNextState();
    }

    private bool CanChangeState()
    {
        // Example: entering Idle at 100 seconds with a 7-second minimum ignores decisions until
        // 107 seconds.
        return Time.time - stateEnterTime >= minStateDuration;
    }

    private void DecideNextState()
    {
        float roll = Random.value;

        // In an excluded room the roll gives Loiter 70% and Idle 30%, never Relocating. Elsewhere
        // it gives Idle 45%, Loiter 30% and Relocating 25%.
        if (IsInExcludedRoom())
        {
            if (roll < 0.7f)
                EnterState(POIState.Loiter);
            else
                EnterState(POIState.Idle);
            return;
        }

        if (roll < 0.45f)
            EnterState(POIState.Idle);
        else if (roll < 0.75f)
            EnterState(POIState.Loiter);
        else
            EnterState(POIState.Relocating);
    }

    private void EnterState(POIState newState)
    {
        currentState = newState;
        stateEnterTime = Time.time;

        switch (newState)
        {
            case POIState.Idle:
                minStateDuration = RandomRange(idleDuration);
                break;

            case POIState.Loiter:
                minStateDuration = RandomRange(loiterDuration);
                DoLoiter();
                break;

            case POIState.Relocating:
                minStateDuration = RandomRange(relocateDuration);
                DoRelocate();
                break;

            case POIState.Cooldown:
                minStateDuration = RandomRange(cooldownDuration);
                break;
        }
    }

    private void DoLoiter()
    {
        Vector3 point = RoomManager.Instance.GetRandomPointInRoom(currentRoom);
        agent.SetDestination(point);

        hasPendingArrival = true;
    }

    private void DoRelocate()
    {
        string newRoom;

        // Whenever any excluded rooms exist, relocation always targets one of them, where the rule
        // above then keeps the POI.
        if (RoomManager.Instance.HasExcludedRooms())
        {
            newRoom = RoomManager.Instance.GetRandomExcludedRoomName();
        }
        else
        {
            newRoom = RoomManager.Instance.GetRandomRoomName();
        }

        // The room is updated on departure, so during travel IsInExcludedRoom already reports the
        // destination.
        currentRoom = newRoom;

        Vector3 point = RoomManager.Instance.GetRandomPointInRoom(newRoom);
        agent.SetDestination(point);

        hasPendingArrival = true;
    }

    private bool IsInExcludedRoom()
    {
        return RoomManager.Instance.IsRoomExcluded(currentRoom);
    }

    private void UpdateArrival()
    {
        // While the path is still being computed remainingDistance is not meaningful, so arrival
        // is checked only after it is ready.
        if (!hasPendingArrival || agent.pathPending)
            return;

        if (agent.remainingDistance <= agent.stoppingDistance)
        {
            hasPendingArrival = false;
            EnterState(POIState.Cooldown);
        }
    }

    // ---------------------------
    // Utility
    // ---------------------------

    private Vector3 GetRandomNavMeshPosition(Vector3 origin, float radius)
    {
        NavMeshHit hit;

        if (NavMesh.SamplePosition(
            Random.insideUnitSphere * radius + origin,
            out hit,
            radius,
            NavMesh.AllAreas))
        {
            return hit.position;
        }

        return origin;
    }

    private float RandomRange(Vector2 range)
    {
        return Random.Range(range.x, range.y);
    }

    public void SetSearching(bool value)
    {
        isSearching = value;
        // Searching and the vision cone stay in step, so a visible cone means the POI is
        // searching.
        if (visionCone != null)
            visionCone.SetActive(value);
    }

    public void AlertEveryone()
    {
        // Goes through the manager so that every POI is alerted together, not just this one.
        npcManager.SetAllPOIsAlerted(true);
    }

}
