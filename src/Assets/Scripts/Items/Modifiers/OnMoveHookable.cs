/// <summary>
/// Base for move hooks; Fire returns whether the move is cancelled.
/// </summary>
public abstract class OnMoveHookable : ModifyingBase
{
    public abstract bool Fire(WorldPosition target, bool priority);
}
