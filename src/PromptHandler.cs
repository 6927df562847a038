internal delegate void PromptHandler(object sender, NotificationEventArgs e);
