internal delegate void ObjectNotifier(object sender, ErrorEventArgs e);
