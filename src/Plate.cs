/*
 * Trigger zone that shows its title in the shared Notification while a collider with a
 * CharController is inside, and hides it on exit.
 */
using NorsaVio.Gameplay;
using UnityEngine;
using Zenject;

public class Plate : MonoBehaviour
{
    [Inject] private Notification _notification;

    [SerializeField] private string _title;

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.GetComponent<CharController>())
        {
            _notification.ShowMessage(_title);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.GetComponent<CharController>())
        {
            _notification.DisableShowMessage();
        }
    }
}
