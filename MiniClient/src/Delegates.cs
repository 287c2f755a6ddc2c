public delegate void ElementEventHandler(object sender, agsXMPP.Xml.Dom.Element data);

public delegate void ResultEventHandler(object sender, ChatMessage e);

public delegate void ProgressHandler(int MessageID);
