/*
 * Generates named UI anchor points between the RegionEnter and RegionExit transforms and finds
 * them by id, with GetLocation returning null for an unknown id. CreatePoints clears the old
 * points first, so rerunning it rebuilds the layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RegionPoints : MonoBehaviour
{
    [Serializable]
    public class RegionPoint
    {
        public RectTransform Point;
        public string        Id;
    }

    public RectTransform        PointsParent;
    public RectTransform        RegionEnter;
    public RectTransform        RegionExit;

    public List<RectTransform>  GOPoints = new List<RectTransform>();
    public List<RegionPoint>    Points   = new List<RegionPoint>();

    public Transform GetLocation(string id)
    {
        return Points.FirstOrDefault(p => p.Id == id)?.Point;
    }

    public void CreatePoints()
    {
        ClearPoints();

        Vector3 firstPoint  = RegionEnter.position;
        Vector3 direction   = RegionExit.position - RegionEnter.position;

        CreatePoint(RegionEnter.position,  "Start");

        // Ten rows run along the enter-to-exit line. Row 4 is a single Choke point at 40% of the
        // way, and every other row has four points at (i+0.5)/10, giving 39 points with Start and
        // End.
        for(int i = 0; i < 10; i++)
        {
            if(i == 4)
            {
                CreatePoint(firstPoint + (direction * 4 / 10), "Choke");
            }
            else
            {
                for(int j = 0; j < 4; j++)
                {
                    // Row points spread across the path at (j-1.5) sixths of its length, e.g.
                    // length 120 gives offsets -30, -10, 10 and 30 along the direction turned 90
                    // degrees about z.
                    float distance  = Vector3.Distance(firstPoint,  RegionExit.position)     / 6;
                    float multiple  = ((j - 1.5f)                   *                          distance);

                    Vector3 rotation        = (Quaternion.Euler(0, 0, 90) * direction).normalized * multiple;
                    Vector3 newPointPos     = (firstPoint + (direction * (i + 0.5f) / 10)) + rotation;
                    CreatePoint(newPointPos, $"P{j}.{i}");
                }    
            }
        }

        CreatePoint(RegionExit.position,   "End");
    }

    void CreatePoint(Vector3 position, string id)
    {
        var newPoint            = new GameObject(id);
        var uipoint             = newPoint.AddComponent<RectTransform>();
        uipoint.sizeDelta       = new Vector2(20, 20);
        newPoint.transform.parent   = PointsParent;
        newPoint.transform.position = position;
        uipoint.localScale      = Vector3.one;

        GOPoints.Add(uipoint);
        Points.Add(new RegionPoint {Id = id, Point = uipoint});
    }

    public void ClearPoints()
    {
        // DestroyImmediate detaches the child at once, so childCount drops on each pass; a
        // deferred Destroy would leave it unchanged and never end this loop.
        while (PointsParent.childCount > 0)
        { 
            DestroyImmediate(PointsParent.GetChild(0).gameObject);
        }

        GOPoints.Clear();
        Points.Clear();
    }
}
