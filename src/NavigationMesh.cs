using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class SerializableNavPolygon
{
	[HideInInspector]
	public int Index;
	public string Name;
	public Vector2[] Points = new Vector2[]{};
}

public class NavPolygon
{
	public PolygonCollider2D Collider;
	public List<NavPolygon> Neighbours;

	public string Name;
	public Vector2[] Points = new Vector2[]{};

	public NavPolygon() {
		Neighbours = new List<NavPolygon>();
	}

	/// <summary>
	/// Returns the nearest point on the polygon outline, edges wrapping from the last point to the
	/// first; empty Points throws on closest.Value.
	/// </summary>
	public Vector2 ClosestPointTo(Vector2 pt) {
		Vector2? closest = null;
		float closestDistance = float.MaxValue;
		for(int i = 0; i < Points.Length; ++i) {
			Vector3 edgePoint = ClosestPointToEdge(Points[i], Points[(i + 1) % Points.Length], pt);
			
			float distance = Vector2.Distance(pt, edgePoint);
			if(distance < closestDistance) {
				closestDistance = distance;
				closest = edgePoint;
			}
		}

		return closest.Value;
	}
	
	public static Vector3 ClosestPointToEdge(Vector2 start, Vector2 end, Vector2 point) {
		Vector2 toPoint = (point - start);
		
		// get line direction
		Vector2 dir = (end - start).normalized;
		// find the distance from the start of the line to the endpoints of the line
		float lineLength = Vector2.Distance( start, end );
		// Clamp to the start and end points of the line
		float dist = Vector2.Dot(dir, toPoint);
		
		// Projections before the start or past the end clamp to that endpoint; a zero-length edge
		// returns start.
		if( dist <= 0 ) {
			return start;
		} else if ( dist >= lineLength ) {
			return end;
		} else {
			// the clamped distance is how much we multiply the normalised direction by in order to make
			// the closest point fall ON the line (and not off by a lil bit)
			Vector2 distOnLine = dir * dist;
			Vector2 closestPoint = start + distOnLine;
			return closestPoint;
		}
	}
}
