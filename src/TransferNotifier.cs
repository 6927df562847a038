/*
 * Raises notifications through public delegate fields and turns each handler's answer into a bool,
 * read from the event args after the handler returns. Each Raise method copies its delegate into a
 * local before the null check, so clearing the field between the check and the call cannot lead to
 * a null call. With no handler attached, RaiseError and RaiseErrorHandled return false, while
 * RaiseConfirm, RaisePrompt and RaiseFlag return true. The timeout is three seconds by default and
 * is only stored and returned here.
 */
using System;
using Dorvara.Utilities.Database;

internal sealed class TransferNotifier {
    public FlagRequestedHandler FlagRequested;
    public ConfirmHandler ConfirmRequested;
    public ReportHandler Reported;
    public PromptHandler PromptRequested;
    public ObjectNotifier ErrorRaised;
    public ErrorHandledHandler ErrorHandled;
    private TimeSpan timeout = TimeSpan.FromSeconds(3);

    public TransferNotifier() {
    }

    public bool RaiseError(string message, Exception exception) {
        bool handled = false;
        ObjectNotifier handler = this.ErrorRaised;
        if (handler != null) {
            ErrorEventArgs args = new ErrorEventArgs(message, exception);
            handler(this, args);
            // Whatever the handler left on the args decides the result; ShouldContinue is read after the call,
            // not before.
            handled = args.ShouldContinue();
        }

        return handled;
    }

    public bool RaiseErrorHandled(string message, Exception exception) {
        ErrorHandledHandler handler = this.ErrorHandled;
        // The starting result is whether a handler exists, which gives false when none is
        // attached. Once a handler runs, its answer replaces that value.
        bool handled = handler != null;
        if (handled) {
            ErrorEventArgs args = new ErrorEventArgs(message, exception);
            handler(this, args);
            handled = args.ShouldContinue();
        }

        return handled;
    }

    public bool RaiseConfirm(string message) {
        bool result = true;
        ConfirmHandler handler = this.ConfirmRequested;
        if (handler != null) {
            NotificationEventArgs args = new NotificationEventArgs(message);
            handler(this, args);
            result = args.ShouldContinue();
        }

        return result;
    }

    public bool RaisePrompt(string message) {
        bool result = true;
        PromptHandler handler = this.PromptRequested;
        if (handler != null) {
            NotificationEventArgs args = new NotificationEventArgs(message);
            handler(this, args);
            result = args.ShouldContinue();
        }

        return result;
    }

    public bool RaiseFlag(string name, bool flag) {
        // Starts as true, so with nothing subscribed the caller goes ahead; FlaggedName carries
        // the name and the flag to the handler.
        bool result = true;
        FlagRequestedHandler handler = this.FlagRequested;
        if (handler != null) {
            FlaggedName args = new FlaggedName(name, flag);
            handler(this, args);
            result = args.ShouldContinue();
        }

        return result;
    }

    public TimeSpan GetTimeout() {
        return this.timeout;
    }

    public void SetTimeout(TimeSpan value) {
        this.timeout = value;
    }
}
