/*
 * Keeps a UI element on screen over a world GameObject, in edit mode too. Setting parent picks the
 * camera that renders the target. GetScreenPosition converts the target's position through that
 * camera into canvas units, and Update writes it, plus offset, to anchoredPosition.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ParentToGameObject : MonoBehaviour {

    [SerializeField]
    private GameObject _parent = null;

    public GameObject parent {
        get {
            return _parent;
        }
        set {
            _parent = value;
            Canvas parentCanvas = _parent.GetComponentInParent<Canvas>();
            // The camera is the canvas's world camera if the target sits under a canvas, else a
            // camera above the target, else the main camera.
            if (parentCanvas)
            {
                _parentCamera = parentCanvas.worldCamera;
            }
            else
            {
                _parentCamera = _parent.GetComponentInParent<Camera>();
                if (_parentCamera == null)
                {
                    _parentCamera = Camera.main;
                }
            }
        }
    }

    public Vector2 offset;

    private RectTransform _rectTransform;

    private Camera _parentCamera;

    private RectTransform _canvasRectTransform;

    public Vector2 GetScreenPosition()
    {
        Vector2 viewportPosition = _parentCamera.WorldToViewportPoint(parent.transform.position);
        // Shifting viewport coordinates by 0.5 puts the canvas centre at zero, so scaling by the
        // canvas size gives positions from minus half to plus half its width and height.
        viewportPosition -= new Vector2(0.5f, 0.5f);

        var proportionalPosition = viewportPosition;
        proportionalPosition.Scale(_canvasRectTransform.sizeDelta);

        // Clamping keeps the whole element inside the canvas. With a canvas 800 wide and an
        // element 200 wide, x is held within -300 to 300, so a target at viewport x 1.0, which
        // maps to 400, is drawn at 300.
        var pivotAlignedPosition = new Vector2(
            Mathf.Clamp(proportionalPosition.x, (-_canvasRectTransform.sizeDelta.x + _rectTransform.rect.width) / 2.0f, (_canvasRectTransform.sizeDelta.x - _rectTransform.rect.width) / 2.0f),
            Mathf.Clamp(proportionalPosition.y, (-_canvasRectTransform.sizeDelta.y + _rectTransform.rect.height) / 2.0f, (_canvasRectTransform.sizeDelta.y - _rectTransform.rect.height) / 2.0f)
            );

        return pivotAlignedPosition;
    }

    // Use this for initialization
    void Awake () {
        Canvas parentCanvas = GetComponentInParent<Canvas>();
        _canvasRectTransform = parentCanvas.GetComponent<RectTransform>();
        _rectTransform = GetComponent<RectTransform>();
        // A target set in the scene skips the setter, so its camera is picked here.
        if (_parent)
        {
            parent = _parent;
        }
	}
	
	// Update is called once per frame
	void Update ()
    {
        if (!parent)
        {
            return;
        }
        var rt = GetComponent<RectTransform>();
        rt.anchoredPosition = GetScreenPosition() + offset;
    }
}
