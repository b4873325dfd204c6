/*
 * Turns map and spawn server responses into interactive world objects. Process reads item
 * coordinates and type codes from the message and passes each accepted item to the handler for its
 * type. It then has the handlers refresh their areas one after another. Items standing on no tile,
 * or on a road, water or castle tile, are dropped.
 */
using System.Collections;
using NorsaVio.Environment.Map;
using NorsaVio.Environment.Map.Object.Interactive.Chest;
using NorsaVio.Environment.Map.Object.Interactive.Herb;
using NorsaVio.Environment.Map.Object.Interactive.Mushroom;
using NorsaVio.Environment.Map.Object.Interactive.Stone;
using NorsaVio.Environment.Map.Object.Interactive.Tree;
using NorsaVio.Helpers;
using NorsaVio.Network;
using NorsaVio.Network.Responses;
using UnityEngine;
using Zenject;

public class ObjectHandlers : MonoBehaviour
{
    [Inject] private readonly StonesHandler _stonesHandler;
    [Inject] private readonly ChestsHandler _chestsHandler;
    [Inject] private readonly TreesHandler _treesHandler;
    [Inject] private readonly HerbsHandler _herbsHandler;
    [Inject] private readonly MushroomsHandler _mushroomsHandler;
    
    public void Process(APIResponse apiResponse, string message)
    {
        if (apiResponse.a == "map" && apiResponse.Success)
        {
            // The message is parsed a second time into the specific response type to reach its
            // item list.
            var mapResponse = APIResponse.GetResponseOfType<MapResponse>(message);

            foreach (var item in mapResponse.Items())
            {
                CollectItem(item);
            }

            UpdateArea();
        }
        
        if (apiResponse.cmd == "spawn")
        {
            var spawnItemsResponse = APIResponse.GetResponseOfType<SpawnItemsResponse>(message);
            
            foreach (var item in spawnItemsResponse.Items())
            {
                CollectItem(item);
            }
            
            UpdateArea();
        }
    }

    private void CollectItem((float x, float y, string type) item)
    {
        if (!IsTypeTileSuitable(item))
        {
            return;
        }

        try
        {
            // The first character of the type code picks the handler. An empty code throws here
            // and, like any exception from AddItemData, ends in the warning below.
            switch (item.type[0])
            {
                case 'w':
                    _treesHandler.AddItemData(item);
                    break;
                case 'k':
                    _stonesHandler.AddItemData(item);
                    break;
                case 'm':
                    _mushroomsHandler.AddItemData(item);
                    break;
                case 'h':
                    _herbsHandler.AddItemData(item);
                    break;
                case 's':
                    _chestsHandler.AddItemData(item);
                    break;
                default:
                    Debug.Log("Unbekannter object for type " + item.type);
                    break;
            }
        }
        catch
        {
            Debug.LogWarning("Can't spawn object for type " + item.type);
        }
    }

    private bool IsTypeTileSuitable((float x, float y, string type) item)
    {
        // The item's y becomes the world z coordinate, and the helper finds the top tile at that
        // ground position.
        var tile = RaycastHelper.GetTopTile(new Vector3(item.x, 0, item.y));
        
        if (tile == null ||
            tile != null && (tile.TileType == TileType.Road || tile.TileType == TileType.Water || 
                             tile.TileType == TileType.Castle))
        {
            return false;
        }

        return true;
    }

    public void UpdateArea()
    {
        StartCoroutine(SequentialUpdate());
    }

    private IEnumerator SequentialUpdate()
    {
        // The same WaitForSeconds instance is reused for every pause.
        var delay = new WaitForSeconds(0.5f);
        yield return delay;
        // Handlers refresh in a fixed order half a second apart, which spreads the work over about
        // three seconds. Each UpdateArea call starts its own sequence.
        _stonesHandler.UpdateArea();
        yield return delay;
        _chestsHandler.UpdateArea();
        yield return delay;
        _treesHandler.UpdateArea();
        yield return delay;
        _herbsHandler.UpdateArea();
        yield return delay;
        _mushroomsHandler.UpdateArea();
        yield return delay;
    }
}
