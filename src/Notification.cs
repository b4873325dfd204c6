/*
 * Shows a text message panel either until DisableShowMessage is called or for a fixed number of
 * seconds. The panel's visibility is the active state of its GameObject.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class Notification : MonoBehaviour
{
    [SerializeField] private TMP_Text _message;

    public void ShowTemporarilyMessage(string message, float displayTime)
    {
        _message.text = message;
        StartCoroutine(ActivateTemporarily(displayTime));
    }

    public void ShowMessage(string message)
    {
        _message.text = message;
        gameObject.SetActive(true);
    }

    public void DisableShowMessage()
    {
        gameObject.SetActive(false);
    }

    private IEnumerator ActivateTemporarily(float displayTime)
    {
        gameObject.SetActive(true);
        // Hides the panel again after displayTime seconds of scaled game time.
        yield return new WaitForSeconds(displayTime);
        gameObject.SetActive(false);
    }
}
