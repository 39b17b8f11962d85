/*
 * Places a fan of mines in front of the caster on the server or in single player, and wires each
 * mine to fire an explosion spell. The target position sets the fan's direction, CastDist its
 * distance and SpreadAngle its width, with vertical components halved. When a mine explodes,
 * DoExplode runs the explosion and effect locally and, on a network, sends the position and
 * elements as a raw event. ReceiveRawEvent on other peers unpacks that event and replays the
 * explosion without a caster. SpellInfo holds the serialized settings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MineSpell : IMagic
{
    private SpellInfo spellInfo;
    private ExplosionSpell explosionSpell;

    public MineSpell(IMagicInfo magicInfo, SpellInfo info) : base(magicInfo)
    {
        spellInfo = info;
        this.explosionSpell = (ExplosionSpell)Services.LogicData.Magics.GetMagicForInfo(this.spellInfo.Explosion);
    }

    /// <summary>
    /// Expects two floats (X, Y), 8 bytes in total, followed by serialized elements, which is the
    /// layout DoExplode writes. Null or shorter input is ignored, and the explosion is replayed
    /// with no caster.
    /// </summary>
    public override void ReceiveRawEvent(byte[] data)
    {
        byte[] b = data;
        int bufferSize = 2;
        float[] vals = new float[bufferSize];
        if (b == null || b.Length < 4 * vals.Length)
        {
            return;
        }
        byte[] sendData = new byte[b.Length - 4 * vals.Length];
        System.Buffer.BlockCopy(b, 0, vals, 0, 4 * vals.Length);
        System.Buffer.BlockCopy(b, 4 * vals.Length, sendData, 0, sendData.Length);
        WorldPosition pos = new WorldPosition(vals[0], vals[1]);
        explosionSpell.DoInvoke(null, (Vector3)pos, Services.LogicData.Elements.DeserializeElementList(sendData), true, 0);
    }

    /// <summary>
    /// A Unity GameObject compares equal to null once destroyed; in that case the caster is dropped
    /// and the explosion is unattributed.
    /// </summary>
    private void DoExplode(GameObject owner, IEntity caster, MagicMine mine, ExplosionSpell explosion, List<Element> elements, float damageMod)
    {
        if (owner == null)
        {
            caster = null;
        }
        explosion.ScaledInvoke(caster, (Vector3)mine.Position, elements, 1f, damageMod);
        BaseQuickEffect effect = Services.PrefabManager.MineExplosion;
        if (effect != null)
        {
            Services.Factory.CreateQuickEffect(effect, (Vector3)mine.Position, 1f, null);
        }
        if (Services.NetworkManager.NetworkInUse)
        {
            byte[] elementData = Services.LogicData.Elements.SerializeElementList(elements);
            // The packing must stay byte-compatible with ReceiveRawEvent: first the position
            // floats, then the element data.
            int bufferSize = 2;
            float[] vals = new float[bufferSize];
            vals[0] = mine.Position.X;
            vals[1] = mine.Position.Y;
            byte[] sendData = new byte[elementData.Length + 4 * vals.Length];
            System.Buffer.BlockCopy(vals, 0, sendData, 0, 4 * vals.Length);
            System.Buffer.BlockCopy(elementData, 0, sendData, 4 * vals.Length, elementData.Length);

            SendRawEvent(sendData);
        }
    }

    #region Required functions
    public override bool CanSwitchElements
    {
        get { return false; }
    }

    public override InfoObject NameInfo
    {
        get
        {
            return null;
        }
    }

    /// <summary>
    /// Dereferences the caster, so it must not be null. Mines are created only on the server or in
    /// single player, while the cast sound plays on every peer that invokes this.
    /// </summary>
    public override IMagic.InvokationData DoInvoke(IEntity caster, UnityEngine.Vector3 position, List<Element> elements, bool network, int magicId)
    {
        ILogicModifier modifier = caster.LogicModifier;
        if (caster.Caster != null)
        {
            caster.Caster.QuickCast(this.spellInfo.CastMode);
        }
        Vector3 projectPos = (Vector3)caster.Position;
        if (Services.NetworkManager.IsServerOrSingle)
        {
            Vector3 dir = position - (Vector3)caster.Position;
            dir.z = 0f;
            // Scales the flat direction to length CastDist.
            dir *= this.spellInfo.CastDist / dir.magnitude;
            // Perpendicular to dir in the XY plane, used as the sine axis for the fan.
            Vector3 f = new Vector3(dir.y, -dir.x, 0f);
            // Halving y on both axes squashes the fan to half height.
            dir.y *= 0.5f;
            f.y *= 0.5f;
            float spreadAngle = Mathf.Deg2Rad * this.spellInfo.SpreadAngle;
            // Step between mines so their angles run from minus half the spread to plus half. With
            // 4 mines and 75°, the step is 1/3 and the angles are -37.5°, -12.5°, 12.5° and 37.5°.
            float mineAngleOff = 1f / (this.spellInfo.NumMines - 1);
            for (int i = 0; i < this.spellInfo.NumMines; i++)
            {
                float mineAngle = (mineAngleOff * i - 0.5f) * spreadAngle;
                // Rotates the CastDist offset by mineAngle around the caster in the squashed
                // plane.
                Vector3 mineDir = projectPos + dir * Mathf.Cos(mineAngle) + f * Mathf.Sin(mineAngle);
                // MakeMine may return null, in which case that mine gets no explode callback.
                MagicMine newMine = MagicMine.MakeMine(this.spellInfo.MineObject, mineDir, this.spellInfo.TriggerRadius, caster.NetworkEntity);
                if (newMine != null)
                {
                    // The damage modifier, owner object and elements are captured at cast time for
                    // use when the mine later explodes.
                    float damageMod = (float)modifier.MagicModifier(this.SpawnerObject, MagicModifierType.Damage, elements);
                    GameObject ownerObj = caster.GameObject;
                    MagicMine.ExplodeFunc mineFunc = delegate (MagicMine mine)
                    {
                        this.DoExplode(ownerObj, caster, mine, this.explosionSpell, elements, damageMod);
                    };
                    newMine.OnExplode = mineFunc;
                }
            }
        }
        if (this.spellInfo.CastSound != null)
        {
            Services.SoundManager.PlayPositionedSound(this.spellInfo.CastSound, projectPos);
        }
        // With ContinueMode None and DoUpdate returning false, nothing runs after the cast itself.
        return new IMagic.InvokationData()
        {
            network = network,
            mode = MagicContinueMode.None
        };
    }

    public override bool DoUpdate(IEntity caster, UnityEngine.Vector3 position, IMagic.InvokationData data)
    {
        return false;
    }

    public override void DoStop(IEntity caster, IMagic.InvokationData data)
    {
    }

    public override void DoCancel(IEntity caster, IMagic.InvokationData data)
    {
    }
    #endregion

    [Serializable]
    public class SpellInfo
    {
        [SerializeField]
        private ExplosionSpellInfo _explosion;
        public ExplosionSpellInfo Explosion
        {
            get
            {
                return _explosion;
            }
        }

        [SerializeField]
        private MagicMine _mineObject;
        public MagicMine MineObject
        {
            get
            {
                return _mineObject;
            }
        }

        /// <summary>
        /// Count of mines in the fan.
        /// </summary>
        [SerializeField]
        private int _numMines = 4;
        public int NumMines
        {
            get
            {
                return _numMines;
            }
        }

        [SerializeField]
        private float _triggerRadius = 1f;
        public float TriggerRadius
        {
            get
            {
                return _triggerRadius;
            }
        }

        /// <summary>
        /// Total fan width in degrees, converted to radians in DoInvoke.
        /// </summary>
        [SerializeField]
        private float _spreadAngle = 75f;
        public float SpreadAngle
        {
            get
            {
                return _spreadAngle;
            }
        }

        /// <summary>
        /// Distance from the caster to each mine.
        /// </summary>
        [SerializeField]
        private float _castDist = 1.5f;
        public float CastDist
        {
            get
            {
                return _castDist;
            }
        }

        /// <summary>
        /// Passed to the caster's QuickCast.
        /// </summary>
        [SerializeField]
        private int _castMode;
        public int CastMode
        {
            get
            {
                return _castMode;
            }
        }

        [SerializeField]
        private SoundClip _castSound;
        public SoundClip CastSound
        {
            get
            {
                return _castSound;
            }
        }
    }
}
