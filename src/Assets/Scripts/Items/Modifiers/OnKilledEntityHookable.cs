/// <summary>
/// Base for modifiers fired with a dead entity and its death info.
/// </summary>
public abstract class OnKilledEntityHookable : ModifyingBase
{
	public abstract void Fire(IEntity entity, KillableBase.DeathInfo deathInfo);
}
