/*
 * Tests the world components one at a time, each class starting a new scene with Engine.NewScene
 * and placing objects by hand. The components covered are the inventory, rooms and the room
 * manager, the stealth detector's NPC count, the camera's fading of walls in front of the player,
 * and the global audio controller. Settings such as room names, exclusion lists and clips are
 * passed through Engine.Set before use, and console output is captured to check log lines.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SimpleInventoryTests
{
    private readonly SimpleInventory inventory;

    public SimpleInventoryTests()
    {
        Engine.NewScene();
        inventory = Scene.Make<SimpleInventory>("Inventory");
    }

    [Fact]
    public void AddMovesTheItemAwayOnceAndRemoveTakesItOut()
    {
        GameObject key = new GameObject("Key"), coin = new GameObject("Coin");
        // The first Add moves the key to (0, 5, 95); adding it again after it was put back at zero
        // leaves it there and doesn't count it twice, and Add with false never moves the coin, so
        // the count is 2.
        inventory.Add(key);
        Assert.Equal(new Vector3(0, 5, 95), key.transform.position);

        key.transform.position = Vector3.zero;
        inventory.Add(key);
        inventory.Add(coin, false);
        Assert.Equal(Vector3.zero, key.transform.position);
        Assert.Equal(Vector3.zero, coin.transform.position);
        Assert.Equal(2, inventory.Items.Count);

        inventory.Remove(key);
        Assert.False(inventory.Contains(key));
        Assert.True(inventory.Contains(coin));
    }

    [Fact]
    public void NameSearchesSkipDestroyedItems()
    {
        GameObject first = new GameObject("Key"), second = new GameObject("Key");
        inventory.Add(first);
        inventory.Add(second);
        inventory.Add(new GameObject("Coin"));
        Object.Destroy(first);

        Assert.Same(second, inventory.FindByName("Key"));
        Assert.Equal(new[] { second }, inventory.FindAllByName("Key"));
        Assert.Null(inventory.FindByName("Map"));
    }
}

public class RoomTests
{
    public RoomTests() => Engine.NewScene();

    /// <summary>
    /// Each room's box is 10 by 3 by 10, centred at height 1.5, so it spans x - 5 to x + 5, y 0 to
    /// 3 and z -5 to 5.
    /// </summary>
    private static Room MakeRoom(string name, float x)
        => Scene.Make<Room>(name, new Vector3(x, 1.5f, 0f), r =>
        {
            Engine.Set(r, "roomName", name);
            r.GetComponent<BoxCollider>().size = new Vector3(10f, 3f, 10f);
        });

    private static RoomManager MakeManager(float excludedChance, params string[] excluded)
        => Scene.Make<RoomManager>("RoomManager", default, m =>
        {
            Engine.Set(m, "excludedRooms", new List<string>(excluded));
            Engine.Set(m, "excludedRoomChance", excludedChance);
        });

    [Fact]
    public void RoomLogsNpcsEnteringAndLeaving()
    {
        MakeRoom("Ballroom", 0f);
        GameObject npc = new GameObject("Guest") { tag = "NPC" }, waiter = new GameObject("Waiter");
        // Both objects start 20 m out, outside the room, and a frame runs before they move in;
        // only the NPC-tagged Guest may appear in the log.
        Scene.Box(npc, Vector3.zero, Vector3.zero).transform.position = new Vector3(20f, 0.5f, 0f);
        Scene.Box(waiter, Vector3.zero, Vector3.zero).transform.position = new Vector3(20f, 0.5f, 0f);
        Engine.Frame(0.1f);

        npc.transform.position = waiter.transform.position = new Vector3(0f, 0.5f, 0f);
        Assert.Equal("Guest entered room Ballroom\n", Capture.Log(() => Engine.Frame(0.1f)));
        npc.transform.position = waiter.transform.position = new Vector3(20f, 0.5f, 0f);
        Assert.Equal("Guest exited room Ballroom\n", Capture.Log(() => Engine.Frame(0.1f)));
    }

    [Fact]
    public void ManagerRegistersRoomsAndWarnsOfDuplicates()
    {
        Room first = MakeRoom("Ballroom", 0f);
        MakeRoom("Ballroom", 20f);
        RoomManager manager = null;
        // Both rooms exist before the manager is made, the warning must come while it is made, and
        // the room made first is the one kept.
        Assert.Contains("Duplicate room name detected: Ballroom", Capture.Log(() => manager = MakeManager(0f)));
        Assert.True(manager.TryGetRoom("Ballroom", out Room found));
        Assert.Same(first, found);
    }

    [Fact]
    public void RandomRoomNamesFollowTheExclusionList()
    {
        MakeRoom("Ballroom", 0f);
        MakeRoom("Cellar", 20f);
        RoomManager manager = MakeManager(0f, "Cellar");
        // With a chance of 0 an excluded room is never chosen, with 1 only excluded ones are, and
        // with every room excluded a draw must still give one of them.
        for (int i = 0; i < 30; i++)
            Assert.Equal("Ballroom", manager.GetRandomRoomName());

        Engine.Set(manager, "excludedRoomChance", 1f);
        for (int i = 0; i < 30; i++)
            Assert.Equal("Cellar", manager.GetRandomRoomName());

        Engine.Set(manager, "excludedRoomChance", 0f);
        Engine.Set(manager, "excludedRooms", new List<string> { "Ballroom", "Cellar" });
        Assert.Contains(manager.GetRandomRoomName(), new[] { "Ballroom", "Cellar" });
    }

    [Fact]
    public void RandomPointsLieOnTheGroundInsideTheRoom()
    {
        MakeRoom("Ballroom", 20f);
        RoomManager manager = MakeManager(0f);
        for (int i = 0; i < 30; i++)
        {
            // The room at x = 20 spans 15 to 25 and z -5 to 5, and points must sit at y 0, the
            // floor, not the box's centre height of 1.5.
            Vector3 p = manager.GetRandomPointInRoom("Ballroom");
            Assert.Equal(0f, p.y);
            Assert.InRange(p.x, 15f, 25f);
            Assert.InRange(p.z, -5f, 5f);
        }

        Vector3 unknown = default;
        Assert.Contains("Room not found: Attic", Capture.Log(() => unknown = manager.GetRandomPointInRoom("Attic")));
        Assert.Equal(Vector3.zero, unknown);
    }

    [Fact]
    public void RoomAtPositionAndExcludedRoomQueries()
    {
        MakeRoom("Ballroom", 0f);
        MakeRoom("Cellar", 20f);
        RoomManager manager = MakeManager(0f, "Cellar");
        // (22, 0, 1) lies in the Cellar's box on its floor edge y = 0, and a point outside all
        // rooms gives an empty name.
        Assert.Equal("Cellar", manager.GetRoomNameFromPosition(new Vector3(22f, 0f, 1f)));
        Assert.Equal("", manager.GetRoomNameFromPosition(new Vector3(50f, 0f, 0f)));

        Assert.True(manager.IsRoomExcluded("Cellar"));
        Assert.False(manager.IsRoomExcluded("Ballroom"));
        Assert.False(manager.IsRoomExcluded(null));
        Assert.Equal("Cellar", manager.GetRandomExcludedRoomName());

        Engine.Set(manager, "excludedRooms", new List<string>());
        Assert.False(manager.HasExcludedRooms());
        Assert.Equal("", manager.GetRandomExcludedRoomName());
    }
}

public class StealthDetectorTests
{
    [Fact]
    public void CountsNpcsInsideAndNeverGoesBelowZero()
    {
        Engine.NewScene();
        StealthDetector detector = Scene.Make<StealthDetector>("StealthDetector");
        // Both objects start overlapping the detector, but only the tagged guest is counted,
        // giving 1.
        Scene.Box(detector.gameObject, Vector3.zero, new Vector3(4f, 2f, 4f), true);
        GameObject guest = new GameObject("Guest") { tag = "NPC" }, stranger = new GameObject("Stranger");
        Scene.Box(guest, Vector3.zero, new Vector3(1f, 1f, 1f));
        Scene.Box(stranger, Vector3.zero, new Vector3(1f, 1f, 1f));
        Engine.Frame(0.1f);
        Assert.Equal(1, detector.npcCount);

        // The stranger entered untagged, so its exit as an NPC has no matching enter.
        stranger.tag = "NPC";
        guest.transform.position = stranger.transform.position = new Vector3(10f, 0f, 0f);
        Engine.Frame(0.1f);
        // Two exits against one counted enter would reach -1; the count must stop at 0.
        Assert.Equal(0, detector.npcCount);
    }
}

public class CameraPlayerVisibilityTests
{
    private readonly Transform player;
    private readonly Material wallMaterial = Scene.Lit();

    /// <summary>
    /// Only the Wall layer is given as occluding, so a blocker must be on that layer to fade.
    /// </summary>
    public CameraPlayerVisibilityTests()
    {
        Engine.NewScene();
        player = new GameObject("Player") { tag = "Player" }.transform;
        Scene.Make<CameraPlayerVisibility>("Main Camera", new Vector3(0f, 1f, -10f), c =>
        {
            Engine.Set(c, "player", player);
            Engine.Set(c, "occlusionLayers", (LayerMask)(1 << Scene.WallLayer));
        });
    }

    private Renderer Blocker(GameObject go, float z)
    {
        go.layer = Scene.WallLayer;
        go.transform.position = new Vector3(0f, 1f, z);
        Scene.Box(go, Vector3.zero, new Vector3(4f, 2f, 0.5f));
        MeshRenderer renderer = go.AddComponent<MeshRenderer>();
        renderer.sharedMaterials = new[] { wallMaterial };
        return renderer;
    }

    [Fact]
    public void WallInTheWayFadesAndComesBack()
    {
        Renderer wall = Blocker(new GameObject("Wall"), -5f);
        Engine.Frame(0.1f);
        // Fading gives the wall its own material: queue 3000, alpha 0.05, premultiplied
        // transparent keywords and blend One, OneMinusSrcAlpha, which are 1 and 10, while the
        // shared material keeps alpha 1.
        Material faded = wall.materials[0];
        Assert.NotSame(wallMaterial, faded);
        Assert.Equal(3000, faded.renderQueue);
        Assert.Equal(0.05f, faded.GetColor("_BaseColor").a);
        Assert.True(faded.IsKeywordEnabled("_ALPHAPREMULTIPLY_ON") && faded.IsKeywordEnabled("_SURFACE_TYPE_TRANSPARENT"));
        Assert.Equal((1, 10), (faded.GetInt("_SrcBlend"), faded.GetInt("_DstBlend")));
        Assert.Equal(1f, wallMaterial.GetColor("_BaseColor").a);

        wall.transform.position = new Vector3(20f, 1f, -5f);
        Engine.Frame(0.1f);
        Assert.Same(wallMaterial, wall.materials[0]);
        // The test still holds the faded copy, so this null check can pass only through Object's
        // null comparison once the copy is destroyed.
        Assert.True(faded == null);

        // A wall destroyed while faded is let go.
        Renderer door = Blocker(new GameObject("Door"), -5f);
        Engine.Frame(0.1f);
        // In the stub, setting materials on a destroyed renderer throws, so these frames pass only
        // if the camera stops touching the door once it is gone.
        Object.Destroy(door.gameObject);
        Engine.Frame(0.1f);
        Engine.Frame(0.1f);
    }

    [Fact]
    public void PlayerHierarchyAndNpcsAreLeftAlone()
    {
        GameObject hat = new GameObject("Hat");
        hat.transform.SetParent(player);
        Renderer own = Blocker(hat, -5f);
        Renderer guest = Blocker(new GameObject("Guest") { tag = "NPC" }, -3f);
        // The hat blocks at z = -5 as a child of the player and the guest at z = -3 with the NPC
        // tag; neither may be faded.
        Engine.Frame(0.1f);
        Assert.Same(wallMaterial, own.materials[0]);
        Assert.Same(wallMaterial, guest.materials[0]);
    }
}

public class GlobalAudioControllerTests
{
    [Fact]
    public void PlaysAndStopsClipsByName()
    {
        Engine.NewScene();
        GlobalAudioController audio = Scene.Make<GlobalAudioController>("GlobalAudioController", default, a =>
            Engine.Set(a, "clips", new List<AudioClip> { AudioClip.Create("Alert", 1, 1, 44100, false) }));

        // Play must log the clip name with (loop) and leave the source playing and looping; an
        // unknown name only warns.
        Assert.Equal("[audio] play Alert (loop)\n", Capture.Log(() => audio.Play("Alert")));
        AudioSource source = audio.GetComponent<AudioSource>();
        Assert.True(source.isPlaying && source.loop);
        audio.Stop("Alert");
        Assert.False(source.isPlaying);

        Assert.Equal("Warning: Unknown audio clip: Siren\n", Capture.Log(() => audio.Play("Siren")));
    }
}
