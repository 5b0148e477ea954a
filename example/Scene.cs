using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Builds the scene that the game's scripts expect by their names and tags, as Unity loads it from
/// its scene file: each object's fields are set before its Awake.
/// </summary>
public static class Scene
{
    public const int WallLayer = 6;

    public static void Build()
    {
        Engine.NewScene();

        Room("Ballroom", new Vector3(0f, 1.5f, 0f), new Vector3(20f, 3f, 20f));
        Room("Dining Room", new Vector3(20f, 1.5f, 0f), new Vector3(16f, 3f, 20f));
        Room("Library", new Vector3(0f, 1.5f, 20f), new Vector3(20f, 3f, 16f));
        Room("Cellar", new Vector3(-20f, 1.5f, 0f), new Vector3(16f, 3f, 20f));
        // Made after the rooms, since its Awake registers them.
        Make<RoomManager>("RoomManager", default, m => Engine.Set(m, "excludedRooms", new List<string> { "Cellar" }));

        UIDocument alert = Make<UIDocument>("Alert"), loss = Make<UIDocument>("Loss");
        Make<UIDocumentManager>("UIDocumentManager", default, m =>
        {
            m.documents = new List<UIDocument> { alert, loss };
            m.hideOnAwake = new List<string> { "Alert", "Loss" };
            m.layers = new List<UIDocumentLayer>
            {
                new UIDocumentLayer { documentId = "Alert", sortingOrder = 10 },
                new UIDocumentLayer { documentId = "Loss", sortingOrder = 20 },
            };
        });
        Make<GlobalAudioController>("GlobalAudioController", default, a => Engine.Set(a, "clips", new List<AudioClip>
        {
            AudioClip.Create("Alert", 44100, 1, 44100, false),
            AudioClip.Create("equip", 44100, 1, 44100, false),
        }));

        NPCClient prefab = Engine.Prefab(NPC);
        Make<NPCManager>("NPCManager", default, m => Engine.Set(m, "npcPrefab", prefab));

        PlayerController player = Make<PlayerController>("Player", new Vector3(2f, 0f, 2f), p =>
        {
            p.gameObject.tag = "Player";
            Box(p.gameObject, new Vector3(0f, 1f, 0f), new Vector3(0.5f, 2f, 0.5f));
            GameObject killTrigger = Child(p.gameObject, "KillTrigger");
            Box(killTrigger, new Vector3(0f, 1f, 0f), new Vector3(2f, 2f, 2f), true);
            killTrigger.AddComponent<PlayerKillTrigger>();
            GameObject detector = Child(p.gameObject, "StealthDetector");
            Box(detector, new Vector3(0f, 1f, 0f), new Vector3(8f, 2f, 8f), true);
            detector.AddComponent<StealthDetector>();
        });

        Make<CameraPlayerVisibility>("Main Camera", new Vector3(2f, 2f, -20f), c =>
        {
            Engine.Set(c, "player", player.transform);
            Engine.Set(c, "occlusionLayers", (LayerMask)(1 << WallLayer));
        });
        Wall(new Vector3(0f, 1.5f, -10.25f), new Vector3(20f, 3f, 0.5f));
        Wall(new Vector3(-10.25f, 1.5f, 0f), new Vector3(0.5f, 3f, 20f));
        Wall(new Vector3(10.25f, 1.5f, 0f), new Vector3(0.5f, 3f, 20f));
    }

    /// <summary>
    /// A new object whose component's fields are set before it wakes.
    /// </summary>
    public static T Make<T>(string name, Vector3 position = default, Action<T> setup = null) where T : Component
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        T component = go.AddComponent<T>();
        setup?.Invoke(component);
        go.SetActive(true);
        return component;
    }

    public static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger = false)
    {
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        child.transform.localPosition = Vector3.zero;
        return child;
    }

    private static MeshRenderer Part(GameObject parent, string name)
    {
        MeshRenderer renderer = Child(parent, name).AddComponent<MeshRenderer>();
        renderer.sharedMaterials = new[] { Lit() };
        return renderer;
    }

    public static Material Lit()
    {
        Material material = new Material(Shader.Find("Universal Render Pipeline/Lit"));
        material.SetColor("_BaseColor", new Color(1f, 1f, 1f));
        return material;
    }

    private static void Room(string roomName, Vector3 center, Vector3 size)
    {
        Make<Room>(roomName, center, r =>
        {
            Engine.Set(r, "roomName", roomName);
            // Room requires its BoxCollider, and its Awake makes it a trigger.
            r.GetComponent<BoxCollider>().size = size;
        });
    }

    private static void Wall(Vector3 center, Vector3 size)
    {
        GameObject wall = new GameObject("Wall") { layer = WallLayer };
        wall.transform.position = center;
        Box(wall, Vector3.zero, size);
        wall.AddComponent<MeshRenderer>().sharedMaterials = new[] { Lit() };
    }

    // The NPC prefab: POIController is left off, since NPCManager adds it to the four POIs only.
    private static NPCClient NPC()
    {
        GameObject root = new GameObject("NPC") { tag = "NPC" };
        NPCClient npc = root.AddComponent<NPCClient>();
        Box(root, new Vector3(0f, 1f, 0f), new Vector3(0.5f, 2f, 0.5f));
        root.AddComponent<POIVisionTrigger>();
        Engine.Set(npc, "skinRenderer", Part(root, "Skin"));
        Engine.Set(npc, "suitRenderer", Part(root, "Suit"));

        List<GameObject> masks = new List<GameObject>();
        foreach (string maskName in new[] { "Masquerade", "Bird", "PlagueDoctor", "Ski" })
        {
            GameObject mask = Part(root, maskName).gameObject;
            mask.AddComponent<MaskColorRandomizer>();
            mask.SetActive(false);
            masks.Add(mask);
        }
        Engine.Set(npc, "masks", masks);

        GameObject visionCone = Child(root, "VisionCone");
        Box(visionCone, new Vector3(0f, 1f, 0f), new Vector3(6f, 2f, 6f), true);
        visionCone.AddComponent<POIVisionTrigger>();
        visionCone.SetActive(false);
        return npc;
    }
}
