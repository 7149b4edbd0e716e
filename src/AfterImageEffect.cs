/*
 * Draws a trail of tinted copies of a mesh that follow this object's transform, using
 * Graphics.DrawMesh each frame rather than spawned objects. ChangeConfig sizes the snapshot arrays
 * and one MaterialPropertyBlock per slot, and Start applies the serialized default config. Each
 * frame, Update shifts the snapshots back by one stride, records the current pose, fills the
 * in-between slots by interpolation and draws every slot. Show, Hide and Mirror only flip flags
 * that Update reads, while ChangeGradient and RevertGradientToDefault rebuild the per-slot tint
 * blocks. Awake must run before Show or Update, since both read the cached transform.
 */
using UnityEngine;

public class AfterImageEffect : MonoBehaviour
{
    [System.Serializable]
    public struct Config
    {
        public Mesh mesh;
        public Material material;
        public LayerMask layer;
        public Gradient tintGradient;
        public int afterImageCount;
        public int interImageCount;
        public bool isDisplayedOnStart;
    }

    [SerializeField]
    protected Config defaultConfig;

    /// <summary>
    /// Copy of the active config; ChangeConfig replaces it and RevertGradientToDefault reads its
    /// gradient.
    /// </summary>
    protected Config config_;
    protected Transform transform_;

    /// <summary>
    /// Per-slot pose snapshots with index 0 the newest; the three pose arrays have totalImageCount_
    /// + 1 entries, while mpbs_ has totalImageCount_.
    /// </summary>
    protected Vector3[] positions_;
    protected Quaternion[] rotations_;
    protected Vector3[] scales_;
    protected MaterialPropertyBlock[] mpbs_;

    protected int totalImageCount_;

    protected bool isDisplayed_;
    /// <summary>
    /// True while the tint blocks come from ChangeGradient rather than the config gradient;
    /// ChangeConfig does not clear it.
    /// </summary>
    protected bool isUsingSpecialGradient_;
    /// <summary>
    /// When set, Update negates each slot's x scale, which flips the drawn copies horizontally.
    /// </summary>
    protected bool isMirrored_;

    private void Awake()
    {
        transform_ = transform;
    }

    private void Start()
    {
        ChangeConfig(defaultConfig);
    }

    public void Mirror()
    {
        isMirrored_ = !isMirrored_;
    }

    /// <summary>
    /// Turning on from hidden collapses every drawn slot onto the current pose, so the trail grows
    /// out from the object instead of jumping from where it was hidden; pass true to keep the old
    /// snapshots. Calling this while already shown does nothing.
    /// </summary>
    public void Show(bool arePreviousImagesPreserved = false)
    {
        if (isDisplayed_)
            return;

        isDisplayed_ = true;
        if (arePreviousImagesPreserved)
            return;
        for (int i = 0; i < totalImageCount_; ++i)
        {
            positions_[i] = transform_.position;
            rotations_[i] = transform_.rotation;
            scales_[i] = transform_.lossyScale;
        }
    }

    public void Hide()
    {
        isDisplayed_ = false;
    }

    public void ChangeGradient(Gradient gradient)
    {
        // While hidden, only a special gradient still applied is replaced, so a revert is not lost.
        if (!isDisplayed_ && !isUsingSpecialGradient_)
            return;

        for (int i = 0; i < totalImageCount_; ++i)
        {
            mpbs_[i] = new MaterialPropertyBlock();
            // Slot 0, the newest, takes the start of the gradient and the last slot takes its end;
            // with 9 slots, slot 4 samples 0.5.
            float gradientTime = i / (totalImageCount_ - 1f);
            mpbs_[i].SetColor("_TintColor", gradient.Evaluate(gradientTime));
        }

        isUsingSpecialGradient_ = true;
    }

    public void RevertGradientToDefault()
    {
        if (!isUsingSpecialGradient_)
            return;
        // ChangeGradient runs while the flag is still true, so its hidden-state guard lets the
        // revert through; the flag is cleared only afterwards, because ChangeGradient sets it back
        // to true.
        ChangeGradient(config_.tintGradient);
        isUsingSpecialGradient_ = false;
    }

    public void ChangeConfig(Config config)
    {
        config_ = config;
        // Each after-image is followed by interImageCount interpolated slots. For example, 3
        // after-images with 2 in-between give 9 slots, with real snapshots at 0, 3 and 6. One more
        // slot, never drawn, keeps the snapshot that last left the trail.
        totalImageCount_ = config_.afterImageCount * (config_.interImageCount + 1);
        positions_ = new Vector3[totalImageCount_ + 1];
        rotations_ = new Quaternion[totalImageCount_ + 1];
        scales_ = new Vector3[totalImageCount_ + 1];
        mpbs_ = new MaterialPropertyBlock[totalImageCount_];
        for (int i = 0; i < totalImageCount_; ++i)
        {
            mpbs_[i] = new MaterialPropertyBlock();
            float gradientTime = i / (totalImageCount_ - 1f);
            mpbs_[i].SetColor("_TintColor", config_.tintGradient.Evaluate(gradientTime));
        }
        // Cleared first because Show returns early when already displayed, which would skip
        // filling the freshly allocated slots.
        isDisplayed_ = false;
        if (config_.isDisplayedOnStart)
            Show(false);
    }

    private void Update()
    {
        // With no after-images, the arrays hold only the spare slot and nothing is drawn.
        if (!isDisplayed_ || totalImageCount_ == 0)
            return;

        // Moves every snapshot one stride of interImageCount + 1 toward the tail. The loop runs
        // from the end downward so each source is read before it is overwritten: with
        // interImageCount 2 and 9 slots, slot 9 takes slot 6, and the last copy made is slot 3
        // from slot 0.
        for (int i = totalImageCount_; i >= 1 + config_.interImageCount; --i)
        {
            positions_[i] = positions_[i - 1 - config_.interImageCount];
            rotations_[i] = rotations_[i - 1 - config_.interImageCount];
            scales_[i] = scales_[i - 1 - config_.interImageCount];
        }

        positions_[0] = transform_.position;
        rotations_[0] = transform_.rotation;
        scales_[0] = transform_.lossyScale;

        // The slots between the new pose and last frame's pose, which now sits at interImageCount
        // + 1, are blended. With interImageCount 2 the ratios are 1/3 and 2/3, so slot 1 lies
        // nearest the current pose.
        for (int i = 0; i < config_.interImageCount; ++i)
        {
            float lerpRatio = (1f + i) / (1f + config_.interImageCount);
            positions_[1 + i] = Vector3.Lerp(positions_[0], positions_[config_.interImageCount + 1], lerpRatio);
            rotations_[1 + i] = Quaternion.Lerp(rotations_[0], rotations_[config_.interImageCount + 1], lerpRatio);
            scales_[1 + i] = Vector3.Lerp(scales_[0], scales_[config_.interImageCount + 1], lerpRatio);
        }

        for (int i = 0; i < totalImageCount_; ++i)
        {
            Vector3 lossyScale = scales_[i];
            if (isMirrored_)
                lossyScale.x = -lossyScale.x;
            Matrix4x4 matrix = Matrix4x4.TRS(positions_[i], rotations_[i], lossyScale);
            // DrawMesh takes a layer index: mask 256 gives layer 8, and an empty mask layer 0.
            Graphics.DrawMesh(config_.mesh, matrix, config_.material, (int)Mathf.Log(Mathf.Max(1, config_.layer), 2),
                null, 0, mpbs_[i]);
        }
    }
}
