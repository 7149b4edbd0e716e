/*
 * Draws streaks along line segments with Graphics.DrawMesh or DrawMeshInstanced, without creating
 * objects. TraceLines takes points in start/end pairs, splits each segment into subLineCount
 * evenly spaced short meshes with a small random tilt, and builds one matrix per piece. Update or
 * LateUpdate, chosen by isLateUpdate, then redraws the pieces every frame until ClearLines. In UI
 * mode the points are screen positions that are reprojected into world space each frame, and
 * isConstantUpdate rebuilds the matrices each frame. Awake must run first, because it resolves the
 * camera and the layer.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class LineTracer : MonoBehaviour
{
    [Header("Non-Runtime Fields")]
    [SerializeField]
    protected float lineDirectionRandomRadius = 0.1f;
    [SerializeField]
    protected int subLineCount = 6;

    /// <summary>
    /// Points in pairs, where element 2k is a segment's start and 2k+1 its end; in UI mode this is
    /// a world-space copy of screenLines.
    /// </summary>
    protected Vector3[] lines;
    protected Vector3[] screenLines;
    
    [Header("Runtime Fields")]
    public Vector3 lineScale = new Vector3(0.15f, 0.08f, 1);
    public Mesh lineMesh;
    public Material lineMat;

    [Header("Advanced Options")]
    [SerializeField]
    protected ShadowCastingMode shadowCastingMode;
    [SerializeField]
    protected bool receiveShadows;
    [SerializeField]
    protected string layerName;
    [SerializeField]
    protected Camera renderCamera;
    [SerializeField]
    protected bool isLateUpdate;
    [SerializeField]
    protected bool isBillboard;
    [SerializeField]
    protected bool isUi;
    [SerializeField]
    protected bool isConstantUpdate;

    /// <summary>
    /// Set from LayerMask.NameToLayer, which returns -1 for an unknown layer name.
    /// </summary>
    protected int layerId;

    protected Matrix4x4 matrix;
    protected Vector3 lineStart;
    protected Vector3 lineEnd;
    protected Vector3 lineDir;
    protected Quaternion lineQuaternion;
    protected bool isActive;
    
    protected Matrix4x4[] lineMatrices;
    protected Vector3[] lineDirVariations;
    protected Transform renderCameraTransform;

    private void Awake()
    {
        if (renderCamera == null)
            renderCamera = Camera.main;
        if (layerName == null || layerName == "")
            layerName = "Default";
        layerId = LayerMask.NameToLayer(layerName);
        renderCameraTransform = renderCamera.transform;
    }

    public void ClearLines()
    {
        lines = null;
        lineDirVariations = null;
        lineMatrices = null;
        isActive = false;
        // Clears isConstantUpdate as well as the trace data.
        isConstantUpdate = false;
    }

    public void TraceLines(Vector3[] lines)
    {
        // The caller's array is kept by reference. In UI mode it holds screen points, which each
        // frame are converted into a copy, so a point is never converted twice.
        screenLines = lines;
        this.lines = isUi ? (Vector3[])lines.Clone() : lines;
        // Holds one matrix per piece: 4 points make 2 segments, which with the default 6 pieces
        // give 12 matrices. The points must come in pairs.
        lineMatrices = new Matrix4x4[lines.Length / 2 * subLineCount];
        lineDirVariations = new Vector3[lines.Length / 2 * subLineCount];
        for (int i = 0; i < lineDirVariations.Length; ++i)
            lineDirVariations[i] = Random.insideUnitCircle * lineDirectionRandomRadius;
        // Built once here from the points as passed; later frames rebuild them only when
        // isConstantUpdate is set.
        UpdateLineMatrices();
        isActive = true;
    }

    private void LateUpdate()
    {
        // Exactly one of Update and LateUpdate draws each frame, as selected by isLateUpdate.
        if (!isLateUpdate)
            return;

        if (isActive)
        {
            if (isUi)
            {
                for (int i = 0; i < lines.Length; ++i)
                {
                    lines[i] = screenLines[i];
                    // ScreenToWorldPoint reads z as the distance in front of the camera, so every
                    // point lands 10 units away.
                    lines[i].z = 10;
                    lines[i] = renderCamera.ScreenToWorldPoint(lines[i]);
                }
            }
            if(isConstantUpdate)
                UpdateLineMatrices();
            DrawLines();
        }
    }

    private void Update()
    {
        if (isLateUpdate)
            return;

        if (isActive)
        {
            if (isUi)
            {
                for (int i = 0; i < lines.Length; ++i)
                {
                    lines[i] = screenLines[i];
                    lines[i].z = 10;
                    lines[i] = renderCamera.ScreenToWorldPoint(lines[i]);
                }
            }
            if (isConstantUpdate)
                UpdateLineMatrices();
            DrawLines();
        }
    }

    private void UpdateLineMatrices()
    {
        for (int i = 0; i < lines.Length; i += 2)
        {
            lineStart = lines[i];
            lineEnd = lines[i + 1];
            // One step of the segment divided into subLineCount + 1 parts; the pieces sit at steps
            // 1 to subLineCount, so none touch the endpoints. From 0 to 7 with 6 pieces the step
            // is 1, and the pieces sit at 1 through 6.
            lineDir.x = (lineEnd.x - lineStart.x) / (subLineCount + 1);
            lineDir.y = (lineEnd.y - lineStart.y) / (subLineCount + 1);
            lineDir.z = (lineEnd.z - lineStart.z) / (subLineCount + 1);
            for (int j = 0; j < subLineCount; ++j)
            {
                // Segment i/2 owns a block of subLineCount matrices; with 6 pieces, point 4 starts
                // segment 2 at index 12.
                int matrixIndex = i / 2 * subLineCount + j;
                // Billboard pieces face along the camera's forward axis, with their up pointing
                // along the tilted direction; otherwise the mesh's negative y axis is turned onto
                // that direction.
                if (isBillboard)
                    lineQuaternion.SetLookRotation(renderCamera.transform.forward, 
                        lineDir + lineDirVariations[matrixIndex]);
                else
                    lineQuaternion = Quaternion.FromToRotation(
                        -Vector3.up, lineDir + lineDirVariations[matrixIndex]);
                matrix.SetTRS(lineStart + lineDir * (j + 1),
                    lineQuaternion,
                    lineScale);
                lineMatrices[matrixIndex] = matrix;
            }
        }
    }

    private void DrawLines()
    {
        // The instanced path needs a material with instancing enabled; otherwise each matrix gets
        // its own DrawMesh call. Both paths draw only for renderCamera, on layerId.
        if (lineMat.enableInstancing)
            Graphics.DrawMeshInstanced(lineMesh, 0, lineMat, lineMatrices,
            lineMatrices.Length, null, shadowCastingMode, receiveShadows, layerId, renderCamera);
        else
            for (int i = 0; i < lineMatrices.Length; ++i)
                Graphics.DrawMesh(lineMesh, lineMatrices[i], lineMat,
                    layerId, renderCamera, 0, null, shadowCastingMode, receiveShadows);
    }
}
