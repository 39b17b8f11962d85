/*
 * A modal confirmation box. Activate shows it and pushes Deactivate as the back action, so back
 * acts as cancel. OK closes the box before invoking the optional OnClick callback, and cancel only
 * closes it.
 */
using UnityEngine;

public class ConfirmBoxGui : MonoBehaviour
{
    // callback for when the confirmation button is clicked
    public delegate void OnClickFunc();
    public OnClickFunc OnClick { private get; set; }

    #region PUBLIC INTERFACE

    #region INITIALIZATION

    protected void OnDestroy()
    {
        // Pops the back action so a destroyed box doesn't stay registered as the handler for back.
        Services.PopBackAction(Deactivate);
    }

    #endregion


    #region EVENT HANDLERS
    protected void GUI_ClickOk()
    {
        Deactivate();
        if (OnClick != null)
        {
            OnClick();
        }
    }

    protected void GUI_ClickCancel()
    {
        Deactivate();
    }
    #endregion

    public void Activate()
    {
        NGUITools.SetActive(gameObject, true);
        // a confirm box should always belong to the pushed back action
        Services.PushBackAction(Deactivate);
    }

    public void Deactivate()
    {
        NGUITools.SetActive(gameObject, false);
        Services.PopBackAction(Deactivate);
    }
    #endregion

    #region INTERNAL FUNCTIONALITY
    #endregion

    #region HELPER PROPERTIES
    #endregion
}
