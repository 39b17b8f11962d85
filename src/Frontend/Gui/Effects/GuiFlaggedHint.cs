/*
 * Shows a one-time hint message tied to a profile flag, and can flash some widgets after the
 * message closes. Awake removes the component at once if the flag is already set; otherwise it
 * records the starting colours of the widgets to flash. The message appears at Start or on click,
 * depending on _activateMode, and the flag is set when it does. With widgets to flash, the
 * message's completion callback enables FixedUpdate, which blends them from _flashColor back to
 * their own colours and then removes the component. Otherwise the component is removed right after
 * the message is shown.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("iMagicka/GUI/Flagged hint message")]
public class GuiFlaggedHint : MonoBehaviour
{
    public enum ActivationMode {
        OnActivate,
        OnClick,
    }

    [SerializeField]
    private ProfileBoolData.GuiVisitationFlag _flag;
    [SerializeField]
    private ActivationMode _activateMode = ActivationMode.OnClick;
    [SerializeField]
    private string _hintMsg;
    [SerializeField]
    private HintMessageGui _msgGui;
    [SerializeField]
    private UIWidget[] _widgetsToFlash;
    [SerializeField]
    private Color _flashColor = Color.white;
    [SerializeField]
    private float _flashTime = 0.5f;
    [SerializeField]
    private AnimationCurve _flashCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
    
    /// <summary>
    /// One message GUI instance is shared per prefab across all hints; an entry whose instance has
    /// been destroyed compares equal to null and is replaced by a fresh attachment.
    /// </summary>
    private static Dictionary<HintMessageGui, HintMessageGui> spawnedMsgGuis = new Dictionary<HintMessageGui, HintMessageGui>();
    private static HintMessageGui GetMessageGui(HintMessageGui prefab)
    {
        HintMessageGui msgGui;
        if (spawnedMsgGuis.TryGetValue(prefab, out msgGui) && msgGui != null) {
            return msgGui;
        }
        
        msgGui = Services.GuiRoot.AttachPrefab(prefab, GUIRoot.Anchor.Center);
        spawnedMsgGuis[prefab] = msgGui;
        return msgGui;
    }

    private ProfileBoolData profileData;
    private Color[] startColors;
    
    private float flashTimer;
    private bool doFlash;

	private void Awake()
	{
        profileData = Services.LocalProfile.GetAdditionalData();
	    if (profileData.GetGuiVisitationFlag(_flag)) {
	        GameObject.Destroy(this);
	        return;
	    }

	    if (_widgetsToFlash != null && _widgetsToFlash.Length > 0) {
			startColors = new Color[_widgetsToFlash.Length];
			for (int i = 0; i < _widgetsToFlash.Length; i++) {
                startColors[i] = _widgetsToFlash[i].color;
			}
        }
        // Flashing happens only if at least one widget colour was recorded.
        doFlash = startColors != null && startColors.Length > 0;
	}

    private void Start()
    {
        // Disabled so FixedUpdate does not run until MessageDone re-enables it.
        enabled = false;
        if (_activateMode == ActivationMode.OnActivate) {
            ShowMessage();
        }
    }

    private void OnClick()
    {
        if (_activateMode == ActivationMode.OnClick) {
            ShowMessage();
        }
    }

    private void ShowMessage()
    {
        // The flag is stored before the message shows, so the next Awake with this profile
        // destroys the component.
        profileData.SetGuiVisitationFlag(_flag, true);

        HintMessageGui msgGui = GetMessageGui(_msgGui);
        
        if (doFlash) {
            msgGui.Activate(_hintMsg, MessageDone);
        } else {
			msgGui.Activate(_hintMsg, null);
			GameObject.Destroy(this);
			return;
        }
    }

    private void MessageDone()
    {
        flashTimer = _flashTime;
        enabled = true;
    }

    private void ResetColors()
    {
        if (startColors != null)
        {
            for (int i = 0; i < startColors.Length; i++) {
                _widgetsToFlash[i].color = startColors[i];
            }
            startColors = null;
        }
    }

    private void FixedUpdate()
    {
        flashTimer -= Time.deltaTime;
        // With the default curve EaseInOut(0,1,1,0), f starts near 1, so the widgets show pure
        // _flashColor, and it eases to 0, leaving their start colours when flashTimer runs out.
        float f = _flashCurve.Evaluate(1 - Mathf.Max(0, flashTimer / _flashTime));

        float oF = 1 - f;
        Color nC = _flashColor * f;
		for (int i = 0; i < startColors.Length; i++) {
			_widgetsToFlash[i].color = startColors[i] * oF + nC;
		}

        if (flashTimer <= 0) {
            ResetColors();
            enabled = false;
            GameObject.Destroy(this);
            return;
        }
    }
}
