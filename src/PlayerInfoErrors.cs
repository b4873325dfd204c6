/*
 * Tries to handle a server error. Three fixed error texts show a popup message, and any other text
 * the MessageConverter converts opens a dialog with an OK button. ProcessError returns true when a
 * check handled the error, so ErrorHandler does not log it.
 */
using NorsaVio.Base;
using NorsaVio.Network;
using NorsaVio.Network.Responses;
using NorsaVio.Services.MessageConverter;
using NorsaVio.UI.MessageDialog;
using UnityEngine;
using Zenject;

public class PlayerInfoErrors
{
    [Inject] private readonly PopupMessageService _messageService;
    [Inject] private readonly MessagePanel.Factory _messageFactory;
    [Inject] private readonly MessageConverter _messageConverter;

    public bool ProcessError(APIResponse response, string message)
    {
        // The checks short-circuit in this order, so at most one of them shows anything.
        if (ErrorUnsupportedType(response) ||
            ErrorMissedParameter(response, message) ||
            ErrorWrongParameter(response, message) ||
            ErrorPlayerNotifications(response))
        {
            return true;
        }

        return false;
    }

    private bool ErrorPlayerNotifications(APIResponse response)
    {
        string errMessage = _messageConverter.TryConvertMessage(response.err);

        // Text that comes back unchanged from the converter counts as not handled.
        if (response.err == errMessage)
        {
            return false;
        }
        
        var btnConfig = new MessageDialogButton.MessageButtonConfig("Ok");
        var mp = _messageFactory.Create(errMessage, new[] {btnConfig});
        // Clicking OK destroys the dialog. The lambda captures mp, which is why OnClick is
        // assigned after Create.
        btnConfig.OnClick = () =>
        {
            Object.Destroy(mp.gameObject);
        };
        
        return true;
    }

    private bool ErrorUnsupportedType(APIResponse response)
    {
        if (response.err != "unsupported type")
        {
            return false;
        }

        _messageService.ShowMessage(response.err);
        return true;
    }
    
    private bool ErrorMissedParameter(APIResponse response, string message)
    {
        if (response.err != "missed parameter")
        {
            return false;
        }

        // These errors carry an err_parameter naming the field, which is read by parsing the
        // message as PlayerInfoResponse.
        var playerInfoResponse = APIResponse.GetResponseOfType<PlayerInfoResponse>(message);
        _messageService.ShowMessage("player info missed parameter: " + playerInfoResponse.err_parameter);
        return true;
    }

    private bool ErrorWrongParameter(APIResponse response, string message)
    {
        if (response.err != "wrong parameter")
        {
            return false;
        }

        var playerInfoResponse = APIResponse.GetResponseOfType<PlayerInfoResponse>(message);
        _messageService.ShowMessage("player info wrong parameter: " + playerInfoResponse.err_parameter);
        return true;
    }
}
