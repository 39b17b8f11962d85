namespace ProfileImplementation
{
    public enum FileVersion
    {
        _1 = 0,
        _2 = 1,
        Current = _2
    }

    public enum SerializationLevel
    {
        Peer,
        Server
    }
}
