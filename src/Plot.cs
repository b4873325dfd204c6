/*
 * Shows one randomly chosen house with its fence and hides the rest.
 */
using UnityEngine;

public class Plot : MonoBehaviour
{
    [SerializeField] private GameObject[] _houses;

    private void Start()
    {
        // Random.Range with ints excludes the maximum, so with three houses the index is 0, 1 or
        // 2.
        var random = Random.Range(0, _houses.Length);
        foreach (var house in _houses)
        {
            house.SetActive(false);
        }
        _houses[random].SetActive(true);
        _houses[random].GetComponent<PrivateHouse>().Active();
    }
}
