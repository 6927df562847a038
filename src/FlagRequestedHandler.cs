internal delegate void FlagRequestedHandler(object sender, FlaggedName e);
