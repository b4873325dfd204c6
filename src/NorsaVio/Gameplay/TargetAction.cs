/*
 * Kinds of target action, with None as the default value 0.
 */
using NorsaVio.Base;
using NorsaVio.Controllers.Actions;
using NorsaVio.Controllers.Player;
using UnityEngine;
using Zenject;

namespace NorsaVio.Gameplay
{
    public enum TargetAction
    {
        None,
        Move,
        TakeItem,
        ChopTree,
        DigOre,
    }
}
