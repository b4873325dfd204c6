/*
 * Registers itself with DetailingObjectsHandler on Awake so the object-detail setting can show or
 * hide it.
 */
using UnityEngine;

public class DetailingObject : MonoBehaviour
{
    private void Awake()
    {
        DetailingObjectsHandler.AddObject(this);
    }
}
