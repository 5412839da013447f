using System.Collections;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using System;
using static OrderData;

public class PathMover
{
    public event System.Action OnMoveCompleted;
    public bool IsMoving { get; private set; }

    public float CurrentTheta { get; private set; }
    public float CurrentVdaTheta { get; private set; }

    private readonly MonoBehaviour owner;
    private readonly ActionExecutor actionExecutor;
    private Coroutine moveCoroutine;

    public PathMover(MonoBehaviour owner, ActionExecutor actionExecutor)
    {
        this.owner = owner;
        this.actionExecutor = actionExecutor;
    }

    public void SetTheta(float vdaTheta)
    {
        CurrentVdaTheta = vdaTheta;
        // Turns the angle in radians with counterclockwise-positive into Unity's degrees with
        // clockwise yaw; example: 0 rad gives 90°, π/2 gives 0°.
        CurrentTheta = (-vdaTheta * Mathf.Rad2Deg)+90f;
    }

    public void UpdateVdaThetaFromUnity(float eulerYDegrees)
    {
        // Convert Unity‐space rotation into VDA theta convention:
        // theta(VDA) = (90–py) + 90k
        // For k=0 (no wrap):
        CurrentTheta = eulerYDegrees;
        CurrentVdaTheta = (90f - eulerYDegrees) * Mathf.Deg2Rad;
    }

    // Start moving along specified nodes and edges
    public void StartMove(Node[] nodes, Edge[] edges)
    {
        // A new route replaces the running one; the robot stays wherever it was when the old route
        // stopped.
        if (moveCoroutine != null) owner.StopCoroutine(moveCoroutine);
        moveCoroutine = owner.StartCoroutine(MoveCoroutine(nodes, edges));
    }

    public void CancelMove()
    {
        if (moveCoroutine != null) owner.StopCoroutine(moveCoroutine);
        // Stopping the coroutine skips OnMoveCompleted, and any action coroutines already started
        // keep running.
        IsMoving = false;
    }

    /// <summary>
    /// Expects nodes.Length == edges.Length + 1, with edge i joining node i to node i+1; the first
    /// node's actions run before any motion.
    /// </summary>
    private IEnumerator MoveCoroutine(Node[] nodes, Edge[] edges)
    {
        yield return actionExecutor.ExecuteNodeActions(nodes[0]);

        IsMoving = true;

        for (int i = 0; i < edges.Length; i++)
        {
            // When the check passes the heading comes from OrientationStart→OrientationEnd, not
            // from the node positions; otherwise the last heading is kept.
            if (edges[i].Orientation != null)
            {
                SetTheta((float)Math.Atan2(edges[i].OrientationEnd.Y - edges[i].OrientationStart.Y, edges[i].OrientationEnd.X - edges[i].OrientationStart.X));
            }

            // Determine edge length (use provided length if available, otherwise calculate straight-line distance)
            double edgeLength = 0;
            if (edges[i].Length.HasValue)
            {
                // The given length sets only the time spent; the path is always the straight line
                // between the two nodes.
                edgeLength = edges[i].Length.Value;
            }
            else
            {
                // Calculate straight-line distance between the two nodes
                SimplePoint startNodePos = nodes[i].NodePosition;
                SimplePoint endNodePos = nodes[i + 1].NodePosition;

                Vector2 startPos = new Vector2((float)startNodePos.X, (float)startNodePos.Y);
                Vector2 endPos = new Vector2((float)endNodePos.X, (float)endNodePos.Y);

                edgeLength = Vector2.Distance(startPos, endPos);
            }

            // Movement speed per traversal of edges[i] from node i to node i+1
            double edgeSpeed = (edges[i].MaxSpeed > 0) ? edges[i].MaxSpeed : 3.3; // Fallback to 3.3 if not specified

            // Total time for this edge
            double totalTime = edgeLength / edgeSpeed;
            double elapsedTime = 0.0;

            if (edges[i].Orientation != null)
            {
                SetTheta((float)Math.Atan2(edges[i].OrientationEnd.Y - edges[i].OrientationStart.Y, edges[i].OrientationEnd.X - edges[i].OrientationStart.X));
            }

            // Map Y becomes negative Unity Z, and the height is fixed at 0.95.
            Vector3 edgeStart = new Vector3((float)nodes[i].NodePosition.X, 0.95f, -(float)nodes[i].NodePosition.Y);
            Vector3 edgeEnd = new Vector3((float)nodes[i + 1].NodePosition.X, 0.95f, -(float)nodes[i + 1].NodePosition.Y);

            // A zero-length edge skips the loop and snaps straight to the end node.
            while (elapsedTime < totalTime)
            {
                float t = (float)(elapsedTime / totalTime);

                // Interpolate position between nodes
                Vector3 currentPos = Vector3.Lerp(edgeStart, edgeEnd, t);
                owner.transform.position = currentPos;

                // Face forward along the movement direction
                Vector3 direction = (edgeEnd - edgeStart).normalized;
                if (direction.sqrMagnitude > 0f)
                {
                    owner.transform.rotation = Quaternion.Euler(0f, CurrentTheta, 0f);
                }

                // Wait for next frame, update elapsed time
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            // Ensure exact destination positioned at end node
            owner.transform.position = new Vector3((float)nodes[i + 1].NodePosition.X, 0.95f, -(float)nodes[i + 1].NodePosition.Y);

            // Lock final orientation to proper angle
            owner.transform.rotation = Quaternion.Euler(0f, CurrentTheta, 0f);

            // Only the edge's first action is run; a null one is skipped inside ExecuteEdgeAction.
            yield return actionExecutor.ExecuteEdgeAction(edges[i], edges[i].Actions.FirstOrDefault());
            yield return actionExecutor.ExecuteNodeActions(nodes[i + 1]);
        }

        IsMoving = false;
        OnMoveCompleted?.Invoke();
    }
}
