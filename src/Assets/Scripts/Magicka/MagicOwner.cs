using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a manager for magics: makes each magic once from its info and keeps the element
/// combinations that cast them.
/// </summary>
[Serializable]
public class MagicOwner
{
    /// <summary>
    /// A list of elements and the magic they cast.
    /// </summary>
    public class Combo
    {
        private List<Element> components;
        private IMagic result;

        public Combo(List<Element> components, IMagic result)
        {
            this.components = components;
            this.result = result;
        }

        public List<Element> Components
        {
            get { return components; }
        }

        public IMagic Result
        {
            get { return result; }
        }
    }

    [SerializeField]
    private PlayerSpellsData _spellsData;

    [SerializeField]
    private WizardSpellData _wizardSpellData;

    [SerializeField]
    private SelfCastSpellInfo _selfCastSpell;

    /// <summary>
    /// Spells cast by the elements they need, first match first.
    /// </summary>
    [SerializeField]
    private ISpellInfo[] _spellArchetypes;

    /// <summary>
    /// Spells cast while elements are held, first match first.
    /// </summary>
    [SerializeField]
    private ISpellInfo[] _quickArchetypes;

    /// <summary>
    /// Magicks that can be cast before they are unlocked; the first cast unlocks them.
    /// </summary>
    [SerializeField]
    private ItemIdMagic[] _startingMagics;

    private Dictionary<IMagicInfo, IMagic> magics;
    private Dictionary<ItemIdMagic, Combo> combos;
    private List<Combo> spellArchetypes;
    private List<Combo> quickArchetypes;
    private IMagic grabSpell;

    public MagicOwner()
    {
    }

    /// <summary>
    /// Makes every magic known to the game.
    /// </summary>
    public void PrepareMagics()
    {
        GetMagicForInfo(_selfCastSpell);
        GetSpellArchetypes();
        GetQuickArchetypes();
        foreach (ItemIdMagic magic in GetStartingMagics())
        {
            ComboForMagic(magic);
        }

        StaticDatabase database = Services.StaticDatabase;
        if (database != null && database.GetMagics() != null)
        {
            foreach (IMagicInfo info in database.GetMagics())
            {
                GetMagicForInfo(info);
            }
        }
    }

    /// <summary>
    /// Sets up the magics the profile can cast.
    /// </summary>
    public void SetupMagics(IProfile profile)
    {
        PrepareMagics();
        foreach (ItemIdMagic magic in profile.GetUnlockedMagics())
        {
            ComboForMagic(magic);
        }
    }

    public IMagic GetMagicForInfo(IMagicInfo info)
    {
        if (info == null)
        {
            return null;
        }

        if (magics == null)
        {
            magics = new Dictionary<IMagicInfo, IMagic>();
        }

        IMagic magic;
        if (!magics.TryGetValue(info, out magic))
        {
            magic = info.Make();
            magics[info] = magic;
        }
        return magic;
    }

    public Combo ComboForMagic(ItemIdMagic item)
    {
        if (combos == null)
        {
            combos = new Dictionary<ItemIdMagic, Combo>();
        }

        Combo combo;
        if (!combos.TryGetValue(item, out combo))
        {
            List<Element> components = Services.LogicData.Elements.GetElementsForTypes(item.GetElements());
            combo = new Combo(components, GetMagicForInfo(item.Magic));
            combos.Add(item, combo);
        }
        return combo;
    }

    public ItemIdMagic[] GetStartingMagics()
    {
        if (_startingMagics == null)
        {
            _startingMagics = new ItemIdMagic[0];
        }
        return _startingMagics;
    }

    public List<Combo> GetSpellArchetypes()
    {
        if (spellArchetypes == null)
        {
            spellArchetypes = MakeArchetypes(_spellArchetypes);
        }
        return spellArchetypes;
    }

    public List<Combo> GetQuickArchetypes()
    {
        if (quickArchetypes == null)
        {
            quickArchetypes = MakeArchetypes(_quickArchetypes);
        }
        return quickArchetypes;
    }

    private List<Combo> MakeArchetypes(ISpellInfo[] infos)
    {
        List<Combo> result = new List<Combo>();
        if (infos == null)
        {
            return result;
        }

        ElementOwner elements = Services.LogicData.Elements;
        foreach (ISpellInfo info in infos)
        {
            IMagic magic = GetMagicForInfo(info);
            ISpellInfo.Enabler[] enablers = info.GetEnablers();
            if (enablers == null)
            {
                continue;
            }
            foreach (ISpellInfo.Enabler enabler in enablers)
            {
                result.Add(new Combo(elements.GetElementsForTypes(enabler.GetElements()), magic));
            }
        }
        return result;
    }

    public IMagic SelfCastSpell
    {
        get { return GetMagicForInfo(_selfCastSpell); }
    }

    public IMagic GrabSpell
    {
        get
        {
            if (grabSpell == null && _spellsData != null)
            {
                grabSpell = new GrabSpell(_spellsData.GrabSpell, _wizardSpellData);
            }
            return grabSpell;
        }
    }
}
