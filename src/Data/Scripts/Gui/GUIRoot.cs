using System;
using MagickaServerUtil.Data;
using UnityEngine;

/// <summary>
/// Controls how the GUI is presented in the scene, the size ratios etc.
/// </summary>
public class GUIRoot : MonoBehaviour
{
    /// <summary>
    /// The anchor points available in the GUI GameObject.
    /// </summary>
    public enum Anchor
    {
        /// <summary>
        /// No specific anchor.
        /// </summary>
        None = 0,
        /// <summary>
        /// Anchored to the left of the screen.
        /// </summary>
        Left,
        /// <summary>
        /// Anchored to the right of the screen.
        /// </summary>
        Right,
        /// <summary>
        /// Anchored to the top of the screen.
        /// </summary>
        Top,
        /// <summary>
        /// Anchored to the bottom of the screen.
        /// </summary>
        Bottom,
        /// <summary>
        /// Anchored to the center of the screen.
        /// </summary>
        Center,

        /// <summary>
        /// Anchored to the top left of the screen.
        /// </summary>
        TopLeft,
        /// <summary>
        /// Anchored to the top right of the screen.
        /// </summary>
        TopRight,
        /// <summary>
        /// Anchored to the bottom left of the screen.
        /// </summary>
        BottomLeft,
        /// <summary>
        /// Anchored to the bottom right of the screen.
        /// </summary>
        BottomRight,
    }

    [Serializable]
    public class AtlasReplace
    {
        [Serializable]
        public class Atlas
        {
            [SerializeField]
            private UIAtlas _refAtlas;

            [SerializeField]
            private UIAtlas _replaceAtlas;

            public void Apply()
            {
                _refAtlas.replacement = _replaceAtlas;
            }
        }

        [Serializable]
        public class Font
        {
            [SerializeField]
            private UIFont _refFont;

            [SerializeField]
            private UIFont _realFont;

            public void Apply()
            {
                _refFont.replacement = _realFont;
            }
        }

        [SerializeField]
        private Language _language;

        [SerializeField]
        private Atlas[] _atlases;

        [SerializeField]
        private Font[] _fonts;

        /// <summary>
        /// Gets the language for what this AtlasReplacer is for.
        /// </summary>
        public Language Lang { get { return _language; } }

        /// <summary>
        /// Initializes (atlas) replacement(s).
        /// </summary>
        public void Apply()
        {
            if (_atlases != null)
            {
                foreach (var atlas in _atlases)
                {
                    atlas.Apply();
                }
            }

            if (_fonts != null)
            {
                foreach (var font in _fonts)
                {
                    font.Apply();
                }
            }
        }
    }

    /// <summary>
    /// The Gui Camera that controls what is rendered as GUI.
    /// </summary>
    [SerializeField]
    private Camera _guiCamera;

    /// <summary>
    /// The root panel GameObject, all GUI are descendants of this.
    /// </summary>
    [SerializeField]
    private UIPanel _rootPanel;

    /// <summary>
    /// The left edge of the screen.
    /// </summary>
    [SerializeField]
    private UIAnchor _leftAnchor;
    /// <summary>
    /// The right edge of the screen.
    /// </summary>
    [SerializeField]
    private UIAnchor _rightAnchor;
    /// <summary>
    /// The top of the screen.
    /// </summary>
    [SerializeField]
    private UIAnchor _topAnchor;
    /// <summary>
    /// The bottom of the screen.
    /// </summary>
    [SerializeField]
    private UIAnchor _bottomAnchor;
    /// <summary>
    /// The center of the screen.
    /// </summary>
    [SerializeField]
    private UIAnchor _centerAnchor;
    
    /// <summary>
    /// The top left corner of the screen.
    /// </summary>
    [SerializeField]
    private UIAnchor _topLeftAnchor;
    /// <summary>
    /// The top right corner of the screen.
    /// </summary>
    [SerializeField]
    private UIAnchor _topRightAnchor;
    /// <summary>
    /// The bottom left corner of the screen.
    /// </summary>
    [SerializeField]
    private UIAnchor _bottomLeftAnchor;
    /// <summary>
    /// The bottom right corner of the screen.
    /// </summary>
    [SerializeField]
    private UIAnchor _bottomRightAnchor;

    [SerializeField]
    private AtlasReplace[] _guiAtlasReplacements;
    [SerializeField]
    private AtlasReplace _guiBaseAtlasReplace;

    [SerializeField]
    private Rect _levelIconBounds = new Rect();
    
    /// <summary>
    /// Invoked when the GameObject is created.
    /// </summary>
    private void Awake()
    {
        var lang = Services.GameSettings.Language;

        bool replaced = false;
        if (_guiAtlasReplacements != null)
        {
            foreach (var replacer in _guiAtlasReplacements)
            {
                if (replacer.Lang == lang)
                {
                    replacer.Apply();
                    replaced = true;
                    break;
                }
            }
        }

        if (!replaced)
        {
            _guiBaseAtlasReplace.Apply();
        }
    }

    /// <summary>
    /// Gets or sets the orthographic size of the _guiCamera. Allso resizes the root panel to keep the correct size ratio.
    /// </summary>
    public float OrthographicSize
    {
        get { return _guiCamera.orthographicSize; }
        set
        {
            _guiCamera.orthographicSize = value;
            var pos = _rootPanel.transform.localPosition;
            pos.y = value;
            _rootPanel.transform.localPosition = pos;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this object is enabled.
    /// If set to false all descendants will also be hidden.
    /// </summary>
    /// <value>
    /// visible true if enabled; otherwise, false.
    /// </value>
    public bool Visible
    {
        get { return _guiCamera.enabled; }
        set { _guiCamera.enabled = value; }
    }

    /// <summary>
    /// Gets the <see cref="Rect" /> where the level icons are located.
    /// </summary>
    public Rect LevelIconBounds
    {
        get { return _levelIconBounds; }
    }
    /// <summary>
    /// Gets the GuiCamera for this gui.
    /// </summary>
    public Camera GuiCamera
    {
        get { return _guiCamera; }
    }

    /// <summary>
    /// Gets the transform for the specified <see cref="Anchor"/> on GUIRoot.
    /// </summary>
    /// <param name="anchor">The anchor transform to find.</param>
    /// <returns>Returns the <see cref="Transform"/> for the specified <paramref name="anchor"/>.</returns>
    public Transform TransformForAnchor(GUIRoot.Anchor anchor)
    {
        switch (anchor)
        {
            case GUIRoot.Anchor.Left:
                return _leftAnchor.transform;
            case GUIRoot.Anchor.Right:
                return _rightAnchor.transform;
            case GUIRoot.Anchor.Top:
                return _topAnchor.transform;
            case GUIRoot.Anchor.Bottom:
                return _bottomAnchor.transform;
            case GUIRoot.Anchor.Center:
                return _centerAnchor.transform;

            case GUIRoot.Anchor.TopLeft:
                return _topLeftAnchor.transform;
            case GUIRoot.Anchor.TopRight:
                return _topRightAnchor.transform;
            case GUIRoot.Anchor.BottomLeft:
                return _bottomLeftAnchor.transform;
            case GUIRoot.Anchor.BottomRight:
                return _bottomRightAnchor.transform;

            default:
                return _rootPanel.transform;
        }
    }

    /// <summary>
    /// Attaches an controller GameObject prefab to this instance.
    /// </summary>
    /// <typeparam name="T">The type of component to add. Must derive from <see cref="Component"/>.</typeparam>
    /// <param name="prefab">The prefab to add.</param>
    /// <param name="anchor">The anchor to set this GameObject to.</param>
    /// <returns>Returns a newly created prefab.</returns>
    public T AttachPrefab<T>(T prefab, GUIRoot.Anchor anchor = GUIRoot.Anchor.Center)
        where T : Component
    {
        var widget = (T)UnityEngine.Object.Instantiate(prefab);

        widget.transform.parent = TransformForAnchor(anchor);
        widget.transform.localPosition = prefab.transform.position;
        widget.transform.localScale = prefab.transform.localScale;

        return widget;
    }
    /// <summary>
    /// Attaches an controller from an existing GameObject to this instance.
    /// </summary>
    /// <param name="widget">The widget component to attach.</param>
    /// <param name="anchor">The anchor to set this GameObject to.</param>
    public void Attach(Component widget, GUIRoot.Anchor anchor = GUIRoot.Anchor.Center)
    {
        Attach(widget.transform, anchor);
    }

    /// <summary>
    /// Attaches an controller from an existing GameObject to this instance.
    /// </summary>
    /// <param name="widgetTransform">The widget component to attach.</param>
    /// <param name="anchor">The anchor to set this GameObject to.</param>
    public void Attach(Transform widgetTransform, GUIRoot.Anchor anchor = GUIRoot.Anchor.Center)
    {
        var pos = widgetTransform.localPosition;
        var scale = widgetTransform.localScale;

        widgetTransform.parent = TransformForAnchor(anchor);
        widgetTransform.localScale = scale;
        widgetTransform.localPosition = pos;
    }

    /// <summary>
    /// De-paths the specified GameObject from GUIRoot.
    /// </summary>
    /// <param name="widget">The widget to de-path.</param>
    public void Detach(Component widget)
    {
        Detach(widget.transform);
    }

    /// <summary>
    /// De-paths the specified GameObject from GUIRoot.
    /// </summary>
    /// <param name="widgetTransform">The widget to de-path.</param>
    public void Detach(Transform widgetTransform)
    {
        widgetTransform.parent = null;
    }

    /// <summary>
    /// Hides the 3D scene and shows just a plain black GUI.
    /// </summary>
    public void HideScene()
    {
        _guiCamera.clearFlags = CameraClearFlags.SolidColor;
        _guiCamera.backgroundColor = Color.black;
    }

    /// <summary>
    /// Shows the 3D scene.
    /// </summary>
    public void ShowScene()
    {
        _guiCamera.clearFlags = CameraClearFlags.Depth;
    }
}
