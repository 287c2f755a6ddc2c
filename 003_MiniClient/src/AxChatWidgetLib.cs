public delegate void ElementEventHandler(object sender, StanzaData data);

public delegate void ResultEventHandler(object sender, ChatMessage e);

public delegate void ProgressHandler(int MessageID);
