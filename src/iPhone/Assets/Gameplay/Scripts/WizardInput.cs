/*
 * Turns touches and element-button presses into wizard movement and spell casting. Pressing
 * element buttons builds a stack of elements, shown as small button copies above the wizard; the
 * next world tap resolves that stack into a spell and casts it. A tap that casts nothing first
 * tries a grab spell, then moves the wizard. A successful grab opens a quickspell mode in which
 * held element buttons drive a continuous spell until the finger lifts. FixedUpdate advances
 * cooldowns and the running spells, lays out the stack icons, and runs the death timer that
 * reloads or ends the level. Awake builds the stacks, combiners and combo lists that every handler
 * reads, and Start spawns the wizard and hooks up events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class WizardInput : MonoBehaviour
{
    /// <summary>
    /// Squared distance, so a drag must move the target more than 0.5 world units before
    /// KeepPlayerMoving re-targets. LoadElement also adds it to the z of each stack icon copy.
    /// </summary>
    private const float worldSnapDistance2 = 0.25f;

    /// <summary>
    /// Cooldown entry matched to a spell by its SpawnerObject. Example with a cooldown of 0.25:
    /// Set, then steps of 0.1 give 0.15, then 0.05, both still cooling; a third step gives -0.05,
    /// which is free again. The timer may go below zero because only a value above zero counts.
    /// </summary>
    [Serializable]
    public class SpellCooldown
    {
        [SerializeField]
        IMagicInfo _spell;
        [SerializeField]
        float _cooldown = 0.25f;
        float timer;

        public IMagicInfo Spell { get { return _spell; } }
        public bool IsCooling { get { return timer > 0.0f; } }

        public void Set()
        {
            timer = _cooldown;
        }

        public void Update(float time)
        {
            timer -= time;
        }
    }

    /// <summary>
    /// Maximum number of elements LoadElement accepts into magicStack; presses beyond it are
    /// ignored.
    /// </summary>
    [SerializeField]
 
    int _maxMagics = 4;
    [SerializeField]
    int _wizardElementLoadMode = 0;
    [SerializeField]

    float _magicOffset = -0.2f;
    [SerializeField]
    float _magicStackScale = 0.25f;
    [SerializeField]
    float _magicStackScaleTime = 0.25f;
    [SerializeField]
    Vector3 _magicInfoOffset = Vector3.zero;
    [SerializeField]
    Vector2 _buttonClickEffectOffset = Vector2.zero;
    [SerializeField]
    Vector2 _spawnPosition = Vector2.zero;
    [SerializeField]
    Vector2 _introMoveTo = Vector2.zero;

    public Vector2 IntroMoveTo { get { return _introMoveTo; } }

    [SerializeField]
    float _deathTime = 3.0f;
    [SerializeField]
    float _spawnFromEncounter = -7.0f;
    [SerializeField]
    float _cameraFromEncounter = 2.0f;

    [SerializeField]
    GameObject _backButtonPrefab;
    /// <summary>
    /// Indexed by player index in Start and GetMultiplayerStartOffset, so it needs an entry for
    /// every index that can occur.
    /// </summary>
    [SerializeField]
    Vector2[] _multiplayerStartOffsets;

    [SerializeField]
    SoundClip _cancelElementSound;

    /// <summary>
    /// A spell without an entry here passes CheckOrSetCooldown every time.
    /// </summary>
    [SerializeField]
    SpellCooldown[] _spellCooldowns;

    IWizard wizard;
    Camera2D camera2d;
    InputManager input;
    bool scriptedMovement;

    /// <summary>
    /// combos holds the unlocked magics plus any starting magics not yet unlocked, which makes
    /// those secret magics castable. archetypes is the fallback that CastMagicAt searches when no
    /// exact combo matches.
    /// </summary>
    List<MagicOwner.Combo> combos, archetypes;

    /// <summary>
    /// shouldCastMagic is set when an element is loaded, so the next world tap casts.
    /// shouldQuickspell routes element presses to quickspellStack. shouldMove lets a drag keep
    /// steering after a tap has started a move.
    /// </summary>
    bool shouldCastMagic, shouldQuickspell, shouldMove;

    /// <summary>
    /// Rule that replaces all of its elements, when they are all in a stack, with its result;
    /// ResolveExtraElements applies it.
    /// </summary>
    class Combiner
    {
        List<Element> startingElements;
        Element result;

        public Combiner(List<Element> elements, Element result)
        {
            startingElements = elements;
            this.result = result;
        }

        public List<Element> Elements
        {
            get
            {
                return startingElements;
            }
        }

        public Element Result
        {
            get
            {
                return result;
            }
        }
    }

    /// <summary>
    /// magicStack, imageStack and loadEffectStack get one entry each per loaded element, in the
    /// same order, so an index means the same element in all three. RemoveOpposingMagic relies on
    /// this.
    /// </summary>
    List<Element> magicStack;
    List<GUIButton> imageStack;
    List<Combiner> extraElements;
    List<IBaseEffect> loadEffectStack = new List<IBaseEffect>();

    /// <summary>
    /// Combos that Quickspell matches against the held elements.
    /// </summary>
    List<MagicOwner.Combo> quickArchetypes;
    /// <summary>
    /// Pairs a not-yet-unlocked magic with the item that casting it unlocks. CastMagicAt drops the
    /// entry after the first cast.
    /// </summary>
    class SecretMagic
    {
        IMagic magic;
        internal IMagic Magic { get { return magic; } }
        ItemIdMagic item;
        internal ItemIdMagic Item { get { return item; } }

        public SecretMagic(IMagic magic, ItemIdMagic item)
        {
            this.magic = magic;
            this.item = item;
        }
    }
    List<SecretMagic> secretList;

    /// <summary>
    /// Spacing between stack icons in FixedUpdate. It is recomputed each time an element is loaded.
    /// </summary>
    float magicButtonSize = 1.0f;

    List<Element> quickspellStack;

    /// <summary>
    /// currentQuickspell is running and is updated each step. nextQuickspell is queued by
    /// Quickspell and invoked in the next FixedUpdate.
    /// </summary>
    IMagic currentQuickspell;
    IMagic.InvokationData currentQuickspellInvocation;
    IMagic nextQuickspell;
    /// <summary>
    /// currentMagic is non-null only while a cast spell or a grab keeps going after its first
    /// invoke. magicContinueMode records how the last cast ended.
    /// </summary>
    IMagic currentMagic;
    IMagic.InvokationData currentInvocation;
    MagicContinueMode magicContinueMode;

    BaseQuickEffect worldClickFlash;

    /// <summary>
    /// While true, a finished death timer neither reloads nor ends the level. The timer stays set,
    /// so FixedUpdate returns early on each step until the flag clears.
    /// </summary>
    public bool PreventReload
    {
        get
        {
            return preventReload;
        }
        set
        {
            preventReload = value;
        }
    }

    InfoObject currentInfoObject;

    /// <summary>
    /// Linear search by reference; returns null when the magic is not secret.
    /// </summary>
    static SecretMagic GetSecretMagic(IMagic magic, List<SecretMagic> list)
    {
        foreach (SecretMagic secret in list)
        {
            if (secret.Magic == magic)
            {
                return secret;
            }
        }

        return null;
    }

    /// <summary>
    /// Removes only the first matching entry.
    /// </summary>
    static void RemoveSecretMagic(IMagic magic, List<SecretMagic> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].Magic == magic)
            {
                list.RemoveAt(i);
                return;
            }
        }
    }

    IMagic selfCastSpell;
    GrabSpell grabSpell;
    Element physicalElement;

    /// <summary>
    /// The grab spell is always invoked with this one-element list holding the physical element.
    /// </summary>
    List<Element> grabSpellElements;
    bool grabActive;
    /// <summary>
    /// A finger id of -1 means no finger is tracked.
    /// </summary>
    int grabFingerId = -1;

    int quickspellFingerId = -1;

    /// <summary>
    /// Throws if playerIndex is past the end of _multiplayerStartOffsets.
    /// </summary>
    public Vector2 GetMultiplayerStartOffset(int playerIndex)
    {
        return _multiplayerStartOffsets[playerIndex];
    }

    static Element ElementForButton(GUIButton button)
    {
        return Services.MagicButtons.GetElementForButton(button);
    }

    static MagicButtons.SecretButton SecretButtonForButton(GUIButton button)
    {
        return Services.MagicButtons.GetSecretButton(button);
    }

    static GUIButton ButtonForElement(Element element)
    {
        return Services.MagicButtons.GetButtonForElement(element);
    }
    /// <summary>
    /// Moves only when no spell is continuing and the wizard can reach the point. If OnMoveHook
    /// returns true, the modifier has handled the tap and the wizard is not moved, but the tap
    /// still counts as consumed. The click flash and shouldMove happen only for targets inside the
    /// level bounds and outside holes, so a drag continues only a move that started on open ground.
    /// </summary>
    bool MovePlayerTo(ScreenPosition pos)
    {
        WorldPosition wp = camera2d.ToWorldPosition(pos);

        if (currentMagic == null && wizard.CanMoveTo(wp))
        {
            ILogicModifier logicModifier = wizard.LogicModifier;

            bool retVal = logicModifier.OnMoveHook(wp, false);

            if (!retVal)
            {
                wizard.MoveTo(wp);

                if (Services.LevelManager.LevelBounds.Contains((Vector2)wp) && !LevelHole.IsInHole(wp))
                {
                    Vector3 effectPos = wp.ToBackground();
                    // Pulls the flash slightly toward the camera so it draws over the background.
                    effectPos.z -= 0.1f;

                    Services.Factory.CreateQuickEffect(worldClickFlash, effectPos, 1.0f, null);
                    previousWorldPoint = wp;
                    shouldMove = true;
                }
            }

            return true;
        }

        return false;
    }

    WorldPosition previousWorldPoint;

    /// <summary>
    /// Re-targets only past the snap distance. Example: last target (0,0) and a drag to (0.4,0.2)
    /// give 0.2, which is not above 0.25, so nothing happens; (0.4,0.4) gives 0.32, so the wizard
    /// re-targets.
    /// </summary>
    bool KeepPlayerMoving(ScreenPosition pos)
    {
        WorldPosition wp = camera2d.ToWorldPosition(pos);

        if (WorldPosition.DistanceSquared(wp, previousWorldPoint) > worldSnapDistance2 && wizard.CanMoveTo(wp))
        {
            wizard.MoveTo(wp);
            previousWorldPoint = wp;
            return true;
        }

        return false;
    }

    /// <summary>
    /// A soft kill animates the icons away. A hard kill destroys them at once and is used before a
    /// secret button reloads the stack and when all magic is cancelled. The Clear hook and event
    /// fire once, naming the first loaded element, and only if the stack was not empty.
    /// </summary>
    void KillMagicStack(bool hard = false)
    {
        Element firstElement = null;
        if (magicStack.Count > 0)
        {
            firstElement = magicStack[0];
        }

        foreach (GUIButton button in imageStack)
        {
            if (!hard)
            {
                button.BeamOut(_magicStackScaleTime * 0.5f);
            }
            else
            {
                GameObject.Destroy(button.gameObject);
            }
        }

        imageStack.Clear();

        foreach (var effect in loadEffectStack)
        {
            if (effect != null)
            {
                effect.StopEffect();
            }
        }

        loadEffectStack.Clear();

        if (firstElement != null && wizard != null)
        {
            wizard.LogicModifier.LoadElementHook(firstElement, ElementLoadMode.Clear, Elements.None);
            Services.LevelManager.LevelData.FireOnLoadElementEvent(-1, firstElement.ElementType, ElementLoadMode.Clear, Elements.None);
        }

        // Replaces the list instead of clearing it, so a CurrentStack wrapper taken earlier still
        // shows the old elements.
        magicStack = new List<Element>();
        StopMagicInfo();
    }

    /// <summary>
    /// Tries to find a combination matching the given element stack
    /// </summary>
    /// <param name="stack">the elements to match</param>
    /// <param name="exact">whether the element order must match</param>
    /// <returns></returns>
    MagicOwner.Combo GetMagicFromStack(List<Element> stack, bool exact = false)
    {
        // Returns the first combo in combos order that matches; null if none does.
        foreach (MagicOwner.Combo combo in combos)
        {
            if (combo.Components.Count == stack.Count)
            {
                if (exact)
                {
                    bool good = true;
                    // Exact mode compares position by position, so the stack [water, fire] does
                    // not match the combo [fire, water].
                    for (int i = 0; i < stack.Count; i++)
                    {
                        if (combo.Components[i] != stack[i])
                        {
                            good = false;
                            break;
                        }
                    }

                    if (good)
                    {
                        return combo;
                    }
                }
                else
                {
                    // Except is a set difference. A combo of the same length matches when none of
                    // its components is missing from the stack, so the combo [fire, fire] also
                    // matches the stack [fire, water].
                    IEnumerable<Element> left = combo.Components.Except(stack);
                    if (left.Count() == 0)
                    {
                        return combo;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first archetype whose every component is present in the stack. Extra stack
    /// elements are allowed: the archetype [fire] matches the stack [fire, cold]. An archetype with
    /// no components matches any stack.
    /// </summary>
    static MagicOwner.Combo GetSpellFromStack(List<MagicOwner.Combo> archCombos, List<Element> stack)
    {
        foreach (MagicOwner.Combo combo in archCombos)
        {
            int found = 0;

            foreach (Element n in combo.Components)
            {
                if (stack.Contains(n))
                {
                    found++;
                }
            }

            if (found == combo.Components.Count)
            {
                return combo;
            }
        }

        return null;
    }

    void FinalizeMagicStack(List<Element> stack)
    {
        // Loops because one replacement can complete another combiner; it stops once a pass
        // changes nothing.
        while (ResolveExtraElements(stack))
        {
        }
    }

    /// <summary>
    /// Applies at most one combiner per call, in the order Awake added them: it removes one
    /// instance of each input and appends the result at the end. Example: [fire, water, cold]
    /// becomes [cold, steam]; the cold+water rule then fails because water is gone. [water, cold]
    /// fails fire+water and becomes [ice].
    /// </summary>
    bool ResolveExtraElements(List<Element> elementStack)
    {
        foreach (Combiner combiner in extraElements)
        {
            int count = 0;
            foreach (Element element in combiner.Elements)
            {
                for (int i = 0; i < elementStack.Count; i++)
                {
                    Element magic = elementStack[i];
                    if (magic == element)
                    {
                        count++;
                        break;
                    }
                }
            }

            if (count == combiner.Elements.Count)
            {
                foreach (Element e in combiner.Elements)
                {
                    elementStack.Remove(e);
                }
                elementStack.Add(combiner.Result);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Scans from the top of the stack, so the most recently loaded opposing element is removed. It
    /// is removed from all three lists at the same index, its icon drops out and its load effect
    /// stops.
    /// </summary>
    bool RemoveOpposingMagic(Element element, out Elements opposingType)
    {
        for (int i = magicStack.Count - 1; i >= 0; i--)
        {
            if (element.IsOpposite(magicStack[i].ElementType))
            {
                opposingType = magicStack[i].ElementType;
                magicStack.RemoveAt(i);
                imageStack[i].DropOut(_magicStackScaleTime);
                imageStack.RemoveAt(i);
                if (loadEffectStack[i] != null)
                {
                    loadEffectStack[i].StopEffect();
                }
                loadEffectStack.RemoveAt(i);
                return true;
            }
        }

        opposingType = Elements.None;
        return false;
    }

    /// <summary>
    /// Checks only for an opposing element; nothing is removed.
    /// </summary>
    bool IsOpposingMagic(Element element, List<Element> stack)
    {
        for (int i = stack.Count - 1; i >= 0; i--)
        {
            if (element.IsOpposite(stack[i].ElementType))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true whenever the wizard reports the element as dangerous, even when the modifier
    /// prevents the damage, so callers refuse the element in both cases. When not prevented, the
    /// wizard hits itself with DangerBaseDamage combined with the element.
    /// </summary>
    bool TestMagicForDanger(Element element)
    {
        if (element != null && wizard.TestElementForDanger(element))
        {
            if (!wizard.LogicModifier.PreventElementDanger(element.ElementType))
            {
                if (element.DangerSound != null)
                {
                    Services.SoundManager.CreateSound(element.DangerSound, true);
                }

                List<QuickElement> quickElements = Element.Combine(Services.LogicData.Elements.DangerBaseDamage, element, wizard.LogicModifier);

                HitData hitData = new HitData(wizard.LogicModifier, wizard.Position, quickElements, HitData.HitMode.Normal, 0.0f, null);

                wizard.DoHit(wizard, hitData);
            }

            return true;
        }

        return false;
    }

    float magicInfoTimer;

    void StopMagicInfo()
    {
        if (currentInfoObject != null)
        {
            currentInfoObject.Stop();
            currentInfoObject = null;
        }
    }
    /// <summary>
    /// Secret magics show no name. Otherwise the name prefab is spawned at the wizard plus the
    /// offset, and FixedUpdate keeps it following the wizard.
    /// </summary>
    void StartMagicInfo(IMagic magic)
    {
        StopMagicInfo();
        if (GetSecretMagic(magic, secretList) != null)
        {
            return;
        }

        InfoObject prefab = magic.NameInfo;

        if (prefab != null)
        {
            Vector3 pos = wizard.Position;
            pos += _magicInfoOffset;
            currentInfoObject = (InfoObject)Instantiate(prefab, pos, Quaternion.identity);
        }
    }
    /// <summary>
    /// Checking also starts the cooldown, so a true result uses it up. Only the first entry for the
    /// spell is considered. A spell with no entry always passes.
    /// </summary>
    bool CheckOrSetCooldown(IMagic forMagic)
    {
        var info = forMagic.SpawnerObject;
        foreach (var cd in _spellCooldowns)
        {
            if (cd.Spell == info)
            {
                if (cd.IsCooling)
                {
                    return false;
                }
                cd.Set();
                return true;
            }
        }
        return true;
    }
    /// <summary>
    /// Resolution order: exact combo, then exact combo after Combiners merge elements, then the
    /// self-cast spell, then archetypes. The archetype fallback is used when there is no self-cast
    /// spell, when it cannot be invoked, or when its invoke returns anything but Succeeded. The
    /// stack is killed and true is returned even when nothing was cast, so the tap is consumed.
    /// </summary>
    bool CastMagicAt(ScreenPosition pos)
    {
        shouldCastMagic = false;
        WorldPosition wp = camera2d.ToWorldPosition(pos);

        MagicOwner.Combo combo = GetMagicFromStack(magicStack, true);
        if (combo == null)
        {
            FinalizeMagicStack(magicStack);
            // might be an element change
            combo = GetMagicFromStack(magicStack, true);
        }

        wizard.StopCast();

        if (combo == null)
        {
            bool forceArch = selfCastSpell == null || !selfCastSpell.CanInvoke(wizard.ActualEntity, wp, magicStack);
            if (!forceArch)
            {
                // This invoke really casts the self-cast spell; it is not a dry run.
                forceArch = selfCastSpell.Invoke(wizard.ActualEntity, wp, magicStack).mode != MagicContinueMode.Succeeded;
            }
            if (forceArch)
            {
                combo = GetSpellFromStack(archetypes, magicStack);
            }
        }

        if (combo != null && CheckOrSetCooldown(combo.Result))
        {
            SecretMagic secret = GetSecretMagic(combo.Result, secretList);
            if (secret != null)
            {
                Services.LocalProfile.UnlockItem(secret.Item);
                RemoveSecretMagic(combo.Result, secretList);
            }

            // A secret magic is unlocked before it is invoked. Modes other than Succeeded and
            // SucceededNoContinue keep the spell in currentMagic, and FixedUpdate updates it from
            // then on.
            currentInvocation = combo.Result.Invoke(wizard.ActualEntity, wp, magicStack);

            magicContinueMode = currentInvocation.mode;
            if (magicContinueMode != MagicContinueMode.SucceededNoContinue && magicContinueMode != MagicContinueMode.Succeeded)
            {
                currentMagic = combo.Result;
            }
            else
            {
                currentMagic = null;
            }
        }

        KillMagicStack();

        return true;
    }

    /// <summary>
    /// The old held elements are discarded only when there are any.
    /// </summary>
    void StartQuickspell()
    {
        if (quickspellStack.Count != 0)
        {
            quickspellStack = new List<Element>();
        }
        shouldQuickspell = true;
    }

    /// <summary>
    /// Refuses null, dangerous, opposing and duplicate elements; the danger test can hurt the
    /// wizard. An accepted element makes Quickspell re-evaluate the spell.
    /// </summary>
    void AddToQuickspell(Element element)
    {
        if (element == null)
        {
            return;
        }

        if (TestMagicForDanger(element))
        {
            return;
        }

        if (IsOpposingMagic(element, quickspellStack))
        {
            return;
        }

        if (quickspellStack.Contains(element)) { return; }

        quickspellStack.Add(element);
        Quickspell();
    }

    void RemoveFromQuickspell(Element element)
    {
        // If the last held element is released and the spell can switch elements, that spell is
        // stopped here first.
        if (quickspellStack.Count == 1 && currentQuickspell != null && currentQuickspell.CanSwitchElements)
        {
            currentQuickspell.Stop(wizard.ActualEntity, currentQuickspellInvocation);
            currentQuickspell = null;
        }

        for (int i = quickspellStack.Count - 1; i >= 0; i--)
        {
            Element current = quickspellStack[i];
            // Also removes any held element whose BaseTypes flags share a bit with the released
            // element's type, such as a combined element built from it.
            if (current == element || (current.BaseTypes & element.ElementType) != 0)
            {
                quickspellStack.RemoveAt(i);
            }
        }

        Quickspell();
    }

    /// <summary>
    /// Merges elements, then picks a spell. With no held elements, the running spell stops and
    /// nothing stays queued. A different spell is queued and the old one stopped. The same spell
    /// keeps running if it can switch elements; otherwise it is cancelled and queued again. The
    /// cooldown is checked even when the same spell keeps running.
    /// </summary>
    void Quickspell()
    {
        FinalizeMagicStack(quickspellStack);

        if (quickspellStack.Count == 0)
        {
            if (currentQuickspell != null)
            {
                currentQuickspell.Stop(wizard.ActualEntity, currentQuickspellInvocation);
                currentQuickspell = null;
            }

            nextQuickspell = null;
        }
        else
        {
            MagicOwner.Combo combo = GetSpellFromStack(quickArchetypes, quickspellStack);
            if (combo != null && CheckOrSetCooldown(combo.Result))
            {
                if (combo.Result != currentQuickspell)
                {
                    if (currentQuickspell != null)
                    {
                        currentQuickspell.Stop(wizard.ActualEntity, currentQuickspellInvocation);
                        currentQuickspell = null;
                    }

                    nextQuickspell = combo.Result;
                }
                else if (!currentQuickspell.CanSwitchElements)
                {
                    currentQuickspell.Cancel(wizard.ActualEntity, currentQuickspellInvocation);
                    currentQuickspell = null;
                    nextQuickspell = combo.Result;
                }
            }
        }
    }

    /// <summary>
    /// Returns null when the element has no effect set.
    /// </summary>
    static BaseEffect GetElementLoadEffect(Elements type)
    {
        var effects = MagicUtility.GetEffectsForElement(type);
        if (effects != null)
        {
            return effects.Load;
        }
        return null;
    }

    /// <summary>
    /// A dangerous element is refused with a Danger event. An opposing element cancels the matching
    /// loaded element instead of being added, and stops the cast pose when that empties the stack.
    /// A full stack ignores the press. Otherwise the element is loaded, shown as an icon and
    /// announced with a Normal event.
    /// </summary>
    void LoadElement(Element element, GUIButton button = null)
    {
        if (TestMagicForDanger(element))
        {
            wizard.LogicModifier.LoadElementHook(element, ElementLoadMode.Danger, Elements.None);
            Services.LevelManager.LevelData.FireOnLoadElementEvent(-1, element.ElementType, ElementLoadMode.Danger, Elements.None);
            return;
        }

        Elements opposingType;
        if (RemoveOpposingMagic(element, out opposingType))
        {
            wizard.LogicModifier.LoadElementHook(element, ElementLoadMode.Opposing, opposingType);
            Services.LevelManager.LevelData.FireOnLoadElementEvent(-1, element.ElementType, ElementLoadMode.Opposing, opposingType);
            if (magicStack.Count == 0)
            {
                wizard.StopCast();
                shouldCastMagic = false;
            }
            if (_cancelElementSound != null)
            {
                Services.SoundManager.CreateSound(_cancelElementSound, true);
            }
            StopMagicInfo();
            return;
        }

        if (magicStack.Count >= _maxMagics)
        {
            return;
        }

        StopMagicInfo();

        shouldCastMagic = true;
        if (button == null)
        {
            // Secret-button loads pass no button, so the element's own button is used as the icon
            // source.
            button = ButtonForElement(element);
        }
        Vector3 newPos = wizard.Position.ToForeground();
        newPos.z = button.transform.position.z + WizardInput.worldSnapDistance2;
        GUIButton newButton = GUIButton.Copy(button, newPos);
        // Dividing the local scale by the parent's world scale gives the target size that the copy
        // scales up to from zero.
        Vector3 buttonParentScale = button.transform.parent.lossyScale;
        Vector3 buttonScale = button.transform.localScale;
        buttonScale.x /= buttonParentScale.x;
        buttonScale.y /= buttonParentScale.y;
        buttonScale.z /= buttonParentScale.z;
        newButton.transform.parent = button.transform.parent;
        // Example: button Size 1 and stack scale 0.25 give a spacing of 0.5.
        magicButtonSize = newButton.Size * _magicStackScale * 2.0f;
        newButton.transform.localScale = Vector3.zero;
        newButton.ScaleIn(_magicStackScale * buttonScale.x, _magicStackScaleTime);
        imageStack.Add(newButton);
        UISprite sprite = newButton.GetComponent<UISprite>();
        sprite.depth -= 5;

        magicStack.Add(element);

        var loadEffect = GetElementLoadEffect(element.ElementType);
        var effect = Services.Factory.CreateEffect(loadEffect, wizard.EffectData, 1.0f, null);
        // Added even when null so the index still matches magicStack; removal code checks for
        // null.
        loadEffectStack.Add(effect);

        var effectObject = Services.MagicButtons.ClickButtonEffect;
        Services.Factory.CreateQuickEffect(effectObject, button.transform.position + new Vector3(_buttonClickEffectOffset.x, _buttonClickEffectOffset.y, -0.5f), 1.0f, camera2d.transform);

        wizard.Stop();
        wizard.PrepareToCast(_wizardElementLoadMode);
        wizard.LogicModifier.LoadElementHook(element, ElementLoadMode.Normal, Elements.None);
        Services.LevelManager.LevelData.FireOnLoadElementEvent(-1, element.ElementType, ElementLoadMode.Normal, Elements.None);
        // Loading an element ends any drag movement.
        shouldMove = false;

        var foundCombo = GetMagicFromStack(magicStack, true);
        if (foundCombo != null)
        {
            StartMagicInfo(foundCombo.Result);
        }
    }

    /// <summary>
    /// Ignored while paused, dead, in scripted movement, or on a disabled button. A secret button
    /// works only outside quickspell mode: it hard-clears the stack and loads its elements in order
    /// through LoadElement, so each one still faces the danger, opposing and size checks.
    /// </summary>
    void MagicClicked(GUIButton button)
    {
        if (PauseableBehaviour.Paused || wizard.IsDead || scriptedMovement || button.Disable)
        {
            return;
        }

        Element element = ElementForButton(button);
        if (element == null)
        {
            if (!shouldQuickspell)
            {
                MagicButtons.SecretButton secretButton = SecretButtonForButton(button);
                if (secretButton != null)
                {
                    KillMagicStack(true);
                    foreach (Element e in secretButton.GetElements())
                    {
                        LoadElement(e, null);
                    }
                }
            }
        }
        else
        {
            if (shouldQuickspell)
            {
                AddToQuickspell(element);
            }
            else
            {
                LoadElement(element, button);
            }
        }
    }

    /// <summary>
    /// Every release of an element button is passed to RemoveFromQuickspell, in quickspell mode or
    /// not.
    /// </summary>
    void MagicReleased(GUIButton button)
    {
        Element element = ElementForButton(button);
        if (element != null)
        {
            RemoveFromQuickspell(element);
        }
    }

    void WizardDied(IWizard wizard)
    {
        CancelAllMagic();
        camera2d.ShowDeathFlash(false);
    }

    void ReloadLevelAfterDeath()
    {
        Services.ReloadCurrentScene();
    }

    /// <summary>
    /// Only the host or a single-player game starts the death timer; FixedUpdate runs it.
    /// </summary>
    void AllWizardsDied()
    {
        if (Services.NetworkManager.IsServerOrSingle)
        {
            deathTimer = new Timer(_deathTime);
        }
    }

    /// <summary>
    /// Returns true without using the item while input is blocked. The item is used at the wizard's
    /// own position. The raw event fires whatever the result. A consumable is consumed only when
    /// Invoke returns false.
    /// </summary>
    bool OnUseItemClicked(ItemIdUse item)
    {
        if (PauseableBehaviour.Paused || wizard.IsDead || scriptedMovement)
        {
            return true;
        }

        WorldPosition clickPosition = wizard.Position;

        bool result = item.Invoke(wizard.ActualEntity, clickPosition);
        Services.LevelManager.LevelData.FireRawEvent(LevelData.DefaultEventId, item);

        if (!result)
        {
            if (item.IsConsumable)
            {
                Services.LocalProfile.ConsumeItem(item);
            }
        }

        return result;
    }

    /// <summary>
    /// Activate and Deactivate change only buttons whose type matches. Set enables exactly the
    /// matching buttons and disables the rest: Set with Fire leaves only the fire button enabled.
    /// Every mode cancels all magic.
    /// </summary>
    void ActivateElements(Elements elements, LevelData.ElementActivateMode mode)
    {
        if (mode != LevelData.ElementActivateMode.Set)
        {
            bool disable = mode == LevelData.ElementActivateMode.Deactivate;
            foreach (MagicButtons.ElementButton button in Services.MagicButtons.Buttons)
            {
                if ((button.ElementType & elements) != 0)
                {
                    button.Button.Disable = disable;
                }
            }
        }
        else
        {
            foreach (MagicButtons.ElementButton button in Services.MagicButtons.Buttons)
            {
                if ((button.ElementType & elements) != 0)
                {
                    button.Button.Disable = false;
                }
                else
                {
                    button.Button.Disable = true;
                }
            }
        }

        CancelAllMagic();
    }


    void Awake()
    {
        // Must run before the combo lookups below, which read the magics it prepares.
        Services.LogicData.Magics.SetupMagics(Services.LocalProfile);

        camera2d = Services.Camera;

        input = Services.InputManager;
        input.Bind(HandleScreenClick, InputProirity.Wizard, InputLayers.Player);

        worldClickFlash = Services.PrefabManager.WorldClickFlash;

        magicStack = new List<Element>();
        quickspellStack = new List<Element>();
        imageStack = new List<GUIButton>();

        Services.MagicButtons.SetClickFunctions(MagicClicked, MagicReleased);
        
        var elems = Services.LogicData.Elements;
        var magics = Services.LogicData.Magics;

        Element fire = elems.GetElementForType(Elements.Fire);
        Element cold = elems.GetElementForType(Elements.Cold);
        Element water = elems.GetElementForType(Elements.Water);
        Element steam = elems.GetElementForType(Elements.Steam);
        Element ice = elems.GetElementForType(Elements.Ice);

        // Order matters: ResolveExtraElements tries fire+water before cold+water.
        extraElements = new List<Combiner>();
        extraElements.Add(new Combiner(new List<Element>() { fire, water }, steam));
        extraElements.Add(new Combiner(new List<Element>() { cold, water }, ice));

        selfCastSpell = magics.SelfCastSpell;
        physicalElement = elems.GetElementForType(Elements.Physical);
        grabSpellElements = new List<Element>() { physicalElement };

        grabSpell = (GrabSpell)magics.GrabSpell;

        combos = new List<MagicOwner.Combo>();
        // Unlocked magics first, then locked starting magics, which also go into secretList so
        // their first cast unlocks them.
        foreach (var magic in Services.LocalProfile.GetUnlockedMagics())
        {
            combos.Add(magics.ComboForMagic(magic));
        }

        secretList = new List<SecretMagic>();
        foreach (var secretMagic in magics.GetStartingMagics())
        {
            if (!Services.LocalProfile.IsUnlocked(secretMagic))
            {
                var combo = magics.ComboForMagic(secretMagic);
                combos.Add(combo);
                secretList.Add(new SecretMagic(combo.Result, secretMagic));
            }
        }

        archetypes = magics.GetSpellArchetypes();
        quickArchetypes = magics.GetQuickArchetypes();

        Services.SceneFinishedSetup += StartLevel;
    }

    GameObject backButton;

    bool disabledElements;

    /// <summary>
    /// Starting at an encounter turns off earlier encounters. The wizard spawns _spawnFromEncounter
    /// along x from the encounter start, and the camera is placed at the start plus
    /// _cameraFromEncounter, clamped to 0. Example: start x 10 gives spawn x 3 plus the player
    /// offset, and camera x 12.
    /// </summary>
    void Start()
    {
        int playerIndex = Services.LocalWizardIndex;

        if (Services.StartAtEncounter >= 0)
        {
            EncounterArea.DisableEncounterBeforeId(Services.StartAtEncounter);
            Vector2 encounterStart = EncounterArea.GetAreaForId(Services.StartAtEncounter).StartPos;

            Vector2 spawnPos = encounterStart;
            spawnPos.x += _spawnFromEncounter;
            spawnPos += _multiplayerStartOffsets[playerIndex];

            wizard = Services.Factory.CreateWizard(new WorldPosition(spawnPos));

            camera2d.X = Mathf.Max(0, encounterStart.x + _cameraFromEncounter);
        }
        else
        {
            Vector2 spawnPos = _spawnPosition;
            spawnPos += _multiplayerStartOffsets[playerIndex];
            wizard = Services.Factory.CreateWizard(new WorldPosition(spawnPos));
            camera2d.X = 0.0f;
        }

        wizard.OnDie += WizardDied;
        wizard.OnCancelMagic += WizardCancelMagic;
        EncounterArea.OnMoveWizards += CancelAllMagic;

        LevelData levelData = Services.LevelManager.LevelData;
        if (!levelData.DisableBack)
        {
            backButton = (GameObject)Instantiate(_backButtonPrefab);
            Services.GuiRoot.Attach(backButton.transform, GUIRoot.Anchor.TopLeft);
        }

        Services.HudGui.UseItemGui.OnClick += OnUseItemClicked;
        Services.HudGui.UseItemGui.ActivateItems(Services.LocalProfile.GetActiveUseItems());

        if (levelData.HideHud)
        {
            Services.HudGui.Deactivate();
        }

        Elements disabled = levelData.GetDisabledElements();
        Services.MagicButtons.DisableElements(disabled);
        disabledElements = false;
        // The element-activate event is subscribed only when some element starts disabled;
        // disabledElements tells OnDestroy whether to unsubscribe.
        if (disabled != Elements.None)
        {
            disabledElements = true;
            levelData.OnElementActivate += ActivateElements;
        }

        // Input stays blocked until StopScriptedMovement is called.
        StartScriptedMovement();

        if (Services.NetworkManager.IsServer)
        {
            // Client sends a multiWaitRequest to host
            // Host sends a multiWaitStatus to all clients
            Services.NetworkManager.RegisterSimpleEvent("multiWaitRequest", MultiWaitRequest);
        }
    }

    /// <summary>
    /// Undoes Start and Awake subscriptions. The stack icons are parented under the GUI buttons'
    /// parent, not under this object, so they are destroyed here explicitly.
    /// </summary>
    void OnDestroy()
    {
        if (disabledElements)
        {
            LevelData levelData = Services.LevelManager.LevelData;
            if (levelData != null)
            {
                levelData.OnElementActivate -= ActivateElements;
            }
        }

        foreach (GUIButton button in imageStack)
        {
            if (button != null)
            {
                GameObject.Destroy(button.gameObject);
            }
        }

        if (backButton != null)
        {
            Services.GuiRoot.Detach(backButton.transform);
            GameObject.Destroy(backButton.gameObject);
        }

        input.Unbind(HandleScreenClick);
        Services.HudGui.UseItemGui.OnClick -= OnUseItemClicked;

        EncounterArea.OnMoveWizards -= CancelAllMagic;
        Services.SceneFinishedSetup -= StartLevel;

        if (Services.NetworkManager.IsServer)
        {
            Services.NetworkManager.UnregisterSimpleEvent("multiWaitRequest", MultiWaitRequest);
        }
    }

    /// <summary>
    /// Expects a CameraFollow on the same GameObject.
    /// </summary>
    void StartLevel(SceneId scene)
    {
        Debug.Log(Services.LocalWizardIndex + " responded to level start");
        var cameraFollow = GetComponent<CameraFollow>();
        cameraFollow.DoStart();
    }
    /// <summary>
    /// Middle mouse button with a loaded stack acts as a tap at the wizard's screen position and
    /// goes through the same path as a touch.
    /// </summary>
    void Update()
    {
        if (Input.GetMouseButtonDown(2) && wizard != null && magicStack != null && magicStack.Count > 0)
        {
            Vector3 screenPos = Services.Camera.camera.WorldToScreenPoint(wizard.GameObject.transform.position);

            TouchData data = new TouchData(screenPos, 0.0f, TouchPhase.Began);

            List<TouchData> touchDatas = new List<TouchData>();
            touchDatas.Add(data);
            HandleScreenClick(touchDatas);
        }
    }

    /// <summary>
    /// Only the first touch decides between cast, grab and move. A tap that does none of these
    /// returns false, as do blocked input and drags. The end of the quickspell or grab finger is
    /// looked for among all touches.
    /// </summary>
    bool HandleScreenClick(IList<TouchData> data)
    {
        if (PauseableBehaviour.Paused)
        {
            return false;
        }
        bool hitUI = data[0].Phase == TouchPhase.Began && UICamera.IsObjectAtPosition(ScreenPosition.ToPixelPosition(data[0].Position));

        // The cast to Component uses Unity's equality, which also catches a wizard object that was
        // destroyed while the interface reference is still set.
        if (wizard == null || (Component)wizard == null ||
            wizard.IsDead || scriptedMovement || !wizard.CanCast)
        {
            return false;
        }

        if (!hitUI)
        {
            if (data[0].Phase == TouchPhase.Began)
            {
                if (Services.HudGui.UseItemGui.IsOpen)
                {
                    Services.HudGui.UseItemGui.Close();
                }

                ScreenPosition sp = data[0].Position;
                // A tap casts only while elements are loaded and no spell is continuing; otherwise
                // it tries a grab and then a move.
                if (shouldCastMagic && currentMagic == null)
                {
                    return CastMagicAt(sp);
                }
                else if (TryStartGrab(sp))
                {
                    grabFingerId = data[0].FingerId;
                    // The grab finger also owns quickspell, so lifting it ends both.
                    quickspellFingerId = data[0].FingerId;
                }
                else
                {
                    return MovePlayerTo(sp);
                }
            }
        }
        if (data[0].Phase == TouchPhase.Moved)
        {
            if (currentMagic == null && currentQuickspell == null)
            {
                if (shouldMove)
                {
                    return KeepPlayerMoving(data[0].Position);
                }
            }
        }

        if (shouldQuickspell)
        {
            for (int i = data.Count - 1; i >= 0; i--)
            {
                if (data[i].FingerId == quickspellFingerId)
                {
                    if (data[i].Phase == TouchPhase.Ended || data[i].Phase == TouchPhase.Canceled)
                    {
                        CancelQuickspell();
                    }
                }
            }
        }

        if (grabActive)
        {
            for (int i = data.Count - 1; i >= 0; i--)
            {
                if (data[i].FingerId == grabFingerId)
                {
                    if (data[i].Phase == TouchPhase.Ended || data[i].Phase == TouchPhase.Canceled)
                    {
                        ForceGrabStop();
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Not used while networking is on. Succeeded counts as a grab with nothing ongoing.
    /// SucceededNoContinue returns false so the tap falls through to movement. Any other mode keeps
    /// the grab as currentMagic and opens quickspell mode for element presses while holding.
    /// </summary>
    bool TryStartGrab(ScreenPosition pos)
    {
        if (Services.NetworkManager.NetworkInUse)
        {
            return false;
        }

        if (grabSpell == null)
        {
            Debug.LogError("grabSpell is null");
            return false;
        }

        var invokation = grabSpell.Invoke(wizard.ActualEntity,
                                          camera2d.ToWorldPosition(pos),
                                          grabSpellElements);

        if (invokation.mode != MagicContinueMode.SucceededNoContinue)
        {
            if (invokation.mode == MagicContinueMode.Succeeded)
            {
                return true;
            }
            else
            {
                currentMagic = grabSpell;
                currentInvocation = invokation;
                grabActive = true;
                StartQuickspell();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Stops the grab normally, not with Cancel, then leaves quickspell mode.
    /// </summary>
    void ForceGrabStop()
    {
        if (currentMagic != null)
        {
            currentMagic.Stop(wizard.ActualEntity, currentInvocation);
            currentMagic = null;
        }

        grabActive = false;
        grabFingerId = -1;
        CancelQuickspell();
    }

    /// <summary>
    /// Cancels, unlike Stop used elsewhere. The held elements are kept; StartQuickspell discards
    /// them next time.
    /// </summary>
    void CancelQuickspell()
    {
        if (currentQuickspell != null)
        {
            currentQuickspell.Cancel(wizard.ActualEntity, currentQuickspellInvocation);
            currentQuickspell = null;
        }
        nextQuickspell = null;
        shouldQuickspell = false;
        quickspellFingerId = -1;
    }

    /// <summary>
    /// Clears everything: continuing spell, quickspell, loaded elements with their icons and
    /// effects, and the movement and cast flags.
    /// </summary>
    void CancelAllMagic()
    {
        if (currentMagic != null)
        {
            currentMagic.Cancel(wizard.ActualEntity, currentInvocation);
            currentMagic = null;
        }
        CancelQuickspell();

        if (magicStack.Count > 0)
        {
            wizard.StopCast();
        }

        KillMagicStack(true);

        quickspellStack = new List<Element>();
        grabActive = false;
        shouldCastMagic = false;
        shouldMove = false;
        StopMagicInfo();
    }

    /// <summary>
    /// A partial cancel keeps the loaded magicStack and shouldCastMagic, so the loaded elements can
    /// still be cast.
    /// </summary>
    void WizardCancelMagic(IWizard wiz, bool cancelAll)
    {
        if (cancelAll)
        {
            CancelAllMagic();
        }
        else
        {
            if (currentMagic != null)
            {
                currentMagic.Cancel(wizard.ActualEntity, currentInvocation);
                currentMagic = null;
            }
            CancelQuickspell();

            quickspellStack = new List<Element>();
            grabActive = false;
            shouldMove = false;
        }
    }

    bool wasMouseDown;
    /// <summary>
    /// Order each step: death timer, then the all-dead check, cooldowns, quickspell, continuing
    /// spell or movement, icon layout, info object. Inside FixedUpdate, Unity's Time.deltaTime
    /// returns the fixed step.
    /// </summary>
    void FixedUpdate()
    {
        if (PauseableBehaviour.Paused)
        {
            return;
        }

        if (deathTimer != null)
        {
            deathTimer.Update(Time.deltaTime);

            // A revived local wizard stops the countdown.
            if (!wizard.IsDead)
            {
                camera2d.ShowDeathFlash(true);
                deathTimer = null;
            }
            else if (deathTimer.Done)
            {
                if (preventReload)
                {
                    return;
                }

                if (wizard.IsDead)
                {
                    if (Services.LevelManager.LevelData.CompleteLevelOnDeath)
                    {
                        Services.LevelManager.SendLevelEnd();
                    }
                    else
                    {
                        ReloadLevelAfterDeath();
                    }

                    // Stops the all-dead check from starting another timer once a reload or level
                    // end was requested.
                    isReloading = true;
                }

                deathTimer = null;
            }

            return;
        }
        else
        {
            if (!isReloading && Services.NetworkManager.IsServerOrSingle)
            {
                bool allDead = true;

                // Checks wizard slots 0 to 3; an empty slot counts as dead.
                for (int i = 0; i < 4; ++i)
                {
                    IWizard wiz = Services.GetWizard(i);

                    if (wiz != null && !wiz.IsDead)
                    {
                        allDead = false;
                        break;
                    }
                }

                if (allDead)
                {
                    AllWizardsDied();
                    return;
                }
            }
        }

        if (wizard.IsDead)
        {
            return;
        }

        if (_spellCooldowns != null)
        {
            foreach (var sCooldown in _spellCooldowns)
            {
                sCooldown.Update(Time.deltaTime);
            }
        }

        Vector3 mouseWorldPos = camera2d.ToWorldPosition(input.TouchPosition);
        // While grabbing, quickspells aim at the grabbed object instead of the touch point.
        Vector3 castTargetPos = grabActive ? grabSpell.TargetObjectPosition : mouseWorldPos;

        if (currentQuickspell != null)
        {
            if (!input.TouchDown)
            {
                currentQuickspell.Stop(wizard.ActualEntity, currentQuickspellInvocation);
                currentQuickspell = null;
            }
            else
            {
                currentQuickspellInvocation.dt = Time.deltaTime;
                if (!currentQuickspell.Update(wizard.ActualEntity, castTargetPos, currentQuickspellInvocation))
                {
                    currentQuickspell.Stop(wizard.ActualEntity, currentQuickspellInvocation);
                    currentQuickspell = null;
                }
            }
        }
        else if (nextQuickspell != null)
        {
            var stack = quickspellStack;

            if (stack.Count > 0)
            {
                var invokation = nextQuickspell.Invoke(wizard.ActualEntity, castTargetPos, stack);

                // A queued spell that finishes in its first invoke is not kept; the queue is
                // cleared either way.
                if (invokation.mode != MagicContinueMode.SucceededNoContinue && invokation.mode != MagicContinueMode.Succeeded)
                {
                    currentQuickspell = nextQuickspell;
                    currentQuickspellInvocation = invokation;
                }
            }

            nextQuickspell = null;
        }

        if (currentMagic != null)
        {
            // Lifting the touch ends the spell unless its mode is AlwaysContinue. A continuing
            // spell aims at the touch point, not the grab target.
            if (!input.TouchDown && magicContinueMode != MagicContinueMode.AlwaysContinue)
            {
                currentMagic.Stop(wizard.ActualEntity, currentInvocation);
                if (grabActive)
                {
                    grabActive = false;
                    CancelQuickspell();
                }
                currentMagic = null;
            }
            else
            {
                currentInvocation.dt = Time.deltaTime;
                if (!currentMagic.Update(wizard.ActualEntity, mouseWorldPos, currentInvocation))
                {
                    if (currentMagic != null)
                    {
                        currentMagic.Stop(wizard.ActualEntity, currentInvocation);
                        currentMagic.ShowInfo(wizard.ActualEntity, wizard.Position, false);
                    }

                    if (grabActive)
                    {
                        CancelQuickspell();
                        grabActive = false;
                    }

                    currentMagic = null;
                }
            }
        }
        else if (shouldMove)
        {
            if (!input.TouchDown)
            {
                shouldMove = false;
            }
        }

        int magicsInStack = imageStack.Count;
        if (magicsInStack > 0)
        {
            WorldPosition pos = wizard.Position;
            pos.Y += _magicOffset;

            // Centres the icons on the wizard, with the last loaded icon rightmost. Example: three
            // icons with spacing 0.5 get offsets -0.5, 0 and 0.5 for indices 0, 1 and 2.
            float offset = magicButtonSize * (magicsInStack - 1) * 0.5f;

            for (int i = magicsInStack - 1; i >= 0; i--)
            {
                WorldPosition thisPos = pos;
                thisPos.X += offset;

                GUIButton button = imageStack[i];

                Vector3 worldCastPos = thisPos.ToForeground();
                worldCastPos.z = button.transform.position.z;
                button.transform.position = worldCastPos;
                
                offset -= magicButtonSize;
            }
        }

        if (currentInfoObject != null)
        {
            Vector3 pos = wizard.Position;
            pos += _magicInfoOffset;
            pos.z = 1.25f;

            currentInfoObject.transform.position = pos;
        }
    }

    /// <summary>
    /// Makes the wizard invincible and non-colliding and clears a pending death timer. Element
    /// buttons are hidden only for a cutscene. StopScriptedMovement always shows them again.
    /// </summary>
    public void StartScriptedMovement(bool withCutscene = true, bool disableStatuses = true)
    {
        scriptedMovement = true;
        wizard.KillableBase.Invincible = true;
        wizard.CollisionEnabled = false;
        wizard.StartScriptedMovement(disableStatuses);
        deathTimer = null;

        if (Services.HudGui.UseItemGui.IsOpen)
        {
            Services.HudGui.UseItemGui.Close();
        }

        if (withCutscene)
        {
            Services.MagicButtons.Visible = false;
        }
    }

    public void StopScriptedMovement()
    {
        scriptedMovement = false;
        wizard.KillableBase.Invincible = false;
        wizard.CollisionEnabled = true;
        wizard.StopScriptedMovement();
        Services.MagicButtons.Visible = true;
    }

    public bool InScriptedMovement { get { return scriptedMovement; } }

    /// <summary>
    /// Read-only view of the current list; the next KillMagicStack replaces that list, so the view
    /// does not follow later loads.
    /// </summary>
    public IList<Element> CurrentStack { get { return magicStack.AsReadOnly(); } }

    /// <summary>
    /// Null while no death countdown runs.
    /// </summary>
    Timer deathTimer;

    bool isReloading = false;
    bool preventReload = false;

    /// <summary>
    /// Message layout: a byte count of connected users plus one, then for each of slots 0 to 3
    /// holding a wizard, a byte index, a float of X divided by LevelLength (X 25 of length 100
    /// gives 0.25) and a dead byte of 1 or 0. The local slot falls back to GetLocalWizard.
    /// </summary>
    void MultiWaitRequest(string data, NetworkMessageInfo info)
    {
        using (MemoryStream stream = new MemoryStream())
        using (BinaryWriter b = new BinaryWriter(stream))
        {
            int count = Services.NetworkManager.ConnectedUserCount + 1;
            b.Write((Byte)count);

            for (int i = 0; i < 4; ++i)
            {
                IWizard wizard = Services.GetWizard(i);
                if (wizard == null && i == Services.LocalWizardIndex)
                {
                    wizard = Services.GetLocalWizard();
                }

                if (wizard != null)
                {
                    Byte wizIndex = (Byte)i;
                    float progress = wizard.Position.X / Services.LevelManager.LevelData.LevelLength;
                    b.Write(wizIndex);
                    b.Write(progress);

                    Byte dead = 0;
                    if (wizard.IsDead)
                    {
                        dead = 1;
                    }
                    b.Write(dead);
                }
            }

            Services.NetworkManager.SendDataEvent("multiWaitStatus", stream.ToArray());
        }
    }
}
