/*
 * Dissolves the renderer's materials when the projectile on the same object arrives or is killed
 * in flight, each case with its own switch and tween config. The projectile raises its arrival
 * event before its kill event, so the arrival handler sets isArrived first and the kill handler
 * then skips. An arrived projectile therefore dissolves at most once.
 */
using DG.Tweening;
using UnityEngine;

public class ProjectileDissolveOnKill : MonoBehaviour
{
    private Projectile projectile;

    [SerializeField] protected Renderer mRenderer;
    private Material[] materials;

    // If arrived
    [SerializeField] protected bool dissolveOnArrived;
    [SerializeField] protected TweenConfigFloat dissolveOnArrivedAmountTweenConfig;

    // If killed
    [SerializeField] protected bool dissolveOnKill;
    [SerializeField] protected TweenConfigFloat dissolveOnKillAmountTweenConfig;

    private bool isArrived;



    private void Awake()
    {
        // The projectile component is expected on the same object; both event subscriptions go
        // through it.
        this.projectile = GetComponent<Projectile>();
    }

    private void Start()
    {
        // These are the materials the tweens drive and that OnDestroy destroys along with the
        // object.
        this.materials = this.mRenderer.materials;
    }

    private void OnDisable()
    {
        this.projectile.OnArrivedEvent -= this.Projectile_OnArrivedEvent;
        this.projectile.OnKillEvent -= this.Projectile_OnKillEvent;
    }

    private void OnEnable()
    {
        // A reused projectile is shown again through its object being enabled; it starts in flight.
        this.isArrived = false;
        this.projectile.OnArrivedEvent += this.Projectile_OnArrivedEvent;
        this.projectile.OnKillEvent += this.Projectile_OnKillEvent;
    }

    private void Projectile_OnKillEvent(Thing thing)
    {
        if (!this.dissolveOnKill)
        {
            return;
        }

        // Don't run if arrived
        if (this.isArrived)
        {
            return;
        }

        // One random offset is shared by all materials so their dissolve patterns line up, while
        // still differing from one kill to the next.
        var randomOffset = new Vector2(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
        for (int i = 0; i < this.materials.Length; i++)
        {
            this.materials[i].SetTextureOffset("_DissolveTex", randomOffset);
            this.materials[i].DOFloat(this.dissolveOnKillAmountTweenConfig, "_DissolveAmount");
        }
    }

    private void Projectile_OnArrivedEvent()
    {
        this.isArrived = true;

        if (!this.dissolveOnArrived)
        {
            return;
        }

        var randomOffset = new Vector2(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
        for (int i = 0; i < this.materials.Length; i++)
        {
            this.materials[i].SetTextureOffset("_DissolveTex", randomOffset);
            this.materials[i].DOFloat(this.dissolveOnArrivedAmountTweenConfig, "_DissolveAmount");
        }
    }

	private void OnDestroy()
	{
        // materials is null when Start never ran, so there is nothing to release.
        if (this.materials == null)
        {
            return;
        }
        for (int i = 0; i < this.materials.Length; i++)
        {
            Destroy(this.materials[i]);
        }
	}
}
