/*
 * Runs the whole crowd from one Update that drives several independent timers. A fixed-rate tick
 * calls Tick on every registered NPC, and POI decisions and health checks each run on their own
 * interval. Movement uses either random debug room moves or periodic wander and room-change
 * rounds, depending on debugMovements. Start sets the tick interval, spawns 55 regular NPCs in two
 * named rooms and then four POIs. A POI is created through the regular spawn path, so it sits in
 * both npcs and pois. Alerts switch on every POI at once and clear after 20 seconds or on an
 * explicit call. The health check sets POIs searching when a POI has newly hit zero health while
 * the player's maskDirty flag is set.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;

public class NPCManager : MonoBehaviour
{
    // Spawning
    [Header("Spawning")]
    [SerializeField] private NPCClient npcPrefab;

    // Ticks
    [Header("Ticks")]
    [SerializeField] private float ticksPerSecond = 5f;
    /// <summary>
    /// Seconds between ticks, derived from ticksPerSecond in Start and SetTicksPerSecond.
    /// </summary>
    private float tickInterval;
    private float tickTimer;

    // NPC Behavior
    [Header("NPC Behavior")]
    [SerializeField] private float npcDecisionInterval = 5f;
    [SerializeField] private float moveRadius = 10f;
    /// <summary>
    /// Base share of regular NPCs sent to wander in each decision round, before the random spread
    /// is applied.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float wanderPercentage = 0.2f;
    [SerializeField, Range(0f, 1f)] private float changeRoomPercentage = 0.1f;
    /// <summary>
    /// Maximum random amount added to or subtracted from each share per round.
    /// </summary>
    [SerializeField, Range(0f, 0.25f)] private float percentageSpread = 0.05f;
    private float npcDecisionTimer;

    // POI Decisions
    [Header("POI Decisions")]
    [SerializeField] private float poiDecisionInterval = 2.5f;
    private float poiDecisionTimer;

    // POI Health Checks
    [Header("POI Health Checks")]
    [SerializeField] private float healthCheck = 60f;
    private float healthCheckTimer;
    /// <summary>
    /// POIs whose death has already been counted, so each one triggers at most one reaction.
    /// </summary>
    private readonly HashSet<NPCClient> deadPOIs = new HashSet<NPCClient>();

    // Debug Flow Movement
    [SerializeField] private List<NPCClient> npcs = new List<NPCClient>();
    [SerializeField] private List<NPCClient> pois = new List<NPCClient>();

    // Debug Movements
    [Header("Debug Movement")]
    [SerializeField] private float moveCommandInterval = 5f;
    private float moveTimer;
    [SerializeField] private bool debugMovements = false;

    // POI Aggro Cooldown [REQUIRED]
    Coroutine cooldownCoroutine;


    private void Start()
    {
        // With the default 5 ticks per second this gives 0.2 seconds.
        tickInterval = 1f / ticksPerSecond;
        tickTimer = 0f;
        moveTimer = 0f;

        // Regular NPCs spawn first, then POIs, and the golden mask is assigned only after all four
        // POIs are registered.
        SpawnAllNPCs();
        SpawnPOIs();
    }

    private void Update()
    {
        // Tick timer
        tickTimer += Time.deltaTime;
        if (tickTimer >= tickInterval)
        {
            // Subtracting keeps the overshoot, so the average rate holds. For example, 0.23
            // seconds accumulated leaves 0.03 toward the next tick. At most one tick runs per
            // frame, even after a long frame.
            tickTimer -= tickInterval;
            RunTick();
        }

        // Debug movements check
        if (debugMovements)
            moveTimer += Time.deltaTime;
        if (debugMovements && moveTimer >= moveCommandInterval)
        {
            moveTimer -= moveCommandInterval;
            IssueRandomMoveCommands();
        }

        // NPC movement decisions
        // Debug movement and normal decisions are exclusive, and each timer only runs in its own
        // mode, so switching modes does not fire a backlog of rounds.
        if (!debugMovements)
            npcDecisionTimer += Time.deltaTime;
        if (!debugMovements && npcDecisionTimer >= npcDecisionInterval)
        {
            npcDecisionTimer -= npcDecisionInterval;
            RunNPCMovementDecisions();
        }

        // POI decisions
        poiDecisionTimer += Time.deltaTime;
        if (poiDecisionTimer >= poiDecisionInterval)
        {
            poiDecisionTimer -= poiDecisionInterval;
            RunPOIDecisions();
        }

        // POI health checks.
        healthCheckTimer += Time.deltaTime;
        if (healthCheckTimer >= healthCheck)
        {
            healthCheckTimer -= healthCheck;
            RunPOIHealthCheck();
        }
    }

    // ==========================================================================================
    // Sections:
    //  Ticks
    //  NPC Commands
    //  NPC Management - Spawning
    //  POI Management - Movement and Circulations
    // ==========================================================================================

    // Ticks & Management
    private void RunTick()
    {
        for (int i = 0; i < npcs.Count; i++)
        {
            npcs[i].Tick();
        }
    }

    private void IssueRandomMoveCommands()
    {
        // This walks npcs, so POIs also receive the debug room moves.
        for (int i = 0; i < npcs.Count; i++)
        {
            NPCClient npc = npcs[i];
            MoveToRoom(npc, RoomManager.Instance.GetRandomRoomName());
        }
    }

    // ==========================================================================================
    // Team Command for NPCs
    // ==========================================================================================
    public void MoveToRandomPosition(NPCClient npc, float radius)
    {
        Vector3 randomTarget = GetRandomNavMeshPosition(npc.transform.position, radius);
        npc.AgentMove(randomTarget);
    }

    public void MoveToRoom(NPCClient npc, string roomName)
    {
        Vector3 roomPoint = RoomManager.Instance.GetRandomPointInRoom(roomName);
        
        npc.AgentMove(roomPoint);
    }

    private System.Collections.IEnumerator DelayedWander(NPCClient npc, float radius)
    {
        // The random 1 to 3 second wait staggers the group so the crowd does not start moving on
        // the same frame.
        float delay = Random.Range(1f, 3f);
        yield return new WaitForSeconds(delay);

        // Checked again after the wait: an NPC destroyed or turned into a POI in the meantime is
        // left alone.
        if (npc == null || npc.isPoi) yield break;

        MoveToRandomPosition(npc, radius);
    }

    private System.Collections.IEnumerator DelayedMoveToRoom(NPCClient npc, string roomName)
    {
        float delay = Random.Range(1f, 3f);
        yield return new WaitForSeconds(delay);

        if (npc == null || npc.isPoi) yield break;

        MoveToRoom(npc, roomName);
    }

    private Vector3 GetRandomNavMeshPosition(Vector3 origin, float radius)
    {
        NavMeshHit navHit;
        // Samples the navmesh point nearest a random spot in the sphere, within radius. If none is
        // found the NPC gets its current position as its destination.
        if (NavMesh.SamplePosition(Random.insideUnitSphere * radius + origin, out navHit, radius, NavMesh.AllAreas))
            return navHit.position;
        else
            return origin;
    }

    public void RegisterNPC(NPCClient npc)
    {
        // The linear Contains check keeps the list free of duplicates, so no NPC is ticked twice.
        if (!npcs.Contains(npc))
            npcs.Add(npc);
    }

    private void RegisterPOI(NPCClient npc)
    {
        if (!pois.Contains(npc))
            pois.Add(npc);
    }

    public void UnregisterNPC(NPCClient npc)
    {
        npcs.Remove(npc);
    }

    public void SetTicksPerSecond(float newTicksPerSecond)
    {
        // The clamp keeps the interval finite: at most 100 seconds, even for zero or negative
        // input.
        ticksPerSecond = Mathf.Max(0.01f, newTicksPerSecond);
        tickInterval = 1f / ticksPerSecond;
    }

    public NPCClient SpawnNPC(Vector3 position, Quaternion rotation, bool addMask = true)
    {
        NPCClient npc = Instantiate(npcPrefab, position, rotation);
        RegisterNPC(npc);

        npc.RandomizeSkinColor();
        npc.RandomizeSuitPrimeColor();

        // POIs pass false here and have their specific masks set afterwards by SpawnPOIs.
        if (addMask) { npc.SetMask(); }

        return npc;
    }

    public NPCClient SpawnNPCInRoom(string roomName, bool addMask = true)
    {
        Vector3 position = RoomManager.Instance.GetRandomPointInRoom(roomName);
        Quaternion rotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);

        return SpawnNPC(position, rotation, addMask);
    }

    public List<NPCClient> SpawnNPCsInRoom(string roomName, int count)
    {
        List<NPCClient> spawned = new List<NPCClient>(count);

        for (int i = 0; i < count; i++)
            spawned.Add(SpawnNPCInRoom(roomName));

        return spawned;
    }

    public void SpawnAllNPCs()
    {
        SpawnNPCsInRoom("Ballroom", 40);
        SpawnNPCsInRoom("Dining Room", 15);
    }

    // ==========================================================================================
    // POI Management - Spawning, Movement, and Circulations
    // ==========================================================================================
    public NPCClient SpawnPOIInRoom(string roomName)
    {
        // The NPC is already registered in npcs by SpawnNPC before it is flagged as a POI and
        // added to pois.
        NPCClient poi = SpawnNPCInRoom(roomName, false);
        poi.isPoi = true;
        RegisterPOI(poi);
        poi.name = "POI";

        POIController controller = poi.GetComponent<POIController>();
        if (controller == null)
        {
            controller = poi.gameObject.AddComponent<POIController>();
        }
        // The vision trigger is looked up on the root object and pointed at this POI's controller.
        poi.GetComponent<POIVisionTrigger>().poi = controller;

        return poi;
    }

    public void SpawnPOIs()
    {
        NPCClient poi1 = SpawnPOIInRoom(RoomManager.Instance.GetRandomRoomName());
        poi1.SetMask("Masquerade");
        poi1.GetComponentInChildren<MaskColorRandomizer>().ApplyManualColor(Color.red);

        NPCClient poi2 = SpawnPOIInRoom(RoomManager.Instance.GetRandomRoomName());
        poi2.SetMask("Bird");
        poi2.GetComponentInChildren<MaskColorRandomizer>().ApplyManualColor(Color.green);

        NPCClient poi3 = SpawnPOIInRoom(RoomManager.Instance.GetRandomRoomName());
        poi3.SetMask("PlagueDoctor");
        poi3.GetComponentInChildren<MaskColorRandomizer>().ApplyManualColor(Color.blue);

        NPCClient poi4 = SpawnPOIInRoom(RoomManager.Instance.GetRandomRoomName());
        poi4.SetMask("Ski");
        poi4.GetComponentInChildren<MaskColorRandomizer>().ApplyManualColor(Color.purple);

        AssignGoldenMaskToRandomPOI();
    }

    private void AssignGoldenMaskToRandomPOI()
    {
        if (pois.Count == 0) return;

        // All flags are cleared first, so after any call exactly the chosen POI carries the golden
        // mask.
        for (int i = 0; i < pois.Count; i++)
        {
            if (pois[i] != null)
                pois[i].hasGoldenMask = false;
        }
        
        // The integer Random.Range excludes its maximum, so the index falls in 0 to Count - 1.
        NPCClient chosen = pois[Random.Range(0, pois.Count)];
        chosen.hasGoldenMask = true;
        Debug.Log("Golden Mask assigned to POI: " + chosen.name);
    }

    private void RunNPCMovementDecisions()
    {
        // POIs and any NPC whose object is named Boss are kept out of the wander and relocate
        // rounds.
        List<NPCClient> regularNPCs = new List<NPCClient>();
        for (int i = 0; i < npcs.Count; i++)
        {
            if (!npcs[i].isPoi)
            {
                if (npcs[i].transform.name == "Boss")
                {
                    continue;
                }
                regularNPCs.Add(npcs[i]);
            }
        }

        if (regularNPCs.Count == 0)
            return;

        for (int i = 0; i < regularNPCs.Count; i++)
        {
            // A Fisher-Yates shuffle: each slot swaps with a random slot at or after it, so the
            // NPCs picked from the front form a uniform random subset.
            int randomIndex = Random.Range(i, regularNPCs.Count);
            (regularNPCs[i], regularNPCs[randomIndex]) = (regularNPCs[randomIndex], regularNPCs[i]);
        }

        // Example: with 55 regular NPCs and a wander share of 0.2 spread to 0.23, 55 × 0.23 =
        // 12.65 rounds up to 13. A room-change share of 0.1 spread to 0.12 gives 6.6, which rounds
        // up to 7. Any positive product rounds up to at least one NPC.
        int wanderCount = Mathf.CeilToInt(regularNPCs.Count * ApplyPercentageSpread(wanderPercentage));
        int relocateCount = Mathf.CeilToInt(regularNPCs.Count * ApplyPercentageSpread(changeRoomPercentage));

        // A single counter runs through both loops, so wanderers and room-changers are disjoint
        // and together never exceed the list.
        int assigned = 0;
        for (int i = 0; i < wanderCount && assigned < regularNPCs.Count; i++, assigned++)
        {
            StartCoroutine(DelayedWander(regularNPCs[assigned], moveRadius));
        }

        for (int i = 0; i < relocateCount && assigned < regularNPCs.Count; i++, assigned++)
        {
            StartCoroutine(
                DelayedMoveToRoom(
                    regularNPCs[assigned],
                    RoomManager.Instance.GetRandomRoomName()
                )
            );
        }
    }

    private float ApplyPercentageSpread(float baseValue)
    {
        // The float Random.Range includes both ends, and clamping keeps the result a valid share
        // between 0 and 1.
        float offset = Random.Range(-percentageSpread, percentageSpread);
        return Mathf.Clamp01(baseValue + offset);
    }

    // ==========================================================================================
    // POI Public Settings
    // ==========================================================================================
    private void RunPOIDecisions()
    {
        for (int i = 0; i < pois.Count; i++)
        {
            NPCClient npc = pois[i];
            if (npc == null) continue;

            // Entries that are null or lack a controller are skipped, so only live POIs decide.
            POIController poiController = npc.GetComponent<POIController>();
            if (poiController == null) continue;

            poiController.TickDecision();
        }
    }

    public void SetAllPOIsSearching(bool value)
    {
        for (int i = 0; i < pois.Count; i++)
        {
            NPCClient npc = pois[i];
            if (npc == null) continue;

            POIController poiController = npc.GetComponent<POIController>();
            if (poiController == null) continue;

            poiController.SetSearching(value);
        }
    }

    public void SetAllPOIsAlerted(bool value)
    {
        for (int i = 0; i < pois.Count; i++)
        {
            NPCClient npc = pois[i];
            if (npc == null) continue;

            POIController poiController = npc.GetComponent<POIController>();
            if (poiController == null) continue;

            poiController.alerted = value; 
        }
        if (value)
        {
            // Start auto-cooldown, restarting one that still runs
            if (cooldownCoroutine != null) { StopCoroutine(cooldownCoroutine); }
            cooldownCoroutine = StartCoroutine(POIAlertCooldown());
            GameObject.Find("UIDocumentManager").GetComponent<UIDocumentManager>().Show("Alert");
            GlobalAudioController.Instance.Play("Alert");
        }
        else
        {
            // Clear for manual POI death cooldown
            if (cooldownCoroutine != null) { StopCoroutine(cooldownCoroutine); }
            GameObject.Find("UIDocumentManager").GetComponent<UIDocumentManager>().Hide("Alert");
            GlobalAudioController.Instance.Stop("Alert");
        }
    }

    private System.Collections.IEnumerator POIAlertCooldown()
    {
        // After 20 seconds every live POI's alert is cleared and the alert UI and sound stop.
        yield return new WaitForSeconds(20f); // normal cooldown time

        for (int i = 0; i < pois.Count; i++)
        {
            NPCClient npc = pois[i];
            if (npc == null) continue;

            POIController poiController = npc.GetComponent<POIController>();
            if (poiController == null) continue;

            GameObject.Find("UIDocumentManager").GetComponent<UIDocumentManager>().Hide("Alert");
            GlobalAudioController.Instance.Stop("Alert");
            poiController.alerted = false;
        }
        
        // A null handle marks that no cooldown is running.
        cooldownCoroutine = null;
    }


    // ==========================================================================================
    // POI Health Check + Win/Loss State
    // ==========================================================================================
    private void RunPOIHealthCheck()
    {
        bool atLeastOneDied = false;

        GlobalAudioController.Instance.PlayOneShot("equip", 1f);

        for (int i = 0; i < pois.Count; i++)
        {
            NPCClient npc = pois[i];
            if (npc == null) continue;

            // Only process POIs that just reached 0 health for the first time.
            if (!deadPOIs.Contains(npc) && npc.health == 0)
            {
                deadPOIs.Add(npc);
                atLeastOneDied = true;

                Debug.Log("POI died and was processed: " + npc.name);
            }
        }


        // A death alone is not enough: POIs start searching only when the player's mask is also
        // dirty.
        if (GameObject.Find("Player").GetComponent<PlayerController>().maskDirty && atLeastOneDied)
        {
            SetAllPOIsSearching(true);
        }
    }

}
