internal delegate void ConfirmHandler(object sender, NotificationEventArgs e);
