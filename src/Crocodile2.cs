/*
 * Moves a child graphic back and forth between two points set travelArea above and below this
 * object on the world Y axis. It pauses two seconds at each end. Start puts the graphic at a
 * random spot between the ends and then runs the Move coroutine. The ends are rebuilt from the
 * current position on every frame, so moving this object also moves the path.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Crocodile2 : MonoBehaviour
{
    public Transform crocodileGraphic;

    public float speed = 5f;
    public float reachArea = 5f;
    public float travelArea = 5f;

    /// <summary>
    /// The end the graphic is heading for: 1 is rightPoint, 0 is leftPoint. Starting at 1 sends it
    /// toward rightPoint first.
    /// </summary>
    private int currentPoint = 1;
    
    void Start()
    {
        Vector3 rightPoint = new Vector3(transform.position.x,transform.position.y + travelArea, transform.position.z);
        Vector3 leftPoint = new Vector3(transform.position.x, transform.position.y - travelArea, transform.position.z);

        if(crocodileGraphic)
        {
            crocodileGraphic.position = Vector3.Lerp(rightPoint, leftPoint, Random.Range(0f, 1f));
        }

        StartCoroutine(Move());
    }

    /// <summary>
    /// On each frame the graphic steps speed × deltaTime toward its target. Arrival is tested
    /// against reachArea rather than zero distance, so with travelArea 5 and reachArea 2 it stops
    /// and turns 2 units short of each end.
    /// </summary>
    IEnumerator Move()
    {
        // With no graphic assigned, the coroutine ends at once and nothing moves.
        if (!crocodileGraphic)
            yield break;

        while (true)
        {
            Vector3 rightPoint = new Vector3(transform.position.x, transform.position.y + travelArea, transform.position.z);
            Vector3 leftPoint = new Vector3(transform.position.x, transform.position.y - travelArea, transform.position.z);

            switch (currentPoint)
            {
                case 0:
                    crocodileGraphic.position = Vector3.MoveTowards(crocodileGraphic.position, leftPoint, Time.deltaTime * speed);

                    if (Vector3.Distance(crocodileGraphic.position, leftPoint) <= reachArea)
                    {
                        // The wait sits inside the switch, so the graphic stays still for two
                        // seconds before currentPoint flips.
                        yield return new WaitForSeconds(2);

                        currentPoint = 1;
                    }
                    break;
                case 1:
                    crocodileGraphic.position = Vector3.MoveTowards(crocodileGraphic.position, rightPoint, Time.deltaTime * speed);

                    if (Vector3.Distance(crocodileGraphic.position, rightPoint) <= reachArea)
                    {
                        yield return new WaitForSeconds(2);

                        currentPoint = 0;
                    }
                    break;
            }

            // Yielding once per frame keeps each MoveTowards step in line with Time.deltaTime.
            yield return null;
        }
    }

    /// <summary>
    /// Draws the two end points with reachArea as their radius, plus the line between them, in the
    /// editor.
    /// </summary>
    private void OnDrawGizmos()
    {
        Vector3 rightPoint = new Vector3(transform.position.x, transform.position.y + travelArea, transform.position.z);
        Vector3 leftPoint = new Vector3(transform.position.x, transform.position.y - travelArea, transform.position.z);

        Gizmos.DrawWireSphere(rightPoint, reachArea);
        Gizmos.DrawWireSphere(leftPoint, reachArea);

        Gizmos.DrawLine(rightPoint, leftPoint);
    }
}
