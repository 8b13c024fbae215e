/*
 * Turns a start and an end point on a NavigationMap into a queue of waypoints to walk through.
 * FindShortest looks up the polygons under each point, and if they share one it returns the end
 * point alone. Otherwise FindRoute runs a depth-first search in which ExploreNeighbours shares one
 * stack as the current path. The search collects every chain of distinct polygons that reaches a
 * target polygon without passing through one. Each chain becomes waypoints by taking, in each next
 * polygon, its closest point to the previous waypoint, and the chain with the smallest summed
 * length is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Utilities
{
    public class PathFinder
    {
        public Queue<Vector2> FindShortest(NavigationMap floor, Vector2 from, Vector2 to)
        {
            var stepQueue = new Queue<Vector2>();
            NavPolygon[] origins = floor.GetNavPolygonsByPoint(from).ToArray();
            NavPolygon[] targetPolygons = floor.GetNavPolygonsByPoint(to).ToArray();

            // When either point lies on no polygon, only a log line is written. With no origins or
            // no targets no route is found, and the returned queue is empty.
            if (origins.Length == 0)
            {
                Debug.Log("Starting point is not on the floor");
            }
            if (targetPolygons.Length == 0)
            {
                Debug.Log("Target point is not on the floor");
            }

            if (origins.Any(targetPolygons.Contains))
            {
                // Special case. From and to are located in the same colliders. Just move walk there
                stepQueue.Enqueue(to);
            }
            else
            {
                float shortest = float.MaxValue;
                foreach (NavPolygon start in origins)
                {
                    List<Queue<NavPolygon>> routes = FindRoute(start, targetPolygons);
                    foreach (var route in routes)
                    {
                        Queue<Vector2> steps = new Queue<Vector2>();
                        float length = 0;
                        Vector2 lastPoint = from;
                        steps.Enqueue(lastPoint);

                        // The first polygon of a route holds the start point, so it adds no
                        // waypoint. For example, route A, B, C gives from, then B's closest point
                        // to from, then C's closest point to that, then to.
                        NavPolygon lastPolygon = route.Dequeue();
                        while (route.Count > 0)
                        {
                            lastPolygon = route.Dequeue();
                            Vector2 pt = lastPolygon.ClosestPointTo(lastPoint);
                            steps.Enqueue(pt);
                            length += Vector2.Distance(pt, lastPoint);
                            lastPoint = pt;
                        }
                        steps.Enqueue(to);
                        length += Vector2.Distance(lastPoint, to);

                        if (length < shortest)
                        {
                            shortest = length;
                            stepQueue = steps;
                        }
                    }
                }
            }

            return stepQueue;
        }

        private List<Queue<NavPolygon>> FindRoute(NavPolygon from, NavPolygon[] to)
        {
            List<Queue<NavPolygon>> routes = new List<Queue<NavPolygon>>();
            Stack<NavPolygon> visited = new Stack<NavPolygon>();
            ExploreNeighbours(from, visited, to, routes);
            return routes;
        }

        private void ExploreNeighbours(NavPolygon node, Stack<NavPolygon> visited, NavPolygon[] to, List<Queue<NavPolygon>> routes)
        {
            visited.Push(node);
            // Polygons already on the current path are skipped, so no route repeats a polygon.
            var neighbours = node.Neighbours.Where(o => !visited.Contains(o));
            foreach (var neighbour in neighbours)
            {
                // A target neighbour ends the route and is not searched past.
                if (to.Contains(neighbour))
                {
                    Queue<NavPolygon> route = new Queue<NavPolygon>();
                    foreach (NavPolygon p in visited.Reverse())
                    {
                        route.Enqueue(p);
                    }
                    route.Enqueue(neighbour);
                    routes.Add(route);
                }
                else
                {
                    ExploreNeighbours(neighbour, visited, to, routes);
                }
            }
            visited.Pop();
        }
    }
}
