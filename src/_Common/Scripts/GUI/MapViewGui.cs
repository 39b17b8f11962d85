/*
 * Lists unlocked maps as clickable entries in a scrollable window and raises events when one is
 * picked. SetMaps builds the entries from one prototype; Activate and Deactivate play the window
 * in and out and keep the back action in step.
 */
using System;
using UnityEngine;

public class MapViewGui : MonoBehaviour
{
  [SerializeField]
  private AnimationActivator _window;
  [SerializeField]
  private UIGrid _mapNamesTable;
  [SerializeField]
  private GameObject _mapNamePrototype;
  /// <summary>
  /// Found among the table's children in Awake; Activate resets its scroll position.
  /// </summary>
  private UIDragPanelContents panelDrag;

  public bool Active { get { return _window.Visible; } }

  public delegate void ActivateMapFunc(MapObject obj);
  public delegate void VoidFunc();

  public event ActivateMapFunc OnActivateMap;
  public event VoidFunc OnSwitchToMap;

  public void Activate()
  {
    _window.PlayIn();
    panelDrag.ResetPosition();
    _mapNamesTable.Reposition();
    Services.PushBackAction(Deactivate);
  }

  public void Deactivate()
  {
    _window.PlayOut();
    Services.PopBackAction(Deactivate);
  }

  private void Awake()
  {
    panelDrag = _mapNamesTable.GetComponentInChildren<UIDragPanelContents>();
  }

  private void OnDestroy()
  {
    Services.PopBackAction(Deactivate);
  }

  /// <summary>
  /// OnSwitchToMap is raised only when OnActivateMap has a listener.
  /// </summary>
  private void DoActivateMap(MapObject map)
  {
    if (OnActivateMap != null)
    {
      OnActivateMap(map);
      GUI_SwitchToMapClicked();
    }
  }

  private void GUI_SwitchToMapClicked()
  {
    if (OnSwitchToMap != null)
      OnSwitchToMap();
  }

  /// <summary>
  /// The prototype becomes the first unlocked map's entry and clones copy its position, parent and
  /// scale for the rest; locked episodes get none. E.g. A (locked), B, C: B fills the prototype, C
  /// is cloned, i ends at 2.
  /// </summary>
  public void SetMaps(MapObject[] maps, MapObject startMap)
  {
    NGUITools.SetActive(_mapNamePrototype, true);

    int i = 0;
    foreach (MapObject map in maps)
    {
      if (!Services.LocalProfile.IsEpisodeUnlocked(map.name))
        continue;

      GameObject go = _mapNamePrototype;

      ConfigText mapname = null;
      ConfigSprite mapsprite = null;

      if (i > 0)
      {
        go = (GameObject)Instantiate(_mapNamePrototype);
        go.transform.position = _mapNamePrototype.transform.position;
        go.transform.parent = _mapNamePrototype.transform.parent;
        go.transform.localScale = _mapNamePrototype.transform.localScale;
        mapname = go.GetComponentInChildren<ConfigText>();
        mapsprite = go.GetComponentInChildren<ConfigSprite>();
      }
      else
      {
        mapname = go.GetComponentInChildren<ConfigText>();
        mapsprite = go.GetComponentInChildren<ConfigSprite>();
      }

      mapname.String = map.name;
      mapsprite.Sprite = map.name;

      UICheckbox checkbox = go.GetComponentInChildren<UICheckbox>();
      if (checkbox != null)
      {
        checkbox.isChecked = (map == startMap);
      }

      map.Visible = false;

      // Add events to the buttons
      UIEventListener listener = UIEventListener.Add(go.gameObject);

      // Per-iteration copy, so each click handler activates its own map.
      MapObject tMap = map;
      listener.onClick = delegate (GameObject obj)
                         {
                           DoActivateMap(tMap);
                         };
      ++i;
    }

    _mapNamesTable.repositionNow = true;
    enabled = false;

    // With no unlocked map the prototype is hidden, leaving the list empty.
    NGUITools.SetActive(_mapNamePrototype, i > 0);
  }
}
