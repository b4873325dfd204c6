/*
 * Map tile kinds, with None as the default value 0.
 */
using System;
using UnityEngine;

namespace NorsaVio.Environment.Map
{
    public enum TileType
    {
        None,
        Ground,
        Road,
        Water,
		Castle
    }
}
