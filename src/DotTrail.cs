/*
 * Animates one dot sprite that hops, one dot at a time, along positions spaced out on a path. Play
 * computes the positions and starts the outer coroutine. Each dot cycles through the sprite frames
 * and then waits the gap delay. After the last dot, onComplete runs and isPlaying clears. Stop
 * halts the outer coroutine, and Play ignores calls while a run is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class DotTrail : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer dotRenderer;
    
    [SerializeField]
    private Sprite[] dotSprites;
    
    [SerializeField]
    private int maxDotCount = 5;
    
    [SerializeField]
    private float distanceToFirstDot = 2.0f;
    
    [SerializeField]
    private float closestDotToTarget = 2.0f;
    
    [SerializeField]
    private float dotGapDistance = 1.0f;
    
    [SerializeField]
    private float dotSpriteFrameDuration = 1f / 6f;
    
    [SerializeField]
    private float dotGapDelay = 0.2f;
    
    [SerializeField]
    private float dotHeightOffset = 0.1f;
    
    private bool isPlaying;
    private Transform dotTransform;
    private Coroutine runningDotsCoroutine;
    private Coroutine runningDotCoroutine;
    
    
    private void Awake()
    {
        dotTransform = dotRenderer.transform;
    }
    
    
    /// <summary>
    /// While a run is active the call is ignored, so a caller waits for onComplete or calls Stop
    /// first.
    /// </summary>
    public void Play(IList<Vector3> path, Action onComplete = null)
    {
        if (ExplorableRoomLogic.instance == null)
            return;
        
        
        if (isPlaying)
            return;
        
        
        if (runningDotsCoroutine != null)
            Stop();
        
        
        isPlaying = true;
        
        var dotPositions = CalculateDotPositions(path);
        runningDotsCoroutine = StartCoroutine(PlayDotsCoroutine(dotPositions,onComplete));
    }
    
    /// <summary>
    /// Only the outer coroutine is stopped and onComplete is not invoked. A dot animation already
    /// running finishes on its own, and the next run waits for it first.
    /// </summary>
    public void Stop()
    {
        if (!isPlaying)
            return;
        
        
        isPlaying = false;
        
        if (runningDotsCoroutine != null) {
            StopCoroutine(runningDotsCoroutine);
            runningDotsCoroutine = null;
        }
    }
    
    /// <summary>
    /// Walks the segments, carrying leftover distance across segment boundaries: the first dot lies
    /// distanceToFirstDot along the path, then one every dotGapDistance, up to maxDotCount. On the
    /// last segment it stops at a dot nearer than closestDotToTarget to the end. Example:
    /// (0,0,0)-&gt;(1,0,0)-&gt;(5,0,0) with 2/1/2 and offset 0.1 gives dots at x=2 and x=3; x=4 is
    /// 1.005 away, so it stops. A single-point path gives no dots.
    /// </summary>
    private List<Vector3> CalculateDotPositions(IList<Vector3> path)
    {
        var positions = new List<Vector3>();
        
        var remainingDistanceToFirstDot = distanceToFirstDot;
        var targetPosition = path[path.Count-1];
        
        var foundLastDot = false;
        for (int i = 0; (i < path.Count - 1) && !foundLastDot; ++i) {
            var isLastPositionInPath = (i == path.Count - 2);
            
            var position = path[i];
            var nextPosition = path[i + 1];
            
            var distanceBetween = Vector3.Distance(position, nextPosition);
            var dir = (nextPosition - position).normalized;
            
            if (remainingDistanceToFirstDot > distanceBetween) {
                remainingDistanceToFirstDot -= distanceBetween;
                continue;
            }
            
            var distance = remainingDistanceToFirstDot;
            for (; distance < distanceBetween; distance += dotGapDistance) {
                var dotPosition = position + (distance * dir);
                
                if (!Mathf.Approximately(dotHeightOffset, 0.0f))
                    dotPosition.y += dotHeightOffset;
                
                
                if (isLastPositionInPath) {
                    var isInClosestDotToTarget = (Vector3.Distance(dotPosition, targetPosition) < closestDotToTarget);
                    if (isInClosestDotToTarget) {
                        foundLastDot = true;
                        break;
                    }
                }
                
                positions.Add(dotPosition);
                
                
                if (positions.Count >= maxDotCount) {
                    foundLastDot = true;
                    break;
                }
            }
            
            // Overshoot becomes the offset into the next segment. Example: dots at 0.5 and 1.5 on
            // a length-2 segment end with distance 2.5, so the next dot is 0.5 into the next
            // segment.
            remainingDistanceToFirstDot = distance - distanceBetween;
        }

        return positions;
    }
    
    /// <summary>
    /// Finishes any leftover single-dot animation first. The first position outside the camera
    /// viewport ends the loop, so later dots are skipped even if they are back on screen.
    /// </summary>
    private IEnumerator PlayDotsCoroutine(List<Vector3> positions, Action onComplete = null)
    {
        if (runningDotCoroutine != null) {
            yield return runningDotCoroutine;
            runningDotCoroutine = null;
        }
        
        dotRenderer.sprite = null;
        
        foreach (var pos in positions) {
            // Only draw dots that might be on the screen
            var viewportPos = ExplorableRoomLogic.instance.playerCamera.cam.WorldToViewportPoint(pos);
            if (viewportPos.x < 0.0f || viewportPos.x > 1.0f || viewportPos.y < 0.0f || viewportPos.y > 1.0f)
                break;

            runningDotCoroutine = StartCoroutine(PlayDotCoroutine(pos));
            yield return runningDotCoroutine;
        }

        if (onComplete != null)
            onComplete();

        isPlaying = false;
    }

    /// <summary>
    /// Moves the shared renderer to the dot, shows each sprite frame for dotSpriteFrameDuration,
    /// then clears it before the gap delay.
    /// </summary>
    private IEnumerator PlayDotCoroutine(Vector3 worldPosition)
    {
        dotTransform.position = worldPosition;
        
        foreach (var s in dotSprites) {
            dotRenderer.sprite = s;
            yield return new WaitForSeconds(dotSpriteFrameDuration);
        }
        
        dotRenderer.sprite = null;
        
        
        if (dotGapDelay > 0.0f)
            yield return new WaitForSeconds(dotGapDelay);
    }
}
