// Stand-in for the 2D path terrain tool: a terrain path whose build gives an edge collider on its points.
using System;
using System.Collections.Generic;
using UnityEngine;
using com.tinylabproductions.TLPLib.Extensions;

[Serializable]
public class Ferr2DT_Path { public List<Vector2> pathVerts = new List<Vector2>(); }

public class Ferr2DT_TerrainMaterial : UnityEngine.Object {
  public Ferr2DT_TerrainMaterial(string name) { this.name = name; }
}

public class Ferr2DT_PathTerrain : MonoBehaviour {
  public Ferr2DT_Path Path = new Ferr2DT_Path();
  public bool createCollider = true;
  public Ferr2DT_TerrainMaterial TerrainMaterial;

  public void Build(bool fullBuild) {
    if (createCollider) gameObject.EnsureComponent<EdgeCollider2D>().points = Path.pathVerts.ToArray();
  }
}
