/*
 * Leaves a trail of dots behind a followed transform. While isDraw is on, Update samples the
 * target's position at a fixed time interval and flattens it to z = 0. DrawDotAtPos then spawns a
 * copy of the dot prefab there unless it lies too close to the previous dot. The copies are
 * parented under this object and kept in listDots, so StartDraw and ClearAllDots can destroy them.
 */
using System.Collections.Generic;
using UnityEngine;

public class DrawFlyingPath : MonoBehaviour
{
    public Transform followTarget;
    public Vector3 lastPos;
    public GameObject prefDotDraw;
    private float curTime;
    public bool isDraw;
    public float timeStep = 0.2f;
    public List<GameObject> listDots = new List<GameObject>();
    public float minDistance = 0.1f;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (followTarget == null)
        {
            return;
        }

        if (!isDraw)
        {
            return;
        }

        curTime += Time.deltaTime;

        // The counter restarts from zero and drops any overshoot, so samples are at least timeStep
        // apart; with 0.2 at 60 fps that is roughly every 12th frame.
        if (curTime >= timeStep)
        {
            curTime = 0;
            Vector3 pos = followTarget.transform.position;
            pos.z = 0;
            DrawDotAtPos(pos);
        }
    }

    public void StartDraw()
    {
        isDraw = true;
        ClearAllDots();
    }

    public void StopDraw()
    {
        isDraw = false;
    }

    public void DrawDotAtPos(Vector3 pos)
    {
        // The distance is taken from the last dot actually drawn, because lastPos only changes
        // below; with minDistance 0.1, a dot at (1,0,0) and a sample at (1.05,0,0) are 0.05 apart,
        // so nothing is drawn.
        if ((lastPos - pos).magnitude < minDistance)
        {
            return;
        }

        lastPos = pos;

        GameObject dot = Instantiate(prefDotDraw);
        dot.transform.localScale = prefDotDraw.transform.localScale;
        dot.gameObject.SetActive(true);
        dot.transform.position = lastPos;

        listDots.Add(dot);

        dot.transform.SetParent(this.transform);
    }

    public void ClearAllDots()
    {
        for (int i = 0; i < listDots.Count; i++)
        {
            Destroy(listDots[i]);
        }

        listDots.Clear();
    }

    /// <summary>
    /// Runs when inspector values change, so toggling isDraw there starts a fresh trail or removes
    /// the existing dots.
    /// </summary>
    private void OnValidate()
    {
        if (isDraw)
        {
            StartDraw();
        }
        else
        {
            ClearAllDots();
        }
    }
}
