/*
 * Builds a top-down density or heat texture from the positions in the tracker's selected sessions
 * and casts it onto the scene with an orthographic projector. OnRenderObject does the work only
 * while densityCalculated is false, and RenderDensityMap clears that flag, so the map is rebuilt
 * on request rather than every frame. A first pass finds the bounds of all selected positions. The
 * code then sizes a square power-of-two grid, fills it with plain counts per cell or with Gaussian
 * spots from CreateGaussianMap through BrushHeatPoint, and colours each cell relative to the
 * highest value seen. The texture and the hidden projector object are kept and reused between
 * rebuilds.
 */
using UnityEngine;

public class MetricsDensityMap : MetricsVisualisation {

    /// <summary>
    /// Density counts samples per cell; Heat adds a Gaussian spot around each sample.
    /// </summary>
    public enum MapType {
        Density = 0,
        Heat = 1
    }

    /// <summary>
    /// Event is honoured only in Heat mode; in Density mode only Position adds counts.
    /// </summary>
    public enum DataType {
        Position,
        Event = 1,
        Value = 2
    }

    public MapType mapType = MapType.Density;
    public DataType dataType = DataType.Position;
    public string EventFieldName = string.Empty;
    public string EventName = string.Empty;
    /// <summary>
    /// World units per grid cell along x and z, so smaller values give more cells.
    /// </summary>
    public float MapResolution = 1f;
    /// <summary>
    /// Half-width of the heat kernel in cells; the kernel is (2 * HeatRadius + 1) cells on each
    /// side, e.g. 7 by 7 for a radius of 3.
    /// </summary>
    public int HeatRadius = 3;
    /// <summary>
    /// Used as the Gaussian sigma, so larger values spread each spot wider and lower its peak.
    /// </summary>
    public float HeatSpotIntensity = 1f;
    
    public Color MinimumColor = Color.green;
    public Color AverageColor = Color.yellow;
    public Color MaximumColor = Color.red;
    /// <summary>
    /// When set, colours are read from its bottom row instead of blending MinimumColor into
    /// MaximumColor.
    /// </summary>
    public Texture2D ColorPalette;

    private Texture2D densityMap;
    private GameObject densityMapHolder;
    /// <summary>
    /// Indexed [x cell, z cell]; the vertical axis is flattened away.
    /// </summary>
    private float[,] densityCount;
    private bool minMaxInitialized = false;
    /// <summary>
    /// Bounds of all selected positions. They stay seeded across rebuilds because minMaxInitialized
    /// is never cleared here, so they can only widen.
    /// </summary>
    private float xMin,yMin,zMin,xMax,yMax,zMax;
    private int xLength,yLength,zLength;
    /// <summary>
    /// Highest cell value of the current rebuild, used to scale every cell to the range 0 to 1.
    /// </summary>
    private float maxCount;
    private bool densityCalculated = false;
    private float[,] gaussianMap;

    /// <summary>
    /// Only marks the map stale; the rebuild itself happens on the next OnRenderObject.
    /// </summary>
    public void RenderDensityMap() {
        densityCalculated = false;
    }

    /// <summary>
    /// Fills gaussianMap with a 2D normal density of sigma HeatSpotIntensity. It computes one
    /// quadrant of offsets 0..HeatRadius and mirrors it into all four. With sigma 1 the centre is
    /// 1/(2π) ≈ 0.159 and a cell one step away is about 0.097; 2.71828f is e to five decimals.
    /// </summary>
    private void CreateGaussianMap() {
        int filterSize = HeatRadius * 2 + 1;
        gaussianMap = new float[filterSize,filterSize];

        for (int i = 0; i < HeatRadius+1; i++) {
            for (int j = 0; j < HeatRadius+1; j++) {
                float dist_x = Mathf.Pow(i, 2);
                float dist_y = Mathf.Pow(j, 2);
                float sigmaSquared = Mathf.Pow(HeatSpotIntensity, 2);

                float exponent = -((dist_x + dist_y) / (2f * sigmaSquared));
                float cellValue = 1 / (2 * Mathf.PI * sigmaSquared) * Mathf.Pow(2.71828f, exponent);

                // Offset 0 writes the same row or column twice, which is harmless because the
                // value is identical.
                gaussianMap[i + HeatRadius, j + HeatRadius] = cellValue;
                gaussianMap[i + HeatRadius, HeatRadius - j] = cellValue;
                gaussianMap[HeatRadius - i, j + HeatRadius] = cellValue;
                gaussianMap[HeatRadius - i, HeatRadius - j] = cellValue;
            }
        }
    }

    /// <summary>
    /// Adds the kernel centred on (xCenter, yCenter) and skips cells outside the grid, so spots
    /// near an edge are clipped rather than wrapped. yCenter is a z cell, hence the check against
    /// zLength.
    /// </summary>
    private void BrushHeatPoint(float[,] floatArray, int xCenter, int yCenter) {
        int filterSize = HeatRadius * 2 + 1;
        for (int i = 0; i < filterSize; i++) {
            for (int j = 0; j < filterSize; j++) {
                int new_x = xCenter + i - HeatRadius;
                int new_y = yCenter + j - HeatRadius;
              
                if (new_x >= 0 && new_y >= 0 && new_x < xLength && new_y < zLength) {
                    floatArray[new_x, new_y] += gaussianMap[i, j];
                    // Overlapping spots can peak away from any centre, so every brushed cell counts.
                    if (floatArray[new_x, new_y] > maxCount) {
                        maxCount = floatArray[new_x, new_y];
                    }
                }
            }
        }
    }
	
    /// <summary>
    /// Linear search of the session's extra fields by name.
    /// </summary>
    private bool DataContains(MetricsTracker.TrackDataSession tds, string fieldName) {
        for (int otherData = 0; otherData < tds.Other.Length; otherData++) {
            MetricsTracker.TrackData td = tds.Other[otherData];

            if (td.Name == fieldName) {
                return true;
            }
        }

        return false;

    }

    /// <summary>
    /// Returns the named field's strings, or an empty array when the session has no extra fields,
    /// the name is absent or the field is not String-typed. Bool fields load as String-typed, so
    /// they are returned too.
    /// </summary>
    private string[] GetStringData(MetricsTracker.TrackDataSession tds, string fieldName) {
        if (tds.Other != null) {
            for (int otherData = 0; otherData < tds.Other.Length; otherData++) {
                MetricsTracker.TrackData td = tds.Other[otherData];

                if (td.Name == fieldName) {
                    if (td.Type == MetricsTracker.TrackingDataType.String) {
                        return td.StringData;
                    }
                }
            }
        }

        return new string[0];
    }

	/// <summary>
	/// Relies on mt, which the base class sets on enable and start.
	/// </summary>
	void OnRenderObject () {
        CheckForAvailableSessions();

        if (mt.SessionData != null) {
            if (!densityCalculated) {
                // Reset for each rebuild so the colours reflect only this pass.
                maxCount = 0f;
                // overall min max calculation
                for (int sessions = 0; sessions < SelectedTrackingSessions.Length; sessions++) {
                    if (SelectedTrackingSessions[sessions] && sessions < mt.SessionData.Count) {
                        MetricsTracker.TrackDataSession tds = mt.SessionData[sessions];

                        if (tds.Positions != null) {
                            for (int position = 0; position < tds.Positions.Length; position++) {

                                // The first position ever seen seeds both min and max, which is
                                // why the else-if comparisons below are enough.
                                if (!minMaxInitialized) {
                                    xMin = xMax = tds.Positions[position].x;
                                    yMin = yMax = tds.Positions[position].y;
                                    zMin = zMax = tds.Positions[position].z;
                                    minMaxInitialized = true;
                                } else {
                                    float currentX = tds.Positions[position].x;
                                    float currentY = tds.Positions[position].y;
                                    float currentZ = tds.Positions[position].z;

                                    if (currentX < xMin) {
                                        xMin = currentX;
                                    } else if (currentX > xMax) {
                                        xMax = currentX;
                                    }

                                    if (currentY < yMin) {
                                        yMin = currentY;
                                    } else if (currentY > yMax) {
                                        yMax = currentY;
                                    }

                                    if (currentZ < zMin) {
                                        zMin = currentZ;
                                    } else if (currentZ > zMax) {
                                        zMax = currentZ;
                                    }
                                }
                            }
                        }
                    }
                }

                // Cell counts over the bounds, the maximum's own cell included, e.g. a 10-unit span at
                // resolution 1 gives 11 cells, rounded up to 16 by nextPowerOfTwo.
                xLength = Mathf.FloorToInt((xMax - xMin) / MapResolution) + 1;
                yLength = Mathf.FloorToInt((yMax - yMin) / MapResolution) + 1;
                zLength = Mathf.FloorToInt((zMax - zMin) / MapResolution) + 1;
                xLength = nextPowerOfTwo(xLength);
                yLength = nextPowerOfTwo(yLength);
                zLength = nextPowerOfTwo(zLength);
                // The projection is square, so the grid is too: each cell covers MapResolution along
                // x and z alike.
                xLength = zLength = Mathf.Max(xLength, zLength);
                // Allocated fresh on each rebuild, so counts never carry over from an earlier
                // pass.
                densityCount = new float[xLength, zLength];

                // Rebuilt on each pass so changes to HeatRadius or HeatSpotIntensity take effect.
                CreateGaussianMap();

                for (int sessions = 0; sessions < SelectedTrackingSessions.Length; sessions++) {
                    if (SelectedTrackingSessions[sessions] && sessions < mt.SessionData.Count) {
                        MetricsTracker.TrackDataSession tds = mt.SessionData[sessions];

                        if (tds.Positions != null) {
                            // Event values line up with positions by sample index; positions
                            // beyond the end of the event array are skipped.
                            string[] events = dataType == DataType.Event ? GetStringData(tds, EventFieldName) : new string[0];

                            for (int position = 0; position < tds.Positions.Length; position++) {
                                // Cells are measured from the minimum corner, so at resolution 1 a
                                // point at xMin + 2.5 falls in cell 2.
                                int xPosition = Mathf.FloorToInt((tds.Positions[position].x - xMin) / MapResolution);
                                int yPosition = Mathf.FloorToInt((tds.Positions[position].y - yMin) / MapResolution);
                                int zPosition = Mathf.FloorToInt((tds.Positions[position].z - zMin) / MapResolution);

                                switch (mapType) {
                                    case MapType.Heat:
                                        if (dataType == DataType.Position) {
                                            BrushHeatPoint(densityCount, xPosition, zPosition);
                                        } else if (dataType == DataType.Event && events.Length > position) {
                                            if (events[position] == EventName) {
                                                BrushHeatPoint(densityCount, xPosition, zPosition);
                                            }
                                        }
                                        
                                        break;
                                    case MapType.Density:
                                    default:
                                        if (dataType == DataType.Position) {
                                            // Adds one per sample; with any other data type the
                                            // grid stays empty in this mode.
                                            densityCount[xPosition, zPosition] = densityCount[xPosition, zPosition] + 1;
                                        }
                                        break;
                                }

                                // Catches the centre cell in Density mode; heat spots have already
                                // updated maxCount while brushing.
                                if (densityCount[xPosition, zPosition] > maxCount) {
                                    maxCount = densityCount[xPosition, zPosition];
                                }

                            }
                        }
                    }
                }

                // texture

                if (xLength > 2 && zLength > 2) {

                    // The grid sides are powers of two of at least 2, so reaching here means at
                    // least 4 by 4. A 2 by 2 grid leaves the previous texture and projector as
                    // they were.
                    Debug.Log("new texture: " + xLength + "x" + zLength);
                    if (densityMap != null) {
                        // The old texture is destroyed before it is replaced so repeated rebuilds
                        // do not pile up textures; DestroyImmediate also works in edit mode.
                        DestroyImmediate(densityMap);
                    }
                    densityMap = new Texture2D(xLength, zLength, TextureFormat.RGB24, false);
                    // Heat maps are smoothed between texels, while density maps keep hard cell
                    // edges.
                    densityMap.filterMode = mapType == MapType.Heat ? FilterMode.Trilinear : FilterMode.Point;
                    densityMap.wrapMode = TextureWrapMode.Clamp;

                    // Created once, hidden from the hierarchy, not saved, and rotated 90 degrees
                    // about x so the projector points straight down.
                    if (densityMapHolder == null) {
                        densityMapHolder = new GameObject();
                        densityMapHolder.hideFlags = HideFlags.HideAndDontSave;
                        densityMapHolder.AddComponent<Projector>();
                        densityMapHolder.transform.Rotate(new Vector3(90, 0, 0));
                    }

                    Projector projector = densityMapHolder.GetComponent<Projector>();
                    projector.orthographic = true;

                    for (int x = 0; x < xLength; x++) {
                        for (int y = 0; y < zLength; y++) {
                            // Texture x maps to grid x, and texture y maps to grid z.
                            float countPos = densityCount[x, y];
                            // If nothing was counted maxCount is 0 and every cell gets the minimum.
                            float countRelative = maxCount > 0f ? countPos / maxCount : 0f;
                            Color blend;

                            if (ColorPalette == null) {
                                blend = MaximumColor * countRelative + MinimumColor * (1f - countRelative);
                            } else {
                                // Samples along the palette's bottom row; with a 256-pixel
                                // palette, a relative value of 0.5 reads pixel 127.
                                blend = ColorPalette.GetPixel(Mathf.FloorToInt((ColorPalette.width - 1) * countRelative), 0);
                            }

                            densityMap.SetPixel(x, y, blend);
                        }
                    }

                    // Uploads the SetPixel changes; without this call the projector keeps showing
                    // the old pixels.
                    densityMap.Apply();

                    if (projector.material == null) {
                        // The material is created once and kept; later rebuilds only swap its
                        // texture.
                        projector.material = new Material(Shader.Find("Projector/Metrics"));
                    }

                    projector.material.mainTexture = densityMap;
                    densityMapHolder.name = "Density Map";

                    float xExtent = xLength * MapResolution;
                    float zExtent = zLength * MapResolution;
                    // Orthographic size is half of the side, so the square projection covers the
                    // whole square grid.
                    float extent = Mathf.Max(xExtent, zExtent);
                    float extentHalf = extent / 2;

                    projector.orthographicSize = extentHalf;

                    // Centred over the grid, one unit above the highest sample. For a 16-cell grid
                    // at resolution 1 the size is 8 and the centre sits at xMin + 8, zMin + 8.
                    projector.transform.position = new Vector3(xMin + extentHalf, yMax + 1f, zMin + extentHalf);
                }

                Debug.Log("density calc!");
                // Set even when no texture was made, so a grid that is too small is not retried
                // until RenderDensityMap is called.
                densityCalculated = true;
            }
        }
	}

    /// <summary>
    /// Smallest power of two not below num, starting from 2: 11 gives 16, 1 gives 2, and 16 stays
    /// 16.
    /// </summary>
    private int nextPowerOfTwo(int num) {
        int p2 = 2;
        while (p2 < num) {
            p2 += p2;
        }
        return p2;
    }

    /// <summary>
    /// Deactivates the projector object instead of destroying it, so enabling the component again
    /// shows the last map without a rebuild.
    /// </summary>
    void OnDisable() {
        if (densityMapHolder != null) {
            densityMapHolder.gameObject.active = false;
        }
    }

    void OnEnable() {
        if (densityMapHolder != null) {
            densityMapHolder.gameObject.active = true;
        }
    }

}
