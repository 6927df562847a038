using System;

internal delegate void ReportHandler(object sender, EventArgs e);
