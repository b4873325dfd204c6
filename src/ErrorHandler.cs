/*
 * Handles server errors from every message the session receives. Successful responses and ones
 * without error text are ignored, PlayerInfoErrors gets the first chance, and whatever it leaves
 * unhandled is logged.
 */
using NorsaVio.Base;
using NorsaVio.Network;

public class ErrorHandler
{
    [Zenject.Inject] private readonly PopupMessageService _messageService;
    [Zenject.Inject] private readonly PlayerInfoErrors _playerInfoErrors;

    /// <summary>
    /// Zenject calls this method after construction to supply the session controller whose event is
    /// subscribed to.
    /// </summary>
    [Zenject.Inject]
    public void Construct(SessionController sessionController)
    {
        sessionController.MessageReceived += MessageReceived;
    }

    private void MessageReceived(string message)
    {
        var response = APIResponse.GetResponseObject(message);

        if (response.Success || string.IsNullOrEmpty(response.err))
        {
            return;
        }

        if (_playerInfoErrors.ProcessError(response, message))
        {
            return;
        }

        DefaultProcessError(response);
    }

    private void DefaultProcessError(APIResponse response)
    {
        UnityEngine.Debug.LogError(response.err);
    }
}
