/*
 * Plays a shatter effect when a typing box completes. Awake records, for each pre-built fractured
 * box, its material and each piece's rigidbody and rest position. ShowCompletionEffect starts a
 * coroutine that renders the typing box on its own canvas and camera into a texture. That texture
 * is painted on the next fractured box in turn, whose pieces are blown apart from near the box's
 * position. The typing box then returns to its canvas and is cached, and a timer hides the pieces;
 * boxes are reused round-robin.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TypingBoxEffectsDirector : MonoBehaviour
{
	[SerializeField] protected Canvas effectRenderCanvas;
	[SerializeField] protected Camera effectRenderCamera;
	[SerializeField] protected Canvas effectCanvas;
	[SerializeField] protected Camera effectCamera;
	[SerializeField] protected Transform[] fracturedBoxes;
	private Material[] fracturedBoxesMats;
	private Rigidbody[][] fracturedBoxesRigidbodies;
	private Vector3[][] fracturedBoxesPositions;
	private GameTime.Timer[] fracturedBoxesTimers;
	private int nextFracturedBoxIndex = 0;
	[SerializeField] protected Vector2 sizeDeltaToScaleRatio;
    [SerializeField] protected float explosionForce;
	[SerializeField] protected float explosionRandomPositionRadius;
	[SerializeField] protected float explosionRadius;
	[SerializeField] protected float explosionUpwardForce;

	private void Awake()
	{
		fracturedBoxesRigidbodies = new Rigidbody[fracturedBoxes.Length][];
		fracturedBoxesPositions = new Vector3[fracturedBoxes.Length][];
		fracturedBoxesMats = new Material[fracturedBoxes.Length];
		fracturedBoxesTimers = new GameTime.Timer[fracturedBoxes.Length];

		for (int i = 0; i < fracturedBoxes.Length; i++)
		{
			Transform fracturedBox = fracturedBoxes[i];
			// The captured texture is assigned to this shared material, so every piece that shares
			// it shows the typing box.
			fracturedBoxesMats[i] = fracturedBox.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial;
			int count = fracturedBox.childCount;
			fracturedBoxesRigidbodies[i] = new Rigidbody[count];
			fracturedBoxesPositions[i] = new Vector3[count];
			for (int j = 0; j <  count; j++) 
			{
				fracturedBoxesRigidbodies[i][j] = fracturedBox.GetChild(j).GetComponent<Rigidbody>();
				// Rest positions are stored so each reuse can put the pieces back before the next
				// explosion.
				fracturedBoxesPositions[i][j] = fracturedBox.GetChild(j).localPosition;
			}
		}

	}

	public void Display()
	{
		effectRenderCanvas.enabled = true;
		effectCanvas.enabled = true;
		effectRenderCamera.enabled = true;
		effectCamera.enabled = true;
	}

	public void Hide()
	{
		effectRenderCanvas.enabled = false;
		effectCanvas.enabled = false;
		effectRenderCamera.enabled = false;
		effectCamera.enabled = false;
	}

	string completionCoroutineName = "ShowCompletionEffectCoroutine";
	private IEnumerator ShowCompletionEffectCoroutine(TypingBox typingBox)
	{
		if (nextFracturedBoxIndex >= fracturedBoxesMats.Length)
		{
			nextFracturedBoxIndex = 0;
		}
		RectTransform typingBoxRT = typingBox.GetRectTransform();
		Vector2 anchoredPos = typingBoxRT.anchoredPosition;
		Transform sourceCanvas = typingBoxRT.parent;
		// Reparenting without keeping world position and zeroing the anchored position puts the
		// box at the render canvas origin; the saved parent and position place the fractured box
		// afterwards.
		typingBoxRT.SetParent(effectRenderCanvas.transform, false);
		typingBoxRT.anchoredPosition = Vector2.zero;

		if(effectRenderCamera.targetTexture != null)
		{
			// The previous target texture is released before a new one replaces it.
			effectRenderCamera.targetTexture.Release();
		}
		// A 34-pixel margin is added on each axis; a box of 199.6 by 60 gives a 234 by 94 texture.
		int tbWidth = Mathf.RoundToInt(typingBoxRT.sizeDelta.x) + 34;
		int tbHeight = Mathf.RoundToInt(typingBoxRT.sizeDelta.y) + 34;

		RenderTexture renderTexture = new RenderTexture(tbWidth, tbHeight, 24);
		renderTexture.useDynamicScale = true;
		effectRenderCamera.targetTexture = renderTexture;
		// Waiting for the end of the frame lets the reparented box be laid out before the manual
		// Render.
		yield return new WaitForEndOfFrame();
		effectRenderCamera.Render();

		// ReadPixels copies from the active render texture, so it is set for the copy and cleared
		// afterwards; the Texture2D keeps the pixels after the render texture is released.
		RenderTexture.active = renderTexture;
		Texture2D resultTexture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);
		resultTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
		resultTexture.Apply();
		RenderTexture.active = null;
		renderTexture.Release();

		// A box still showing an earlier explosion is hidden now, so that one's delayed hide cannot
		// cut this one short.
		fracturedBoxesTimers[nextFracturedBoxIndex]?.Stop(true);
		fracturedBoxesMats[nextFracturedBoxIndex].mainTexture = resultTexture;
		Transform fBox = fracturedBoxes[nextFracturedBoxIndex];	
		fBox.localPosition = new Vector3(anchoredPos.x, anchoredPos.y, 0);
		// sizeDelta is multiplied component by component, so (200, 50) with a ratio of (0.01,
		// 0.02) gives a scale of (2, 1, 50).
		Vector3 newScale = typingBoxRT.sizeDelta * sizeDeltaToScaleRatio;
		newScale.z = 50;
		fBox.localScale = newScale;
		fBox.gameObject.SetActive(true);
		int childCount = fBox.childCount;
		// One random explosion centre per effect, within explosionRandomPositionRadius of the box.
		Vector3 explosionPos = fBox.position + Random.insideUnitSphere * explosionRandomPositionRadius;
        for (int i = 0; i < childCount; i++) 
		{
			fBox.GetChild(i).localPosition = fracturedBoxesPositions[nextFracturedBoxIndex][i];
			// Velocity is zeroed so leftover motion from the box's last use does not add to the
			// new impulse.
			fracturedBoxesRigidbodies[nextFracturedBoxIndex][i].velocity = Vector3.zero;
			fracturedBoxesRigidbodies[nextFracturedBoxIndex][i].AddExplosionForce(explosionForce, explosionPos, explosionRadius, explosionUpwardForce, ForceMode.Impulse);
		}


		// The pieces are hidden after 2 seconds, and their texture destroyed; the box returns to its
		// own canvas right away.
		fracturedBoxesTimers[nextFracturedBoxIndex] = Game.instance.time.DelayAction(2, () => { fBox.gameObject.SetActive(false); Destroy(resultTexture); });
		// The typing box goes back under the parent saved earlier, before it is cached.
		typingBoxRT.SetParent(sourceCanvas, false);
		typingBox.Cache();
		// Wrapped here as well: an effect started in the same frame passed the check above before
		// this one got here, and takes the index after it.
		nextFracturedBoxIndex = (nextFracturedBoxIndex + 1) % fracturedBoxesMats.Length;
	}
	public void ShowCompletionEffect(TypingBox typingBox)
	{
		StartCoroutine(completionCoroutineName, typingBox);
	}
}
