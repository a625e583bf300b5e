// Stand-in for the iTween tween plug-in (not the plug-in itself): MoveTo along a path or to a
// position, ShakePosition and Stop, with only the options and ease types that the game uses.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { linear, easeOutSine, easeInOutSine }

    private List<Vector3> path;
    private Vector3 shakeAmount, shakeOrigin;
    private float duration = 1, delay, elapsed;
    private object lookTarget;
    /// <summary>
    /// The default here is easeOutSine, where iTween defaults to easeOutExpo.
    /// </summary>
    private EaseType ease = EaseType.easeOutSine;
    private bool loop, stopped;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    private static iTween Launch(GameObject target, Hashtable args)
    {
        iTween tween = target.AddComponent<iTween>();
        if (args.Contains("time")) tween.duration = System.Convert.ToSingle(args["time"]);
        if (args.Contains("delay")) tween.delay = System.Convert.ToSingle(args["delay"]);
        if (args["easetype"] is EaseType) tween.ease = (EaseType)args["easetype"];
        else if (args["easetype"] is string) tween.ease = (EaseType)System.Enum.Parse(typeof(EaseType), (string)args["easetype"], true);
        tween.lookTarget = args["looktarget"];
        tween.loop = "loop".Equals(args["looptype"]);
        return tween;
    }

    /// <summary>Moves along "path" (from where the object is) or to "position" over "time".</summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        iTween tween = Launch(target, args);
        tween.path = new List<Vector3> { target.transform.position };
        if (args["path"] is Vector3[]) tween.path.AddRange((Vector3[])args["path"]);
        else tween.path.Add((Vector3)args["position"]);
    }

    public static void ShakePosition(GameObject target, Hashtable args)
    {
        iTween tween = Launch(target, args);
        tween.shakeOrigin = target.transform.position;
        tween.shakeAmount = new Vector3(Get(args, "x"), Get(args, "y"), Get(args, "z"));
    }
    private static float Get(Hashtable args, string key) { return args.Contains(key) ? System.Convert.ToSingle(args[key]) : 0; }

    /// <summary>Stops every tween.</summary>
    public static void Stop()
    {
        foreach (iTween tween in FindObjectsOfType(typeof(iTween))) tween.End();
    }
    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>()) tween.End();
    }
    private void End()
    {
        stopped = true;
        Destroy(this);
    }

    private float Eased(float t)
    {
        switch (ease)
        {
            case EaseType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2);
            case EaseType.easeInOutSine: return (1 - Mathf.Cos(t * Mathf.PI)) / 2;
            default: return t;
        }
    }

    void Update()
    {
        if (stopped) return;
        if (delay > 0) { delay -= Time.deltaTime; return; }
        elapsed += Time.deltaTime;
        if (loop && elapsed > duration) elapsed -= duration;
        float t = Mathf.Clamp01(elapsed / duration);
        if (path == null)
            transform.position = shakeOrigin + Vector3.Scale(shakeAmount, new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)));
        else
            transform.position = PointAt(Eased(t));
        if (lookTarget is Transform) transform.LookAt((Transform)lookTarget);
        else if (lookTarget is Vector3) transform.LookAt((Vector3)lookTarget);
        if (t >= 1 && !loop) End();
    }

    /// <summary>The point at a share of the path's whole length.</summary>
    private Vector3 PointAt(float share)
    {
        // The path is followed as straight segments at even speed, whereas iTween bends a path
        // into a smooth curve through its nodes.
        float total = 0;
        for (int i = 1; i < path.Count; i++) total += Vector3.Distance(path[i - 1], path[i]);
        float left = share * total;
        for (int i = 1; i < path.Count; i++)
        {
            float part = Vector3.Distance(path[i - 1], path[i]);
            if (left <= part && part > 0) return Vector3.Lerp(path[i - 1], path[i], left / part);
            left -= part;
        }
        return path[path.Count - 1];
    }
}
