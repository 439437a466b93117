/*
 * At startup, swaps each EdgeCollider2D on this object or its children for a PolygonCollider2D
 * with the same points, and marks it as a trigger when convertToTriggers is set.
 */
using UnityEngine;

public class EC2PC : MonoBehaviour {

    public bool convertToTriggers;

	void Start () {
        EdgeCollider2D[] edgeColliders = gameObject.GetComponentsInChildren<EdgeCollider2D>();

        foreach (EdgeCollider2D edgeCollider2D in edgeColliders)
        {
            var points = edgeCollider2D.points;

            PolygonCollider2D polyCollider2D = edgeCollider2D.gameObject.AddComponent<PolygonCollider2D>();
            polyCollider2D.points = points;
            polyCollider2D.pathCount = 1;
            // Path 0 receives the edge's points as the polygon's only outline.
            polyCollider2D.SetPath(0,points);
            if (convertToTriggers)
                polyCollider2D.isTrigger = true;

            Destroy(edgeCollider2D);
        }
    }
	
}
