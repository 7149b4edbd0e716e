/*
 * Shows one typing challenge as a UI box. It renders the text through TextMeshPro and hides typed
 * characters by repainting their vertex colors. It glides toward a target anchored position and
 * plays selection, attack-bar, shake, fade and sound feedback with DOTween. Awake grabs components
 * and calls Cache, which parks the box at cachePosition with status Cached. Prepare fills the text
 * for a box type and sets Hidden, and Display fades the box in and sets Active, after which Update
 * steps it toward targetPosition each frame. Fail and cancel feedbacks set Completed and tween the
 * box out before caching it again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using UnityEngine.UI;

using TMPro;
using DG.Tweening;

public class TypingBox : MonoBehaviour
{
    public enum BoxType { Normal, Instruction, Reaction }
    public enum Status { Cached, Hidden, Active, Selected, Completed }
    public enum DisplayModifier { Normal, RotatingL, RotatingR, VibratingRotation, VibratingScaling, VibratingPosition }

    /// <summary>
    /// Anchored position where Cache parks the box while it is not in use.
    /// </summary>
    [SerializeField] protected Vector2 cachePosition = default;

    /// <summary>
    /// Written by the owning TypingContext from its thing's world position; nothing in this class
    /// reads it.
    /// </summary>
    [HideInInspector] public Vector3 desiredWorldPosition;
    /// <summary>
    /// Anchored position that UpdatePosition steps toward. The step result is written back here, so
    /// after a call this holds the new position and a further move needs a new target.
    /// </summary>
    [HideInInspector] public Vector2 targetPosition;
    [HideInInspector] public Status status;
    [HideInInspector] public DisplayModifier displayModifier;

    private BoxType boxType;
    private int[] hiddenLetters;
    private string displayText;
    private string referenceText;

    private Transform mTransform = null;
    private RectTransform rectTransform = null;
    private CanvasGroup selectionSignCanvasGroup = null;

    /// <summary>
    /// Holds a reference to a mesh's color array rather than a copy, so writes into it change the
    /// text mesh data directly.
    /// </summary>
    private Color32[] newVertexColors;

    StringBuilder stringBuilder = new StringBuilder();
    /// <summary>
    /// Length one, indexed by player, so only player index 0 can reach UpdateChallengeProgression.
    /// The value is where the reference text begins in the rendered string.
    /// </summary>
    int[] referenceTextStartingCharIndexes = new int[1];
    /// <summary>
    /// How many reference-text characters the player has typed; RefreshAllTextCharColor repaints up
    /// to this count.
    /// </summary>
    int[] progressionIndexes = new int[1];

    /// <summary>
    /// Every channel, alpha included, is 0, so characters painted with it become fully transparent
    /// and typed letters disappear.
    /// </summary>
    private Color32 correctCharColor = new Color32() { a = 0, b = 0, g = 0, r = 0 };

    // Visuals
    [Header("Visuals/Animations")]
    [SerializeField] protected Vector2 selectionSignStartSizeDelta = default;
    [SerializeField] protected TweenConfigFileVector3 selectionSignSelectSizeDeltaTweenConfig = default;
    [SerializeField] protected TweenConfigFileFloat selectionSignSelectFadeTweenConfig = default;
    [SerializeField] protected TMP_Text text = default;
    [SerializeField] protected RectTransform selectionSignRt = default;
    [SerializeField] protected Vector2 textMargin = default;
    [SerializeField] protected Image attackBarMask = default;
    [SerializeField] protected Image attackBarImage = default;
    [SerializeField] protected Color attackBarColorMin = default;
    [SerializeField] protected TweenConfigFileColor attackBarChannelColorConfig = default;
    [SerializeField] protected TweenConfigFileFloat attackBarChannelFillConfig = default;
    [SerializeField] protected TweenConfigFileFloat attackBarCastConfig = default;
    [SerializeField] protected TweenConfigFileShake progressShakeRotationTweenConfig = default;
    [SerializeField] protected TweenConfigFileFloat failScaleXTweenConfig = default;
    [SerializeField] protected TweenConfigFileFloat cancelFadeCgTweenConfig = default;
    [SerializeField] protected float displayFadeInDuration = 0.3f;

    private CanvasGroup canvasGroup = null;
    /// <summary>
    /// Kept so a new shake can first complete the previous one.
    /// </summary>
    private Tweener progressShakeTween = default;
    /// <summary>
    /// Attack-bar tweens are kept so reset, fail, cancel and complete can kill them before the bar
    /// changes again.
    /// </summary>
    private Tweener attackBarImageTweener = default;
    private Tweener attackBarMaskTweener = default;

    // Sound Effects
    [Header("Sound Effects")]
    [SerializeField] protected AudioAsset completeAudioConfig = default;
    [SerializeField] protected AudioAsset failAudioConfig = default;
    [SerializeField] protected AudioAsset progressAudioConfig = default;

    private AudioSource audioSource = default;

    /// <summary>
    /// Components are cached before calling Cache, which reaches selectionSignCanvasGroup through
    /// Deselect. As a result, every box starts parked, unselected and with an empty attack bar.
    /// </summary>
    void Awake()
    {
        mTransform = transform;
        rectTransform = GetComponent<RectTransform>();
        selectionSignCanvasGroup = selectionSignRt.GetComponent<CanvasGroup>();
        audioSource = GetComponent<AudioSource>();
        canvasGroup = GetComponent<CanvasGroup>();
        Cache();
    }

    void Update()
    {
        // Only Active or Selected boxes move; Hidden, Cached and Completed ones stay where they
        // are.
        if (IsDisplayed())
        {
            UpdatePosition();
        }
    }

    /// <summary>
    /// The running shake is completed first, so the new shake starts from its end rotation rather
    /// than from a mid-shake angle.
    /// </summary>
    public void Hit()
    {
        if (progressShakeTween != null)
        {
            progressShakeTween.Complete();
        }
        progressShakeTween = rectTransform.DOShakeRotation(progressShakeRotationTweenConfig.config);
        audioSource.Play(progressAudioConfig);
    }

    /// <summary>
    /// Stops the attack bar, drops the selection sign and sets Completed so Update no longer moves
    /// the box. The X-scale tween then calls Cache, which restores the scale to one.
    /// </summary>
    public void PlayFailFeedbacks()
    {
        attackBarImageTweener.Kill();
        attackBarMaskTweener.Kill();
        Deselect();
        status = Status.Completed;
        rectTransform.DOScaleX(failScaleXTweenConfig.config).OnComplete(Cache);
    }

    /// <summary>
    /// Same path as the fail feedback but fades the canvas group instead; Prepare later kills that
    /// fade and sets alpha back to 1.
    /// </summary>
    public void PlayCancelFeedbacks()
    {
        attackBarImageTweener.Kill();
        attackBarMaskTweener.Kill();
        Deselect();
        status = Status.Completed;
        canvasGroup.DOFade(cancelFadeCgTweenConfig.config).OnComplete(Cache);
    }

    /// <summary>
    /// Fail feedback plus the fail sound, played on the challenge that caused the failure.
    /// </summary>
    public void PlayFailSourceFeedbacks()
    {
        PlayFailFeedbacks();
        audioSource.Play(failAudioConfig);
    }

    /// <summary>
    /// Unlike fail and cancel, this neither tweens the box out nor calls Cache; the completion
    /// effect is handed to the effects director along with this box.
    /// </summary>
    public void PlayCompleteFeedbacks()
    {
        attackBarImageTweener.Kill();
        attackBarMaskTweener.Kill();
        Deselect();
        status = Status.Completed;
        Game.instance.typingBoxEffectsDirector.ShowCompletionEffect(this);
        audioSource.Play(completeAudioConfig);
    }

    public RectTransform GetRectTransform()
    {
        return rectTransform;
    }

    public Rect GetRect()
    {
        return rectTransform.rect;
    }

    /// <summary>
    /// Each call moves at most one step: a tenth of the remaining distance but never under 8 units,
    /// clamped to the distance so it never overshoots. From (0,0) toward (100,0) the step is max(8,
    /// 10) = 10, giving (10,0). With 5 units left, the step of 8 is cut to 5 and the box lands
    /// exactly.
    /// </summary>
    public void UpdatePosition()
    {
        Vector2 currentPos = rectTransform.anchoredPosition;
        Vector2 wantedMove = targetPosition - currentPos;
        float distance = wantedMove.magnitude;

        if (distance > 0)
        {
            float speed = Mathf.Max(8f, distance / 10f);
            if (speed > distance)
            {
                speed = distance;
            }
            targetPosition = currentPos + wantedMove.normalized * speed;
        }

        rectTransform.anchoredPosition = targetPosition;
    }

    /// <summary>
    /// Resets progression, sets Hidden and copies both texts before building the string. Any
    /// canvas-group fade left by a cancel or display is killed and alpha restored, so a reused box
    /// is visible. FitToText comes last because it measures the text just set.
    /// </summary>
    public void Prepare(TypingChallenge challenge, BoxType boxType = BoxType.Normal)
    {
        this.boxType = boxType;
        RevertTextCharColor();
        status = Status.Hidden;
        displayText = challenge.displayText;
        referenceText = challenge.referenceText;

        canvasGroup.DOKill();
        canvasGroup.alpha = 1;

        switch (boxType)
        {
            case BoxType.Normal:
                PrepareNormalBox();
                break;
            case BoxType.Instruction:
                PrepareInstructionBox();
                break;
            case BoxType.Reaction:
                PrepareReactionBox();
                break;
            default:
                break;
        }
        FitToText();
    }

    /// <summary>
    /// Reaction boxes render the display text alone, in bold, with a radial attack bar filling from
    /// the bottom.
    /// </summary>
    private void PrepareReactionBox()
    {
        // The box shows the word alone, so typed letters count from its first char.
        referenceTextStartingCharIndexes[0] = 0;
        stringBuilder.Length = 0;
        stringBuilder.Append(Game.instance.typingBoxesDirector.reactionColorTag);
        stringBuilder.Append(displayText);
        stringBuilder.Append(Game.instance.typingBoxesDirector.colorClosingTag);
        text.SetText(stringBuilder.ToString());
        text.fontSize = Game.instance.typingBoxesDirector.reactionFontSize;
        text.fontStyle = FontStyles.Bold;

        attackBarMask.fillMethod = Image.FillMethod.Radial360;
        attackBarMask.fillOrigin = (int)Image.Origin360.Bottom;
    }

    /// <summary>
    /// Instruction boxes get a full white horizontal bar. The attack-bar sign methods return early
    /// for this type, so the bar stays as set here.
    /// </summary>
    private void PrepareInstructionBox()
    {
        stringBuilder.Length = 0;
        stringBuilder.Append(Game.instance.typingBoxesDirector.instructionColorTag);
        stringBuilder.Append(displayText);
        stringBuilder.Append(Game.instance.typingBoxesDirector.colorClosingTag);
        text.SetText(stringBuilder.ToString());
        text.fontSize = Game.instance.typingBoxesDirector.instructionFontSize;
        text.fontStyle = FontStyles.Normal;

        attackBarImage.color = Color.white;
        attackBarMask.fillAmount = 1;
        attackBarMask.fillMethod = Image.FillMethod.Horizontal;
        attackBarMask.fillOrigin = (int)Image.OriginHorizontal.Left;
    }

    /// <summary>
    /// Normal boxes show the display text on one line and the reference text to type on the next,
    /// with a left-to-right attack bar.
    /// </summary>
    private void PrepareNormalBox()
    {
        stringBuilder.Length = 0;
        stringBuilder.Append(Game.instance.typingBoxesDirector.displayTextColorTag);
        stringBuilder.Append(displayText);
        stringBuilder.Append(Game.instance.typingBoxesDirector.colorClosingTag);
        stringBuilder.AppendLine();

        // Offset of the reference text in the rendered string: the display text plus the newline
        // that AppendLine adds ("\n" or "\r\n" by platform). The color tags are rich text and make
        // no characters, so they add nothing. With "Fire" as display text and "\n", the reference
        // text starts at char 5.
        referenceTextStartingCharIndexes[0] = displayText.Length + System.Environment.NewLine.Length;

        stringBuilder.Append(referenceText);
        text.SetText(stringBuilder.ToString());
        text.fontSize = Game.instance.typingBoxesDirector.normalFontSize;
        text.fontStyle = FontStyles.Normal;

        attackBarMask.fillMethod = Image.FillMethod.Horizontal;
        attackBarMask.fillOrigin = (int)Image.OriginHorizontal.Left;
    }

    public void UpdateChallengeProgression(int playerIndex, int charStartIndex, int charCount)
    {
        // Stores the end of the typed range within the reference text, then shifts the start by
        // the reference text's offset in the rendered string. With offset 5, start 2 and count 1,
        // the progression becomes 3 and rendered char 7 is painted.
        progressionIndexes[playerIndex] = charStartIndex + charCount;
        charStartIndex = referenceTextStartingCharIndexes[playerIndex] + charStartIndex;
        ChangeTextCharColor(charStartIndex, charCount, correctCharColor);
    }

    /// <summary>
    /// Only zeroes the counters, so a later RefreshAllTextCharColor repaints nothing until new
    /// progress arrives.
    /// </summary>
    private void RevertTextCharColor()
    {
        for (int i = 0; i < progressionIndexes.Length; i++)
        {
            progressionIndexes[i] = 0; 
        }
    }

    /// <summary>
    /// Paints the four vertices of each character quad in the range inside TMP's mesh data, then
    /// pushes only the color channel to the mesh. Invisible characters such as spaces have no quad
    /// and are skipped. The indexes must match the current textInfo.
    /// </summary>
    private void ChangeTextCharColor(int charStartIndex, int charCount, Color32 newCharColor)
    {
        TMP_TextInfo textInfo = text.textInfo;

        for (int i = charStartIndex; i < charStartIndex + charCount; i++)
        {
            int materialIndex = textInfo.characterInfo[i].materialReferenceIndex;
            newVertexColors = textInfo.meshInfo[materialIndex].colors32;
            int vertexIndex = textInfo.characterInfo[i].vertexIndex;
            if (textInfo.characterInfo[i].isVisible)
            {
                newVertexColors[vertexIndex] = newCharColor;
                newVertexColors[vertexIndex + 1] = newCharColor;
                newVertexColors[vertexIndex + 2] = newCharColor;
                newVertexColors[vertexIndex + 3] = newCharColor;
            }
        }
        text.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
    }

    /// <summary>
    /// Unity can send this while the object is inactive, and StartCoroutine fails on an inactive
    /// object, hence the guard. Typed characters are repainted later and the box is refitted now.
    /// </summary>
    private void OnRectTransformDimensionsChange()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }
        StartCoroutine(RefreshAllTextCharColor());
        FitToText();
    }

    IEnumerator RefreshAllTextCharColor()
    {
        // Waits for the end of the frame so TMP has rebuilt its mesh before colors are painted
        // over it.
        yield return new WaitForEndOfFrame();
        for (int i = 0; i < this.progressionIndexes.Length; i++)
        {
            // For example, offset 5 and progression 3 repaint rendered chars 5 to 7.
            int charStartIndex = referenceTextStartingCharIndexes[i];
            int charCount = progressionIndexes[i];
            ChangeTextCharColor(charStartIndex, charCount, correctCharColor);
        }
    }

    /// <summary>
    /// Preferred text size plus the margin on each side: preferred 120 by 30 with margin (10, 5)
    /// gives 140 by 40. The size is also reported to the boxes director.
    /// </summary>
    private void FitToText()
    {
        Vector2 adequateSize = new Vector2(text.preferredWidth, text.preferredHeight);
        adequateSize.x += textMargin.x * 2;
        adequateSize.y += textMargin.y * 2;
        rectTransform.sizeDelta = adequateSize;
        
        Game.instance.typingBoxesDirector.SetTypingBoxRectSize(this, adequateSize);
    }

    public void Select()
    {
        // Reaction boxes never show the selection sign.
        if (boxType == BoxType.Reaction)
        {
            return;
        }
        // Deselect resets the sign to alpha 0 and its start size, so both tweens always play from
        // the same start.
        Deselect();
        selectionSignCanvasGroup.DOFade(selectionSignSelectFadeTweenConfig.config);
        selectionSignRt.DOSizeDelta(selectionSignSelectSizeDeltaTweenConfig.config);
    }

    public void Deselect()
    {
        // Killing the tweens first keeps a running select tween from overwriting the reset values.
        selectionSignCanvasGroup.DOKill();
        selectionSignRt.DOKill();
        selectionSignCanvasGroup.alpha = 0f;
        selectionSignRt.sizeDelta = selectionSignStartSizeDelta;
    }

    /// <summary>
    /// Fades in from alpha 0 and snaps to targetPosition, so the box appears in place instead of
    /// sliding over from the cache position.
    /// </summary>
    public void Display()
    {
        canvasGroup.alpha = 0;
        canvasGroup.DOFade(1, displayFadeInDuration);
        rectTransform.anchoredPosition = targetPosition;
        status = Status.Active;
    }

    public void Hide()
    {
        // Only the status changes; Update stops moving the box, but alpha and position are left as
        // they are.
        status = Status.Hidden;
    }

    /// <summary>
    /// Restores the unit scale left by the fail X-scale tween, clears selection and the attack bar,
    /// and parks the box.
    /// </summary>
    public void Cache()
    {
        rectTransform.localScale = MathHelper.Vector3One;
        Deselect();
        ResetAttackBar();
        status = Status.Cached;
        rectTransform.anchoredPosition = cachePosition;
    }

    public bool IsDisplayed()
    {
        return status == Status.Active || status == Status.Selected;
    }

    /// <summary>
    /// Empty bar at the minimum color; Prepare overrides this afterwards for instruction boxes.
    /// </summary>
    void ResetAttackBar()
    {
        attackBarImageTweener.Kill();
        attackBarMaskTweener.Kill();
        attackBarImage.color = attackBarColorMin;
        attackBarMask.fillAmount = 0;
    }

    /// <summary>
    /// The bar is reset first so both tweens start from empty at the minimum color. Duration and
    /// delay are written into the serialized configs before the tweens are built, so the configs
    /// keep these values for later calls.
    /// </summary>
    public void DisplayChannelAttackSign(float channelDuration, float channelDelay)
    {
        if (boxType == BoxType.Instruction)
        {
            return;
        }
        ResetAttackBar();
        attackBarChannelColorConfig.config.duration = channelDuration;
        attackBarChannelFillConfig.config.duration = channelDuration;
        attackBarChannelColorConfig.config.delay = channelDelay;
        attackBarChannelFillConfig.config.delay = channelDelay;

        attackBarImageTweener = attackBarImage.DOColor(attackBarChannelColorConfig.config);
        attackBarMaskTweener = attackBarMask.DOFillAmount(attackBarChannelFillConfig.config);
    }

    /// <summary>
    /// Shows a full bar at the channel's end color. A loop count of -1 makes DOTween repeat the
    /// fade without end until the tween is killed.
    /// </summary>
    public void DisplayCastAttackSign()
    {
        if (boxType == BoxType.Instruction)
        {
            return;
        }
        attackBarMask.fillAmount = 1;
        attackBarImage.color = attackBarChannelColorConfig.config.value;
        attackBarCastConfig.config.loop = -1;
        attackBarImageTweener = attackBarImage.DOFade(attackBarCastConfig.config);
    }

    /// <summary>
    /// Kills the looping cast fade, restores the full channel color and fades it out over
    /// recoverDuration; the mask fill is left as it was.
    /// </summary>
    public void DisplayRecoverSign(float recoverDuration)
    {
        if (boxType == BoxType.Instruction)
        {
            return;
        }
        attackBarImageTweener.Kill();
        attackBarImage.color = attackBarChannelColorConfig.config.value;
        attackBarImageTweener = attackBarImage.DOFade(0, recoverDuration);
    }
}
