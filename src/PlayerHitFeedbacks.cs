/*
 * Shows a hit border when a player is damaged. While enabled, it listens to the player director's
 * damage event, maps the damage to one of three border slots and plays that attack's feedback
 * config on the slot. Awake caches each slot's renderer, material and audio source by index and
 * hides the renderers, so the order of the transform array decides which border each index shows.
 * A shown border fades in through a shader dissolve tween, then dissolves out and hides itself.
 * The camera rotation and shake act on this component's own transform.
 */
using UnityEngine;
using DG.Tweening;

public class PlayerHitFeedbacks : MonoBehaviour
{
    // References
    protected Transform cameraTransform;
    /// <summary>
    /// DetermineHitFeedbackIndex treats indexes 0, 1 and 2 as left, middle and right, so the
    /// entries must come in that order and up to index 2 must exist.
    /// </summary>
    [SerializeField] protected Transform[] hitFeedbackTransforms; // Sequence: topLeft, topMiddle, topRight
    protected Material[] hitFeedbackMaterials; // Sequence: topLeft, topMiddle, topRight
    protected SpriteRenderer[] hitFeedbackRenderers; // Sequence: topLeft, topMiddle, topRight
    protected AudioSource[] hitFeedbackAudioSources; // Sequence: topLeft, topMiddle, topRight

    // Exposed
    [SerializeField] private string propNameDissolveAmount = "_DissolveAmount";
    [SerializeField] private string propNameDissolveOrder = "_DissolveOrder";

    // Local state
    private MaterialPropertyBlock props;
    private int propIdDissolveAmount;
    private int propIdDissolveOrder;

	[System.Serializable]
	public struct Config
	{
        public Sprite sprite;
        public Vector3 spriteBaseScale;
        public TweenConfigFloat spriteScale;
        public bool spriteFlipX;
        public bool spriteFlipY;
        public TweenConfigFloat spriteApparition;
        public TweenConfigFloat spriteDissolve;

        public bool hasCameraAnimations;
        public TweenConfigVector3 cameraRotation;
        public TweenConfigShake cameraShake;

        public AudioAsset audioAsset;
    }



    private void Awake()
    {
        // Initialize local references
        this.cameraTransform = this.transform;
        this.props = new MaterialPropertyBlock();
        this.hitFeedbackMaterials = new Material[this.hitFeedbackTransforms.Length];
        this.hitFeedbackRenderers = new SpriteRenderer[this.hitFeedbackTransforms.Length];
        this.hitFeedbackAudioSources = new AudioSource[this.hitFeedbackTransforms.Length];
        for (int i = 0; i < this.hitFeedbackTransforms.Length; i++)
        {
            var tr = this.hitFeedbackTransforms[i];
            this.hitFeedbackRenderers[i] = tr.GetComponent<SpriteRenderer>();
            this.hitFeedbackAudioSources[i] = tr.GetComponent<AudioSource>();
            this.hitFeedbackMaterials[i] = this.hitFeedbackRenderers[i].material;
            this.hitFeedbackRenderers[i].enabled = false;
        }
        // The property IDs serve the direct SetFloat calls, while the DOFloat tweens take the
        // property name instead.
        this.propIdDissolveAmount = Shader.PropertyToID(propNameDissolveAmount);
        this.propIdDissolveOrder = Shader.PropertyToID(propNameDissolveOrder);
    }

    private void Start()
    {
    }

    private void OnDisable()
    {
        Game.instance.playerDirector.OnDamageEvent -= this.PlayerDirector_OnDamageEvent;
    }

    private void OnEnable()
    {
        // The handler is subscribed only while enabled and removed in OnDisable, so a disabled
        // object shows no borders.
        Game.instance.playerDirector.OnDamageEvent += this.PlayerDirector_OnDamageEvent;
    }

    private int DetermineHitFeedbackIndex(bool isProjectile, int playerIndex, int engagementLineIndex)
    {
        if (isProjectile)
        {
            int playerCount = Game.instance.playerDirector.GetPlayerCount();
            if (playerCount <= 1)
            {
                return 1;
            }
            if (playerIndex == 0)
            {
                return 0;
            }
            else
            {
                return 2;
            }
        }
        else
        {
            switch (engagementLineIndex)
            {
                case 0:
                    // Left
                    return 0;
                case 1:
                    // Right
                    return 2;
                default:
                    break;
            }
        }
        return -1;
    }
    
    private void PlayerDirector_OnDamageEvent(Enemy.Attack.Damage damage, bool isDead)
    {
        // Determine which border to show
        int index = DetermineHitFeedbackIndex(
            damage.isProjectile,
            damage.targetPlayerIndex,
            damage.engagementLineIndex
        );
        // -1 means the damage maps to no border, so nothing is shown, animated or played.
        if (index < 0)
        {
            return;
        }

        // Show hit sign
        ShowHitFeedback(index, damage.attackModel.playerHitFeedbacksConfig);
    }

    /// <summary>
    /// The sprite, camera and audio parts are independent, so the slot's audio source plays the
    /// config's sound even when the config has no sprite and no camera animation.
    /// </summary>
    private void ShowHitFeedback(int index, Config config)
    {
        var spriteRenderer = this.hitFeedbackRenderers[index];
        var material = this.hitFeedbackMaterials[index];
        var spriteTrans = this.hitFeedbackTransforms[index];

        // SpriteRenderer
        if (config.sprite != null)
        {
            spriteRenderer.enabled = true;
            spriteRenderer.sprite = config.sprite;
            spriteRenderer.flipX = config.spriteFlipX;
            spriteRenderer.flipY = config.spriteFlipY;
            // A previous hit's tweens on this slot are stopped, so they neither fight this hit's
            // tweens nor hide the renderer when they would have finished.
            material.DOKill();
            spriteTrans.DOKill();
            // Both values are reset to 1 before the appear tween, so a slot reused mid-dissolve
            // starts from the same state. The order is then set to -1 for the closing dissolve,
            // and the renderer is hidden again once that finishes.
            material.SetFloat(this.propIdDissolveOrder, 1f);
            material.SetFloat(this.propIdDissolveAmount, 1f);
            material
                .DOFloat(config.spriteApparition, this.propNameDissolveAmount)
                .OnComplete(() =>
                {
                    material.SetFloat(this.propIdDissolveOrder, -1f);
                    material
                        .DOFloat(config.spriteDissolve, this.propNameDissolveAmount)
                        .OnComplete(() =>
                        {
                            spriteRenderer.enabled = false;
                        });
                });
            // The scale is reset to the base on each hit, so repeated scale tweens start from the
            // same size instead of building on the last one.
            spriteTrans.localScale = config.spriteBaseScale;
            if (config.spriteScale.isEnabled)
            {
                spriteTrans.DOScale(config.spriteScale);
            }
        }

        // Camera animation
        if (config.hasCameraAnimations)
        {
            if (config.cameraRotation.isEnabled)
            {
                // The rotation is forced to a yoyo with two loops so it turns by the value and
                // back again. Being blendable, it can combine with the shake on the same
                // transform.
                if (config.cameraRotation.loopType != LoopType.Yoyo)
                {
                    config.cameraRotation.loopType = LoopType.Yoyo;
                }
                if (config.cameraRotation.loop != 2)
                {
                    config.cameraRotation.loop = 2;
                }
                cameraTransform.DOBlendableRotateBy(config.cameraRotation.value, config.cameraRotation.duration, RotateMode.FastBeyond360)
                    .SetConfig(config.cameraRotation);
            }
            if (config.cameraShake.isEnabled)
            {
                cameraTransform.DOShakePosition(config.cameraShake);
            }
        }

        // Audio
        hitFeedbackAudioSources[index].Play(config.audioAsset);
    }
}
