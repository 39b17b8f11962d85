using UnityEngine;

/// <summary>
/// The set-up of a kind of entity, shared by its prefabs through the Config* components.
/// </summary>
public class EntityData : ScriptableObject
{
    [SerializeField]
    private MagicVarsBase.MagicVarsInfo _magicVars = new MagicVarsBase.MagicVarsInfo();

    [SerializeField]
    private MoveableBase.MoveableInfo _moveable = new MoveableBase.MoveableInfo();

    [SerializeField]
    private KillableBase.KillableInfo _killable = new KillableBase.KillableInfo();

    [SerializeField]
    private StatusableBase.StatusableInfo _statusable = new StatusableBase.StatusableInfo();

    public MagicVarsBase.MagicVarsInfo MagicVars
    {
        get { return _magicVars; }
    }

    public MoveableBase.MoveableInfo Moveable
    {
        get { return _moveable; }
    }

    public KillableBase.KillableInfo Killable
    {
        get { return _killable; }
    }

    public StatusableBase.StatusableInfo Statusable
    {
        get { return _statusable; }
    }
}
