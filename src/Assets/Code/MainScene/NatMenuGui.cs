/*
 * Window that shows the tavern's NAT health as a coloured status line, with logout and help-link
 * buttons. Activate stores the tavern, plays the window in and registers Deactivate as the back
 * action. FixedUpdate then polls the tavern on each step and rebuilds the text only when the
 * health value changes.
 */
using UnityEngine;
using System;

public class NatMenuGui : MonoBehaviour
{
    [SerializeField]
    AnimationActivator _window;

    [SerializeField]
    UILabel _labelObject;

    [SerializeField]
    string _natInfoURL;

    TavernMultiplayer tavern;
    NATHealth latestHealth;

    public bool Active
    {
        get { return _window.Visible; }
    }

    void OnDestroy()
    {
        Services.PopBackAction(Deactivate);
    }

    public void Activate(TavernMultiplayer tavern)
    {
        this.tavern = tavern;

        _window.PlayIn();

        latestHealth = tavern.GetNATHealth();
        UpdateNatHealthText();
        Services.PushBackAction(Deactivate);
    }

    void FixedUpdate()
    {
        if (latestHealth != tavern.GetNATHealth())
        {
            latestHealth = tavern.GetNATHealth();
            UpdateNatHealthText();
        }
    }

    void UpdateNatHealthText()
    {
        string toSet = Services.TextFetcher.Fetch("Tavern_Nat_StatusText");
        // The status prefix is trimmed and followed by one space, then the health word.
        toSet = toSet.Trim() + " ";

        switch (latestHealth)
        {
            case NATHealth.Unknown:
                // Each case wraps the localized word in an NGUI colour tag and resets to [FFFFFF]
                // after it. The word is fetched by the key Tavern_Nat_Health plus the enum name,
                // such as Tavern_Nat_HealthBad. A value outside these cases leaves only the
                // prefix.
                toSet += "[999999]" + Services.TextFetcher.Fetch("Tavern_Nat_Health" + latestHealth.ToString()) + "[FFFFFF]";
                break;
            case NATHealth.Bad:
                toSet += "[FF0000]" + Services.TextFetcher.Fetch("Tavern_Nat_Health" + latestHealth.ToString()) + "[FFFFFF]";
                break;
            case NATHealth.Medium:
                toSet += "[F0FF00]" + Services.TextFetcher.Fetch("Tavern_Nat_Health" + latestHealth.ToString()) + "[FFFFFF]";
                break;
            case NATHealth.Good:
                toSet += "[00FF00]" + Services.TextFetcher.Fetch("Tavern_Nat_Health" + latestHealth.ToString()) + "[FFFFFF]";
                break;
        }
        _labelObject.text = toSet;
    }

    public void Deactivate()
    {
        _window.PlayOut();
        Services.PopBackAction(Deactivate);
    }

    public void GUI_CancelClicked()
    {
        Deactivate();
    }

    public void GUI_Logout()
    {
        // Closes this window before handing logout to the tavern.
        Deactivate();
        tavern.GUI_Logout();
    }
	
	public void GUI_NatInfo()
	{
        Application.OpenURL(_natInfoURL);
	}
}
