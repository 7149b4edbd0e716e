/*
 * Keeps a fixed pool of typing boxes on a UI canvas and lays them out each frame so they sit near
 * their world anchors without overlapping. Awake instantiates the pool, sizes the per-slot arrays
 * and hides the canvas. While displayed, Update insets the canvas rect and SortTypingBoxes
 * projects each displayed box to canvas space, clamps it inside, sorts by desired height and
 * pushes overlapping boxes apart, writing each box's targetPosition. GetTypingBoxes hands out
 * pooled boxes whose status is Cached.
 */
using UnityEngine;

public class TypingBoxesDirector : MonoBehaviour
{
    [SerializeField] protected Camera mainCamera;
    /// <summary>
    /// Pool size; every per-slot array below is allocated with this length in Awake.
    /// </summary>
    [SerializeField] protected int maximumTypingBoxCount;
    [SerializeField] protected Transform typingBoxPrefab;
    /// <summary>
    /// Parent of the pooled boxes; it must also carry the Canvas toggled by Display and Hide, and
    /// its sizeDelta scales viewport positions.
    /// </summary>
    [SerializeField] protected RectTransform typingBoxCanvasRt;
    
    private Canvas typingBoxCanvas;

    private TypingBox[] typingBoxes;

    [Header("Text and Font Sizes")]
    public string displayTextColorTag;
    public string instructionColorTag;
    public string reactionColorTag;
    public string colorClosingTag;

    public int normalFontSize;
    public int instructionFontSize;
    public int reactionFontSize;

    [Header("Sorting")]
    [SerializeField] protected Vector2 typingBoxCanvasBorder;
    /// <summary>
    /// Margin added on each side of a box rect, so two rects that just touch keep twice this
    /// distance between the sizes passed to SetTypingBoxRectSize.
    /// </summary>
    [SerializeField] protected float typingBoxSpacing;
    /// <summary>
    /// Overlapping boxes whose centres differ vertically by less than this and horizontally by at
    /// least this are pushed apart sideways; otherwise the other box is pushed up.
    /// </summary>
    [SerializeField] protected float typingBoxCenterSafeDistance;
    private Rect[] typingBoxRects;
    /// <summary>
    /// Sorted together with typingBoxIndices, so after a sort both are in height order, not slot
    /// order.
    /// </summary>
    private float[] typingBoxYs;
    private int[] typingBoxIndices;
    private Rect canvasRect;

    private bool isDisplay;

    private void Awake()
    {
        typingBoxCanvas = typingBoxCanvasRt.GetComponent<Canvas>();
        typingBoxes = new TypingBox[maximumTypingBoxCount];
        typingBoxRects = new Rect[maximumTypingBoxCount];
        typingBoxYs = new float[maximumTypingBoxCount];
        typingBoxIndices = new int[maximumTypingBoxCount];
        // Identity order before the first sort; ComputeBoxRect rewrites slot entries afterwards.
        for (int i = 0; i < maximumTypingBoxCount; i++) typingBoxIndices[i] = i;
        PreCacheTypingBoxes();

        Hide();
    }

    private void Update()
    {
        if (!isDisplay) return;
        UpdateBoxCanvasRect();
        SortTypingBoxes();
    }

    public void Display()
    {
        isDisplay = true;
        typingBoxCanvas.enabled = true;
        Game.instance.typingBoxEffectsDirector.Display();
    }

    public void Hide()
    {
        isDisplay = false;
        typingBoxCanvas.enabled = false;
        Game.instance.typingBoxEffectsDirector.Hide();
    }

    public void PreCacheTypingBoxes()
    {
        for (int i = 0; i < maximumTypingBoxCount; i++)
        {
            TypingBox typingBox = Instantiate(typingBoxPrefab, Vector3.zero, Quaternion.identity, typingBoxCanvasRt).GetComponent<TypingBox>();
            typingBox.Cache();
            typingBoxes[i] = typingBox;
        }
    }

    private void OnRectTransformDimensionsChange()
    {
        UpdateBoxCanvasRect();
    }

    /// <summary>
    /// Shrinks the canvas rect by the border on every side: a rect at (-960,-540) sized 1920x1080
    /// with border (20,10) becomes (-940,-530) sized 1880x1060.
    /// </summary>
    private void UpdateBoxCanvasRect()
    {
        canvasRect = typingBoxCanvasRt.rect;
        canvasRect.x += typingBoxCanvasBorder.x;
        canvasRect.y += typingBoxCanvasBorder.y;
        canvasRect.width -= typingBoxCanvasBorder.x * 2f;
        canvasRect.height -= typingBoxCanvasBorder.y * 2f;
    }

    /// <summary>
    /// Finds the box's slot by reference and stores its size grown by spacing on every side; an
    /// unknown box is ignored. The x and y shift is replaced when ComputeBoxRect recentres the
    /// rect.
    /// </summary>
    public void SetTypingBoxRectSize(TypingBox typingBox, Vector2 size)
    {
        for (int i = 0; i < typingBoxes.Length; i++)
        {
            if (typingBox == typingBoxes[i])
            {
                typingBoxRects[i].size = size;
                typingBoxRects[i].x -= typingBoxSpacing;
                typingBoxRects[i].y -= typingBoxSpacing;
                typingBoxRects[i].height += typingBoxSpacing * 2f;
                typingBoxRects[i].width += typingBoxSpacing * 2f;
                break;
            }
        }
    }

    /// <summary>
    /// Lays out one box right away: its clamped rect, then pushes against the other displayed
    /// boxes' current rects.
    /// </summary>
    public void ForceBoxTargetPosition(TypingBox typingBox)
    {
        for (int i = 0; i < typingBoxes.Length; i++)
        {
            if (typingBox == typingBoxes[i])
            {
                ComputeBoxRect(i);
                ComputeBoxTargetPosition(i);
                break;
            }
        }
    }

    private void ComputeBoxRect(int index)
    {
        Vector3 worldPos = typingBoxes[index].desiredWorldPosition;
        // Viewport 0..1 is shifted to -0.5..0.5 and scaled by the canvas size, giving a position
        // from the canvas centre: viewport (0.75, 0.5) on a 1600x900 canvas gives (400, 0).
        Vector2 desiredAnchoredPos = mainCamera.WorldToViewportPoint(worldPos);
        desiredAnchoredPos.x -= 0.5f;
        desiredAnchoredPos.y -= 0.5f;
        desiredAnchoredPos.x *= typingBoxCanvasRt.sizeDelta.x;
        desiredAnchoredPos.y *= typingBoxCanvasRt.sizeDelta.y;
        
        // Only the stored size is kept; the centre is replaced each call, so pushes from earlier
        // passes do not accumulate.
        Rect rect = typingBoxRects[index];
        rect.center = desiredAnchoredPos;
        // Sort key is the desired centre height, taken before clamping.
        typingBoxYs[index] = rect.center.y;

        // Adjusting position to keep the typing box into the container rectTransform
        if (rect.x - canvasRect.x < 0f) rect.x = canvasRect.x;
        if (rect.y - canvasRect.y < 0f) rect.y = canvasRect.y;
        // Right and top checks run last, so a rect larger than the canvas is aligned to the right
        // and top edges.
        if (rect.xMax - canvasRect.xMax > 0f) rect.x = canvasRect.xMax - rect.width;
        if (rect.yMax - canvasRect.yMax > 0f) rect.y = canvasRect.yMax - rect.height;

        typingBoxRects[index] = rect;
        // Pairs this slot's height with its own index again, since the previous sort reordered
        // both arrays.
        typingBoxIndices[index] = index;
    }

    private void ComputeBoxTargetPosition(int index)
    {     
        Rect rect = typingBoxRects[index];
        for (int i = 0; i < maximumTypingBoxCount; i++)
        {
            if (index == i) continue;
            if (!typingBoxes[i].IsDisplayed()) continue;
            Rect otherBoxRect = typingBoxRects[i];
            if (rect.Overlaps(otherBoxRect))
            {
                Vector2 rectCenterDifference = rect.center - otherBoxRect.center;
                rectCenterDifference.y = Mathf.Abs(rectCenterDifference.y);
                if (rectCenterDifference.y < typingBoxCenterSafeDistance && Mathf.Abs(rectCenterDifference.x) >= typingBoxCenterSafeDistance)
                {
                    if (rectCenterDifference.x < 0f)
                    {
                        // Overlap is the sum of half widths minus the centre distance: this rect
                        // centred at 0 and the other at 80, both 100 wide, overlap by 20, so each
                        // moves 10 and they end up touching.
                        float overlap = Mathf.Abs(rectCenterDifference.x) - (otherBoxRect.x - rect.center.x);
                        overlap -= otherBoxRect.center.x - rect.xMax;
                        rectCenterDifference.x = overlap * 0.5f;
                        rect.x -= rectCenterDifference.x;
                        otherBoxRect.x += rectCenterDifference.x;
                    }
                    else
                    {
                        float overlap = Mathf.Abs(rectCenterDifference.x) - (rect.x - otherBoxRect.center.x);
                        overlap -= rect.center.x - otherBoxRect.xMax;
                        rectCenterDifference.x = overlap * 0.5f;
                        rect.x += rectCenterDifference.x;
                        otherBoxRect.x -= rectCenterDifference.x;
                    }
                    typingBoxRects[index] = rect;
                }
                else
                {
                    // Moves the other box up until its bottom meets this box's top, even if it
                    // started lower: this box at y 0..100 and the other at -50..50 sends the other
                    // to 100..200.
                    float overlap = rect.yMax - otherBoxRect.y;
                    otherBoxRect.y += overlap;
                }
                typingBoxRects[i] = otherBoxRect;
            }
        }
        // Uses this box's rect as changed by sideways pushes; vertical pushes move only the other
        // box.
        typingBoxes[index].targetPosition = typingBoxRects[index].center;
    }

    /// <summary>
    /// Every displayed box is first reset to its clamped desired rect, then boxes are processed
    /// from the lowest desired centre upward, each pushing the displayed boxes it overlaps.
    /// </summary>
    public void SortTypingBoxes()
    {
        for (int i = 0; i < typingBoxes.Length; i++)
        {
            if (typingBoxes[i].IsDisplayed()) ComputeBoxRect(i);
        }
        System.Array.Sort(typingBoxYs, typingBoxIndices);
        for (int i = 0; i < typingBoxes.Length; i++)
        {
            int index = typingBoxIndices[i];
            if (typingBoxes[index].IsDisplayed()) ComputeBoxTargetPosition(index);
        }
    }

    /// <summary>
    /// Fills boxes in pool order with Cached boxes and returns true once full. Null or empty input
    /// returns false; too few cached boxes logs a warning and returns false with earlier entries
    /// already written.
    /// </summary>
    public bool GetTypingBoxes(TypingBox[] boxes)
    {
        
        if (boxes == null || boxes.Length == 0) return false;

        int index = 0;
        
        for(int i = 0; i < typingBoxes.Length; i++)
        {
            if (typingBoxes[i].status == TypingBox.Status.Cached)
            {
                boxes[index] = typingBoxes[i];
                index++;
                if (index >= boxes.Length) return true;
                
            }
        }
        
        Debug.LogWarning("Not enough cached typing boxes...");
        return false;
    }
}
