/*
 * Holds the walkable floor as polygons and answers which of them contain a point. After
 * deserialization the serialized Polygons list is copied into NavPolygon objects. Awake then gives
 * each one a trigger PolygonCollider2D on this object and links touching polygons as neighbours,
 * the links PathFinder walks. GetPerspectiveScale separately reads a height-map texture to size
 * characters by where they stand.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class NavigationMap : MonoBehaviour, ISerializationCallbackReceiver
{

    public Texture2D HeightMap;

    public GameObject BackgroundObject;

    private List<NavPolygon> _polygons = new List<NavPolygon>();

    private PolygonCollider2D[] _colliders = new PolygonCollider2D[0];

    public List<SerializableNavPolygon> Polygons = new List<SerializableNavPolygon>();

    // Use this for initialization
    void Awake()
    {
        InitColliders();
    }

    public void ClearColliders()
    {
        // Destroy is deferred to the end of the frame, so the removed colliders still exist until
        // then.
        List<PolygonCollider2D> colliders = gameObject.GetComponents<PolygonCollider2D>().ToList();
        while (colliders.Any())
        {
            PolygonCollider2D c = colliders.First();
            colliders.Remove(c);
            Destroy(c);
        }
    }

    public void InitColliders()
    {
        ClearColliders();

        List<PolygonCollider2D> colliders = new List<PolygonCollider2D>();
        // Look for neighbours and init colliders from paths.
        for (int i = 0; i < _polygons.Count; i++)
        {
            NavPolygon o = _polygons[i];
            PolygonCollider2D newCollider = gameObject.AddComponent<PolygonCollider2D>();
            newCollider.isTrigger = true;
            newCollider.pathCount = 1;
            newCollider.SetPath(0, _polygons[i].Points);
            o.Collider = newCollider;

            // Two polygons count as neighbours when a vertex of one lies inside the other's
            // collider; the new polygon's vertices are tested first, then the existing one's. Only
            // earlier colliders are checked, so each pair is tested once and linked both ways.
            foreach (PolygonCollider2D existingCollider in colliders)
            {
                Vector2[] newColliderPath = newCollider.GetPath(0);
                Vector2[] existingColliderPath = existingCollider.GetPath(0);

                IEnumerable<Vector2> overlapPoints = newColliderPath.Where(p => existingCollider.OverlapPoint(p));
                if (!overlapPoints.Any())
                {
                    overlapPoints = existingColliderPath.Where(p => newCollider.OverlapPoint(p));
                }

                if (overlapPoints.Any())
                {
                    // Single finds the polygon owning the existing collider; each collider was
                    // assigned to exactly one polygon earlier in this loop.
                    NavPolygon e = _polygons.Single(x => x.Collider == existingCollider);
                    o.Neighbours.Add(e);
                    e.Neighbours.Add(o);
                }
            }

            colliders.Add(newCollider);
        }

        _colliders = colliders.ToArray();
    }

    public void OnBeforeSerialize()
    {
    }

    public float GetPerspectiveScale(Vector3 position)
    {
        var backgroundRenderer = BackgroundObject.GetComponent<SpriteRenderer>();
        // The bottom-left corner is taken as this object's position minus the sprite's half size.
        Vector2 bottomLeft = new Vector2(transform.position.x - backgroundRenderer.sprite.bounds.extents.x, transform.position.y - backgroundRenderer.sprite.bounds.extents.y);

        Vector2 positionFromBottomLeft = new Vector2(
            (position.x - bottomLeft.x) / (backgroundRenderer.sprite.bounds.size.x),
            (position.y - bottomLeft.y) / (backgroundRenderer.sprite.bounds.size.y));

        // Example: a sprite 20 by 10 with the map at the origin puts bottom-left at (-10, -5). A
        // position (5, 0) then maps to (0.75, 0.5), and a 256 by 128 height map gives pixel (192,
        // 64).
        int x = Mathf.FloorToInt(positionFromBottomLeft.x * HeightMap.width);
        int y = Mathf.FloorToInt(positionFromBottomLeft.y * HeightMap.height);
        Color interpolatedColour = HeightMap.GetPixel(x, y);
        
        // The pixel's alpha channel, not its colour, is used as the scale.
        return interpolatedColour.a;
    }

    public void OnAfterDeserialize()
    {
        // Neighbours and Collider are left for InitColliders to fill in.
        if (Polygons.Count > 0)
        {
            _polygons = new List<NavPolygon>();
            foreach (var serializableNavPolygon in Polygons)
            {
                _polygons.Add(new NavPolygon
                {
                    Points = serializableNavPolygon.Points,
                    Name = serializableNavPolygon.Name
                });
            }
        }
        else
        {
            _polygons = new List<NavPolygon>();
        }
    }

    public IEnumerable<PolygonCollider2D> GetCollidersByPoint(Vector2 pt)
    {
        return _colliders.Where(o => o.OverlapPoint(pt));
    }

    public IEnumerable<NavPolygon> GetNavPolygonsByPoint(Vector2 pt)
    {
        if (_polygons.Count == 0)
        {
            throw new InvalidOperationException("_polygons is empty. This should not happen ever.");
        }
        return _polygons.Where(o => o.Collider.OverlapPoint(pt));
    }
}
