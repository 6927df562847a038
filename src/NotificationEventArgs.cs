/*
 * Event data with a message and a continue flag, initially true, that a handler may clear to tell
 * the raiser to stop.
 */
using System;

internal class NotificationEventArgs : EventArgs
{
    private string _message;
    private bool _continue = true;

    public NotificationEventArgs(string message)
    {
        _message = message;
    }

    public string GetMessage()
    {
        return _message;
    }

    public bool ShouldContinue()
    {
        return _continue;
    }

    public void SetShouldContinue(bool value)
    {
        _continue = value;
    }
}
