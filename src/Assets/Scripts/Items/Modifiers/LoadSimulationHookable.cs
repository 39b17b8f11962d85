/// <summary>
/// Base for modifiers fired with an element, its load mode and opposing elements.
/// </summary>
public abstract class LoadElementHookable : ModifyingBase
{
    public abstract void Fire(Element element, ElementLoadMode mode, Elements opposing);
}
