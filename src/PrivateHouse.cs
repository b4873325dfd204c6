/*
 * Shows this house's fence once Plot picks the house.
 */
using UnityEngine;

public class PrivateHouse : MonoBehaviour
{
    [SerializeField] private GameObject _fence;

    public void Active()
    {
        _fence.SetActive(true);
    }
}
