// Stand-in for the iTween path plug-in (not the plug-in itself): a named path of nodes in the scene.
using System.Collections.Generic;
using UnityEngine;

public class iTweenPath : MonoBehaviour
{
    public string pathName = "";
    public List<Vector3> nodes = new List<Vector3>();

    /// <summary>The nodes of the path of that name, or null when there is none.</summary>
    public static Vector3[] GetPath(string requestedName)
    {
        foreach (iTweenPath path in FindObjectsOfType(typeof(iTweenPath)))
            if (path.pathName == requestedName) return path.nodes.ToArray();
        Debug.Log("No path with that name exists! Are you sure you wrote it correctly?");
        return null;
    }
}
