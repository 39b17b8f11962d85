using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RagdollLimbData
{
    [SerializeField]
    private string _boneName = string.Empty;

    [SerializeField]
    private string _parentBone = string.Empty;

    [SerializeField]
    private List<string> _children;

    [SerializeField]
    private Vector2 _colliderOffset;

    [SerializeField]
    private Vector2 _hingeOffset;

    [SerializeField]
    private bool _canBeGrabbed;

    [SerializeField]
    private bool _collidesWithGround = true;

    [SerializeField]
    private bool _useLimits;

    [SerializeField]
    private JointLimits _limits;

    [SerializeField]
    private bool _useSpring;

    [SerializeField]
    private JointSpring _spring;

    [SerializeField]
    private float _radius = 1.0f;

    [SerializeField]
    private float _mass = 1.0f;

    public string BoneName
    {
        get { return _boneName; }
    }

    public string ParentBone
    {
        get { return _parentBone; }
    }

    public int ChildrenCount
    {
        get { return _children.Count; }
    }

    public IList<string> Children
    {
        get { return _children.AsReadOnly(); }
    }

    public bool CanBeGrabbed
    {
        get { return _canBeGrabbed; }
    }

    public bool CollidesWithGround
    {
        get { return _collidesWithGround; }
    }

    public float Radius
    {
        get { return _radius; }
    }

    public float Mass
    {
        get { return _mass; }
    }

    public Vector2 ColliderOffset
    {
        get { return _colliderOffset; }
    }

    public Vector2 HingeOffset
    {
        get { return _hingeOffset; }
    }

    public bool UseLimits
    {
        get { return _useLimits; }
    }

    public JointLimits Limits
    {
        get { return _limits; }
    }

    public bool UseSpring
    {
        get { return _useSpring; }
    }

    public JointSpring Spring
    {
        get { return _spring; }
    }

#if UNITY_EDITOR
    public void Reinitialize()
    {
        _limits = new JointLimits();
        _spring = new JointSpring();
    }
#endif

    public RagdollLimbData()
    {
        _limits = new JointLimits();
        _spring = new JointSpring();
    }
}
