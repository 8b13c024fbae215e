/*
 * Moves the player character across the floor's NavigationMap along waypoints from PathFinder,
 * handling walking animation, facing, perspective scale and footstep sound. WalkTo plans a route
 * and queues its points. FixedUpdate then steps toward the current waypoint a fixed distance per
 * tick and pulls the next one on arrival. At the end of the queue it goes idle, fades the
 * footsteps and fires OnArrived. Scene events from Bootstrap refresh the floor on load and stop
 * movement on unload.
 */
using Assets.Scripts.Utilities;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PlayerController : Character
{
    public float Speed = 1.0f;

    public AudioSource footsteps;
    private float footstepsFade = 0.0f;

    private NavigationMap _floor;

    /// <summary>
    /// These are the waypoints still to visit. Their z equals their y, as with every position built
    /// here, so depth follows vertical position.
    /// </summary>
    private Queue<Vector3> _steps;
    /// <summary>
    /// Null means there is no movement target, and FixedUpdate then does nothing beyond fading the
    /// footsteps.
    /// </summary>
    private Vector3? _currentStep;

    private PathFinder _pathFinder = new PathFinder();

    public delegate void OnArrivedEvent();
    public event OnArrivedEvent OnArrived;

    public bool IsGoose
    {
        set
        {
            _animator.SetBool("IsGoose", value);
        }
        get
        {
            return _animator.GetBool("IsGoose");
        }
    }

    void Awake()
    {
        base.Awake();
        _steps = new Queue<Vector3>();
    }

    void OnSceneChanged()
    {
        OnLevelWasLoaded();
    }

    void OnSceneUnloading()
    {
        _currentStep = null;
        _floor = null;
        // A walk cut short by the scene change never arrives, so its footsteps fade here.
        footstepsFade = -4.0f;
    }

    // Use this for initialization
    void Start ()
    {
        base.Start();
        Bootstrap.instance.OnSceneChanged += OnSceneChanged;
        Bootstrap.instance.OnSceneUnloading += OnSceneUnloading;
        OnLevelWasLoaded();
    }

    void OnLevelWasLoaded()
    {
        var gameController = GameController.instance;
        _inkController = gameController.GetComponent<InkController>();

        var floorObj = GameObject.FindWithTag("Floor");
        if (floorObj != null)
        {
            _floor = floorObj.GetComponent<NavigationMap>();
        }
        else
        {
            Debug.Log("Cannot find object by tag 'Floor'.");
        }

        // Setting the current step to the present position makes FixedUpdate treat the player as
        // already arrived.
        _currentStep = transform.position;
        if (_inkController != null)
        {
            IsGoose = _inkController.GetVariableState("playerGoose") > 0;
        }

        AnimState = ActorAnimState.Idle;
        Facing = FaceDirection.Down;
    }

    public void Teleport(Vector2 pos, FaceDirection face)
    {
        transform.position = new Vector3(pos.x, pos.y, pos.y);
        UpdateScale();
        Facing = face;
    }

    public void UpdateScale()
    {
        if (_floor)
        {
            float newScale = _floor.GetPerspectiveScale(transform.position);
            transform.localScale = new Vector3(newScale, newScale, 1.0f);
        }
    }

    public void OnClick()
    {
        WalkTo(Camera.main.ScreenToWorldPoint(Input.mousePosition));
    }

    public void WalkTo(Interactable target)
    {
        WalkTo(target.WalkToPosition);
    }

    public void WalkTo(Vector3 clicked)
    {
        var targetPosition = clicked;
        var clickedCollider = _floor.GetCollidersByPoint(clicked).ToArray();
        if (clickedCollider == null || clickedCollider.Length == 0)
        {
            // Clicked at point outside than defined in navigation map. Project ray to map collider backwards and use it
            // as target point for character
            Vector2 clickedPoint = clicked;
            // First cast vertically back toward the hero, then horizontally, then straight at the hero,
            // against layer 8 only.
            Vector2 direction = new Vector2(0, transform.position.y - clicked.y);
            Vector2 horizontalDirection = new Vector2(transform.position.x - clicked.x, 0);
            const int LAYER_INVISIBLE = 1 << 8;
            var ray = Physics2D.Raycast(clickedPoint, direction, float.MaxValue, LAYER_INVISIBLE);
            if (ray.collider == null)
            {
                ray = Physics2D.Raycast(clickedPoint, horizontalDirection, float.MaxValue, LAYER_INVISIBLE);
            }
            if (ray.collider == null)
            {
                ray = Physics2D.Raycast(clickedPoint, (Vector2)transform.position - clickedPoint, float.MaxValue, LAYER_INVISIBLE);
            }
            
            // The hit point is moved 0.01 units against the surface normal, past the edge that was
            // hit, so the target lies inside that collider rather than on its border.
            Vector2 targetPt = ray.point - ray.normal * 0.01f;
            targetPosition = new Vector3(targetPt.x, targetPt.y, targetPt.y);

        }
        var path = _pathFinder.FindShortest(_floor, transform.position, targetPosition);
        _steps = new Queue<Vector3>();
        while (path.Any())
        {
            Vector2 pt = path.Dequeue();
            _steps.Enqueue(new Vector3(pt.x, pt.y, pt.y));
        }
        // The first waypoint is the player's own position for a multi-polygon route, or the target
        // itself when both points lie in one polygon.
        _currentStep = _steps.Dequeue();

        UpdateSpriteFacing(_currentStep.Value);

        footstepsFade = 0.0f;
        footsteps.volume = 1.0f;
        if (!footsteps.isPlaying)
        {
            footsteps.Play();
        }
        // Play starts a stopped clip; UnPause resumes one that an earlier fade-out paused at zero
        // volume.
        footsteps.UnPause();

        AnimState = ActorAnimState.Walk;
    }

	void FixedUpdate()
	{
	    if (footstepsFade != 0)
	    {
            // A fade of -4 per second empties full volume in a quarter second, about 13 ticks of
            // 0.02 seconds. At zero the clip pauses and fading stops.
            footsteps.volume = Mathf.Clamp01(footsteps.volume + footstepsFade * Time.fixedDeltaTime);
	        if (footsteps.volume == 0.0f)
	        {
                footsteps.Pause();
	            footstepsFade = 0.0f;
	        }
	    }

        if (!_currentStep.HasValue)
        {
            return;
        }

        if (_floor == null)
        {
            return;
        }

        Vector3 currentStep = _currentStep.Value;

        // Vector3 inequality in Unity allows a tiny tolerance, so nearly equal positions count as
        // arrived.
        if (transform.position != currentStep)
        {
            if (AnimState != ActorAnimState.Walk)
            {
                AnimState = ActorAnimState.Walk;
            }

            var direction = currentStep - transform.position;

            // Speed is a distance per physics tick, not per second. When the gap left after a step
            // is at most Speed, the player snaps onto the waypoint. With Speed 1 and 2.5 to go,
            // 1.5 is left after the first tick and the second tick snaps. A gap of 0.4 overshoots
            // to 0.6 and is also snapped.
            var newPosition = transform.position + direction.normalized * Speed;
            if ((currentStep - newPosition).magnitude <= Speed)
            {
                newPosition = currentStep;
            }
            transform.position = newPosition;

            var newScale = _floor.GetPerspectiveScale(transform.position);
            transform.localScale = new Vector3(newScale, newScale, 1.0f);
        }
        else if (_steps.Count > 0)
        {
            _currentStep = _steps.Dequeue();
            UpdateSpriteFacing(_currentStep.Value);
        }
        else
        {
            if (AnimState == ActorAnimState.Walk)
            {
                AnimState = ActorAnimState.Idle;
            }

            footstepsFade = -4.0f;

            // The step is cleared before the call and the subscribers are dropped after it, so
            // each subscription is called once. Without a subscriber the step stays set, and this
            // branch repeats every tick.
            if (OnArrived != null)
            {
                _currentStep = null;
                OnArrived();
                OnArrived = null;
            }
        }
    }

    public void UpdateSpriteFacing(Vector2 targetPosition)
    {
        Vector2 direction = targetPosition - (Vector2)transform.position;
        // Vector3.Angle gives an unsigned 0 to 180 degrees from the right, so up and down are told
        // apart by the sign of y. For example, direction (1, 2) is about 63 degrees and faces Up.
        float angle = Vector3.Angle(Vector3.right, direction);
        if (angle < 45)
        {
            Facing = FaceDirection.Right;
        }
        else if (angle < 135)
        {
            Facing = direction.y > 0 
                ? FaceDirection.Up 
                : FaceDirection.Down;
        }
        else
        {
            Facing = FaceDirection.Left;
        }
    }

    public void Stop()
    {
        // Queued waypoints are kept until the next WalkTo replaces them; with no current step,
        // FixedUpdate stops moving the player.
        _currentStep = null;
    }
}
