/*
 * Drives the whole game one 0.1 second Engine.Frame at a time and checks spawning, crowd and POI
 * movement, kills, searches, alerts and loss. xUnit makes a new instance for each test, so every
 * test rebuilds the scene with a seeded generator and finds the manager, player and UI manager by
 * object name. Helpers set up the situations several tests share, and a POI's state is read by
 * reflection from a private field.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

/// <summary>
/// The game's jobs, through the scene that example/Scene.cs builds.
/// </summary>
public class GameTests
{
    private readonly NPCManager manager;
    private readonly PlayerController player;
    private readonly UIDocumentManager ui;

    public GameTests()
    {
        // The stub keeps one generator for every draw, so seeding it before the build makes every
        // later Random draw repeat in each run.
        Random.InitState(7);
        Scene.Build();
        manager = GameObject.Find("NPCManager").GetComponent<NPCManager>();
        player = GameObject.Find("Player").GetComponent<PlayerController>();
        ui = GameObject.Find("UIDocumentManager").GetComponent<UIDocumentManager>();
    }

    private static void Run(float seconds)
    {
        // Frames are counted by rounding seconds / 0.1, so Run(2.5f) is 25 frames; rounding keeps
        // a quotient just under a whole number from losing a frame.
        for (int i = 0; i < Mathf.RoundToInt(seconds / 0.1f); i++)
            Engine.Frame(0.1f);
    }

    private static NPCClient[] Npcs() => Object.FindObjectsByType<NPCClient>(FindObjectsSortMode.None);
    private static NPCClient[] Pois() => Npcs().Where(n => n.isPoi).ToArray();
    private static string RoomAt(Vector3 p) => RoomManager.Instance.GetRoomNameFromPosition(p);
    private static Color ColorOf(Component part) => part.GetComponent<Renderer>().materials[0].GetColor("_BaseColor");

    /// <summary>
    /// If currentState is renamed, GetField returns null and the test fails with a
    /// NullReferenceException rather than a state mismatch.
    /// </summary>
    private static POIController.POIState StateOf(NPCClient poi)
        => (POIController.POIState)typeof(POIController).GetField("currentState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(poi.GetComponent<POIController>());

    private void MovePlayer(Vector3 position) => player.transform.position = position;

    [Fact]
    public void StartSpawnsTheCrowdAndFourMaskedPois()
    {
        string log = Capture.Log(() => Engine.Frame(0.1f));
        Assert.Contains("Golden Mask assigned to POI: POI", log);

        // The crowd is 40 in the Ballroom and 15 in the Dining Room, which with the four POIs
        // makes the 59 counted later.
        NPCClient[] crowd = Npcs().Where(n => !n.isPoi).ToArray();
        Assert.Equal(40, crowd.Count(n => RoomAt(n.transform.position) == "Ballroom"));
        Assert.Equal(15, crowd.Count(n => RoomAt(n.transform.position) == "Dining Room"));
        foreach (NPCClient npc in crowd)
        {
            Assert.Single(npc.GetComponentsInChildren<MaskColorRandomizer>());
            Assert.NotEqual(new Color(1f, 1f, 1f), ColorOf(npc.transform.Find("Skin")));
            Assert.NotEqual(new Color(1f, 1f, 1f), ColorOf(npc.transform.Find("Suit")));
        }

        Dictionary<string, Color> masks = new Dictionary<string, Color>
        {
            ["Masquerade"] = Color.red, ["Bird"] = Color.green, ["PlagueDoctor"] = Color.blue, ["Ski"] = Color.purple,
        };
        NPCClient[] pois = Pois();
        Assert.All(pois, p => Assert.Equal("POI", p.name));
        // ToDictionary throws on a repeated key, so two POIs wearing the same mask fail here with
        // an ArgumentException before any colour is compared.
        Assert.Equal(masks, pois.ToDictionary(p => p.GetComponentInChildren<MaskColorRandomizer>().name, p => ColorOf(p.GetComponentInChildren<MaskColorRandomizer>())));
        Assert.Single(pois, p => p.hasGoldenMask);
    }

    [Fact]
    public void DecisionRoundsMoveTheCrowdButNeverPois()
    {
        Engine.Frame(0.1f);
        // Without their controllers, only the crowd's decisions could move the POIs.
        foreach (NPCClient poi in Pois())
            Object.Destroy(poi.GetComponent<POIController>());
        Dictionary<NPCClient, Vector3> start = Npcs().ToDictionary(n => n, n => n.transform.position);

        Run(9f);
        Assert.All(Pois(), p => Assert.Equal(start[p], p.transform.position));
        // Npcs() includes the four POIs, which stay put, so the bounds ask for at least 10 movers
        // and at most the 55 of the crowd.
        Assert.InRange(Npcs().Count(n => !n.transform.position.Equals(start[n])), 10, 55);
    }

    [Fact]
    public void DebugMovementSendsEveryNpcToARoom()
    {
        Engine.Set(manager, "debugMovements", true);
        // 5.5 seconds is 55 frames; RoomAt gives an empty name outside every room, so each
        // destination must fall inside one.
        Run(5.5f);
        Assert.Equal(59, Npcs().Length);
        Assert.All(Npcs(), n => Assert.NotEqual("", RoomAt(n.GetComponent<NavMeshAgent>().destination)));
    }

    [Fact]
    public void PoisLoiterAndRelocateAndNeverLeaveAnExcludedRoom()
    {
        Engine.Frame(0.1f);
        NPCClient[] pois = Pois();
        // home tracks the room each POI must loiter in: its room after the first frame, then the
        // Cellar once it relocates.
        Dictionary<NPCClient, string> home = pois.ToDictionary(p => p, p => RoomAt(p.transform.position));
        Dictionary<NPCClient, POIController.POIState> last = pois.ToDictionary(p => p, StateOf);
        Assert.All(pois, p => Assert.Equal(POIController.POIState.Idle, last[p]));
        HashSet<string> seen = new HashSet<string>();

        for (int frame = 0; frame < 1500; frame++)
        {
            Engine.Frame(0.1f);
            foreach (NPCClient poi in pois)
            {
                POIController.POIState state = StateOf(poi);
                string target = RoomAt(poi.GetComponent<NavMeshAgent>().destination);
                if (state == POIController.POIState.Loiter && last[poi] != state)
                    Assert.Equal(home[poi], target);
                if (state == POIController.POIState.Relocating && last[poi] != state)
                {
                    Assert.Equal("Cellar", target);
                    // A second relocation would find home already set to Cellar and fail here, so
                    // a POI that reaches the Cellar must stay there.
                    Assert.NotEqual("Cellar", home[poi]);
                    home[poi] = target;
                }
                // Only arriving ends Loiter or Relocating, and it ends them in Cooldown.
                if (last[poi] == POIController.POIState.Loiter || last[poi] == POIController.POIState.Relocating)
                    Assert.Contains(state, new[] { last[poi], POIController.POIState.Cooldown });
                // seen also records unchanged states such as Idle>Idle; each of the four
                // transitions below must occur at least once within 1500 frames, 150 seconds.
                seen.Add(last[poi] + ">" + state);
                last[poi] = state;
            }
        }
        Assert.Contains("Idle>Loiter", seen);
        Assert.Contains("Idle>Relocating", seen);
        Assert.Contains("Loiter>Cooldown", seen);
        Assert.Contains("Relocating>Cooldown", seen);
    }

    // The player stands alone, away from the rooms, and the NPC is put next to it.
    private NPCClient Beside(NPCClient npc)
    {
        MovePlayer(new Vector3(0f, 0f, 40f));
        Engine.Frame(0.1f);
        npc.transform.position = new Vector3(0.5f, 0f, 40f);
        npc.AgentMove(npc.transform.position);
        Engine.Frame(0.1f);
        return npc;
    }

    private string Kill()
    {
        Engine.Press(KeyCode.E);
        return Capture.Log(() => Engine.Frame(0.1f));
    }

    [Fact]
    public void KillKeyKillsTheNpcInReach()
    {
        Engine.Frame(0.1f);
        NPCClient victim = Beside(Npcs().First(n => !n.isPoi));
        Assert.Contains("Player killed NPC(Clone)", Kill());
        Assert.Equal(0, victim.health);
        Assert.True(player.maskDirty);

        // After 0.3 s the dead victim is ordered to z = 50, and a second later it must still be at
        // its death spot.
        Run(0.3f);
        victim.AgentMove(new Vector3(0f, 0f, 50f));
        Run(1f);
        Assert.Equal(new Vector3(0.5f, 0f, 40f), victim.transform.position);
    }

    [Fact]
    public void KillKeyDoesNothingWithNobodyInReach()
    {
        Engine.Frame(0.1f);
        MovePlayer(new Vector3(0f, 0f, 40f));
        Engine.Frame(0.1f);
        // This press has nobody near the lone player; the next one has the NPC 10 m away along x,
        // so neither may kill.
        Kill();

        NPCClient leaver = Beside(Npcs().First(n => !n.isPoi));
        leaver.transform.position = new Vector3(10f, 0f, 40f);
        leaver.AgentMove(leaver.transform.position);
        Engine.Frame(0.1f);
        Kill();
        Assert.False(player.maskDirty);
        Assert.All(Npcs(), n => Assert.True(n.health > 0));
    }

    [Fact]
    public void PoiKilledWithADirtyMaskStartsTheSearch()
    {
        Engine.Set(manager, "healthCheck", 2f);
        Engine.Frame(0.1f);
        Beside(Pois()[0]);
        Kill();

        string log = Capture.Log(() => Run(2f));
        Assert.Contains("POI died and was processed: POI", log);
        Assert.Contains("[audio] one shot equip", log);
        Assert.All(Pois(), p => Assert.True(p.GetComponent<POIController>().isSearching));
        Assert.All(Pois(), p => Assert.True(p.transform.Find("VisionCone").gameObject.activeSelf));
    }

    [Fact]
    public void CleanMaskOrACountedDeathStartsNoSearch()
    {
        Engine.Set(manager, "healthCheck", 2f);
        Engine.Frame(0.1f);
        // The POI's health is set to 0 directly while the player's mask is still clean, and that
        // death is counted during the next 2 seconds.
        Pois()[0].health = 0;
        Run(2f);

        // The mask gets dirty only after that death was counted.
        Beside(Npcs().First(n => !n.isPoi));
        Kill();
        Run(2f);
        Assert.True(player.maskDirty);
        Assert.All(Pois(), p => Assert.False(p.GetComponent<POIController>().isSearching));
    }

    // Every POI searches, standing still, and the player walks into the first one's vision cone.
    private NPCClient Alert()
    {
        Engine.Frame(0.1f);
        manager.SetAllPOIsSearching(true);
        foreach (NPCClient p in Pois())
            p.GetComponent<NavMeshAgent>().isStopped = true;
        NPCClient poi = Pois()[0];
        MovePlayer(poi.transform.position + new Vector3(2f, 0f, 0f));
        Engine.Frame(0.1f);
        return poi;
    }

    private bool Alerted() => Pois().All(p => p.GetComponent<POIController>().alerted) && ui.IsVisible("Alert")
        && GlobalAudioController.Instance.GetComponent<AudioSource>().isPlaying;

    [Fact]
    public void SeenPlayerAlertsEveryPoiForTwentySeconds()
    {
        Alert();
        Assert.True(Alerted());
        Assert.True(GlobalAudioController.Instance.GetComponent<AudioSource>().loop);

        Run(2.5f);
        Assert.All(Pois(), p => Assert.Equal(player.transform.position, p.GetComponent<NavMeshAgent>().destination));

        // 0.1 + 2.5 + 17.6 makes 20.2 seconds since the alert, just past twenty, and every sign of
        // the alert must be gone.
        Run(17.6f);
        Assert.False(Pois().Any(p => p.GetComponent<POIController>().alerted) || ui.IsVisible("Alert")
            || GlobalAudioController.Instance.GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void SecondAlertRestartsTheCooldownAndClearingEndsItAtOnce()
    {
        Alert();
        // The second alert comes 10.1 s in; 11 s later the first is 21.1 s old yet everything
        // still holds, so the twenty seconds restart, and 21 s past the second it ends.
        Run(10f);
        manager.SetAllPOIsAlerted(true);
        Run(11f);
        Assert.True(Alerted());
        Run(10f);
        Assert.False(Alerted());

        manager.SetAllPOIsAlerted(true);
        manager.SetAllPOIsAlerted(false);
        Assert.False(Pois().Any(p => p.GetComponent<POIController>().alerted) || ui.IsVisible("Alert"));
    }

    [Fact]
    public void AlertedPoiHoldingThePlayerInReachShowsLoss()
    {
        NPCClient poi = Alert();
        MovePlayer(poi.transform.position);
        // 0.6 s in reach, a frame 10 m away, then 0.6 s more: 1.2 s in all shows no loss, so
        // leaving restarts the count, and 0.5 s more (1.1 s in one stay) must show it.
        Run(0.6f);
        MovePlayer(poi.transform.position + new Vector3(10f, 0f, 0f));
        Engine.Frame(0.1f);
        MovePlayer(poi.transform.position);
        Run(0.6f);
        Assert.False(ui.IsVisible("Loss"));

        Assert.Contains("Player remained in kill range long enough", Capture.Log(() => Run(0.5f)));
        Assert.True(ui.IsVisible("Loss"));
    }
}
