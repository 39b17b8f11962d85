/*
 * Fires OnFire when an encounter area starts or ends, optionally only for one specific area,
 * subject to child conditions and a count window. It hooks EncounterArea's static events in Start
 * and unhooks them in OnDestroy, since a static event keeps a reference to every subscribed
 * handler.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Event listeners/Encounter")]
public class EncounterListener : LevelEventListenerBase
{
    [SerializeField]
    private EncounterArea _specificEncounter;
    [SerializeField]
    private bool _fireOnStart = true;
    [SerializeField]
    private bool _fireOnEnd;
    [SerializeField]
    private int _countMin;
    [SerializeField]
    private int _countMax;

    private int fireCounter;

    public override event FireFunc OnFire;

    private void Start()
    {
        if (_fireOnStart)
            EncounterArea.OnEncounterStart += EncounterStart;
        if (_fireOnEnd)
            EncounterArea.OnEncounterEnd += EncounterEnd;
    }

    private void OnDestroy()
    {
        // Removes both handlers even if only one was added; removing a handler that was never
        // subscribed does nothing.
        EncounterArea.OnEncounterStart -= EncounterStart;
        EncounterArea.OnEncounterEnd -= EncounterEnd;
    }

    private void DoFire()
    {
        if (CanFire && OnFire != null)
        {
            fireCounter++;
            // Count window: with _countMin 2 and _countMax 3, the first match only counts, the
            // second and third fire, and reaching 3 destroys this object. A _countMax of 0 or less
            // means no upper limit.
            if (fireCounter >= _countMin && (_countMax <= 0 || fireCounter <= _countMax))
                OnFire();
            if (_countMax > 0 && fireCounter >= _countMax)
                GameObject.Destroy(gameObject);
        }
    }

    private void EncounterStart()
    {
        // A null _specificEncounter accepts any encounter; otherwise it must be the one
        // EncounterArea reports as current.
        if (_specificEncounter == null || _specificEncounter == EncounterArea.GetCurrentEncounter())
            DoFire();
    }

    private void EncounterEnd()
    {
        if (_specificEncounter == null || _specificEncounter == EncounterArea.GetCurrentEncounter())
            DoFire();
    }
}
