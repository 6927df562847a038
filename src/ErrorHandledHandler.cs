internal delegate void ErrorHandledHandler(object sender, ErrorEventArgs e);
