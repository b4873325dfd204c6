/*
 * Navigation contract: GetNextPoint takes a position and a direction, returns whether a next point
 * exists, and writes that point to next.
 */
using NorsaVio.Base;
using NorsaVio.Systems.Map.MapSegments;
using NorsaVio.Environment.Map;
using UnityEngine;
using Zenject;
using NorsaVio.Systems.Map.MapChunk;

#pragma warning disable 618

namespace NorsaVio.Gameplay
{
    public interface IMapNavigationProvider
    {
        bool GetNextPoint(Vector3 position, Vector3 direction, out Vector3 next);
    }
}
