/*
 * FileVersion maps _0 and _1 both to 0 and maps _2, the Current value, to 1. Lite aliases Peer.
 */
namespace ProfileImplementation
{
    public enum FileVersion
    {
        _0 = 0,
        _1 = 0,
        _2 = 1,
        Current = _2
    }

    public enum SerializationLevel
    {
        Peer,
        Lite = Peer,
        Server
    }
}
