using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds each GameObject once, keyed by reference; entries destroyed elsewhere stay in the list and
/// are skipped by the name searches.
/// </summary>
public class SimpleInventory : MonoBehaviour
{
    [SerializeField]
    private List<GameObject> items = new List<GameObject>();

    public void Add(GameObject item, bool destroyAfterAdd = true)
    {
        if (item == null)
        {
            return;
        }

        // A duplicate add is ignored entirely, including the move below.
        if (!items.Contains(item))
        {
            items.Add(item);
            
            if(destroyAfterAdd)
            {
                // The item is moved to a fixed world position rather than destroyed, so it stays
                // alive and referenced by the list.
                item.transform.position = new Vector3(0, 5, 95);
            }
        }
    }

    public void Remove(GameObject item)
    {
        if (item == null)
        {
            return;
        }

        // Removing an item that isn't held does nothing.
        items.Remove(item);
    }

    public bool Contains(GameObject item)
    {
        return items.Contains(item);
    }

    /// <summary>
    /// Returns the first item in the inventory with the given name.
    /// Returns null if no match is found.
    /// </summary>
    public GameObject FindByName(string itemName)
    {
        for (int i = 0; i < items.Count; i++)
        {
            GameObject item = items[i];

            if (item == null)
            {
                continue;
            }

            if (item.name == itemName)
            {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns all items in the inventory with the given name.
    /// </summary>
    public List<GameObject> FindAllByName(string itemName)
    {
        List<GameObject> results = new List<GameObject>();

        for (int i = 0; i < items.Count; i++)
        {
            GameObject item = items[i];

            if (item == null)
            {
                continue;
            }

            if (item.name == itemName)
            {
                results.Add(item);
            }
        }

        return results;
    }

    /// <summary>
    /// Read-only access to the full inventory list.
    /// </summary>
    public IReadOnlyList<GameObject> Items
    {
        get { return items; }
    }
}
