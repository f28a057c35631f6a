/*
 * Streams endless scenery by leapfrogging one set of terrain and tree pieces between two root
 * transforms: the current segment and the next one, which sits at the current one's end by
 * finalTransform. Every cullingInterval seconds, CullTerrain compares the camera with each piece's
 * precomputed center under both roots. It hides pieces far from both, moves the rest onto the
 * nearer root and reseeds their variants. Once no visible piece is nearer the current root, the
 * next root becomes current and a new next root is built. Each segment index gets a lazily
 * generated seed whose low bits follow groupFactors probabilities.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TerrainPart : MonoBehaviour
{
	private static System.Random msSeedGenerator = new System.Random();

	/// <summary>
	/// Roots that were current earlier; each is destroyed once every piece has left it.
	/// </summary>
	private LinkedList<Transform> mPastTransforms = new LinkedList<Transform>();

	/// <summary>
	/// Seeds by segment index, so a segment keeps the same variants whenever pieces return to it.
	/// </summary>
	private List<int> mSeeds = new List<int>();

	public static readonly string RootTag = "TerrainRoot";

	public GameObject parts;
	
	public Transform finalTransform;

	public float cullingDistance = 300f;

	public float shadowDistance = 150f;

	public Vector3 centerOffset = Vector3.zero;

	/// <summary>
	/// Probability that bit i of a segment seed is set; VariantPart receives the resulting seed.
	/// </summary>
	public List<float> groupFactors = new List<float>();
	
	private Matrix4x4 mPartTransform;
	
	public Transform trees;
	
	public Transform terrain;
	
	public bool disableTrees;

	private Transform mCurTransform;

	private Transform mNextTransform;

	private int mTerrainPartCount;

	private int mTransformId;

	private Transform[] mParts;
	
	private Vector3[] mCurCenter;
	
	private Vector3[] mNextCenter;

	private Renderer mClosestPart;

	private int mCurSeed;

	private int mNextSeed;

	private static readonly float cullingInterval = 0.5f;

	private int RandomSeed()
	{
		int seed = TerrainPart.msSeedGenerator.Next();
		for (int i = 0; i < this.groupFactors.Count; i++)
		{
			if (this.groupFactors[i] > UnityEngine.Random.value)
			{
				// Bit i is forced on with probability groupFactors[i], so factors 0.8 and 0.2 set
				// bit 0 in about 80% and bit 1 in about 20% of segments. Indexes above 31 wrap
				// onto the same bits.
				seed |= 1 << (i & 31);
			}
			else
			{
				seed &= ~(1 << (i & 31));
			}
		}
		return seed;
	}
	
	public int GetSeed(int n)
	{
		if (n < 0)
		{
			return 0;
		}
		// Fills every missing index up to n, so the seed for a given n never changes after its
		// first request; a negative n yields 0.
		while (this.mSeeds.Count <= n)
		{
			this.mSeeds.Add(this.RandomSeed());
		}
		return this.mSeeds[n];
	}

	private IEnumerator Start()
	{
		TerrainSkinner skinner = this.terrain.GetComponent<TerrainSkinner>();
		if (skinner != null)
		{
			// Textures are swapped before the templates are hidden and their pieces reused.
			skinner.SkinTerrain();
		}
		this.parts.SetActive(false);
		this.trees.gameObject.SetActive(false);
		this.terrain.gameObject.SetActive(false);
		GameObject rootObject = new GameObject("Root.0");
		rootObject.tag = TerrainPart.RootTag;
		rootObject.transform.parent = base.transform;
		rootObject.transform.localPosition = Vector3.zero;
		rootObject.transform.localRotation = Quaternion.identity;
		rootObject.transform.localScale = Vector3.one;
		this.mCurTransform = rootObject.transform;
		this.mCurSeed = this.GetSeed(0);
		this.mTransformId = 1;
		// Terrain pieces occupy indexes below this count in mParts and trees occupy the ones
		// above; only terrain pieces take part in shadow selection.
		this.mTerrainPartCount = this.terrain.childCount;
		int terrainPartCount = this.terrain.childCount;
		// With disableTrees, the tree children are never collected and stay hidden under trees.
		int treePartCount = (!this.disableTrees) ? this.trees.childCount : 0;
		this.mParts = new Transform[terrainPartCount + treePartCount];
		this.mCurCenter = new Vector3[this.mParts.Length];
		this.mNextCenter = new Vector3[this.mParts.Length];
		int cp = 0;
		for (int p = 0; p < terrainPartCount; p++)
		{
			Transform terrainPart = this.terrain.GetChild(p);
			Renderer renderPart = terrainPart.GetComponent<Renderer>();
			if (renderPart != null)
			{
				renderPart.receiveShadows = false;
			}
			this.mParts[cp++] = terrainPart;
		}
		for (int j = 0; j < treePartCount; j++)
		{
			this.mParts[cp++] = this.trees.GetChild(j);
		}
		for (int i = 0; i < cp; i++)
		{
			Transform part = this.mParts[i];
			part.gameObject.SetActive(false);
			part.parent = this.mCurTransform;
		}
		// Centers are cached in world space and reused. Reparenting keeps each piece's local pose,
		// so its center under a given root never changes.
		this.UpdateCurCenter();
		this.CreateNextTransform();
		// Runs for the component's lifetime, culling twice a second with the default interval.
		for (;;)
		{
			this.CullTerrain();
			yield return new WaitForSeconds(TerrainPart.cullingInterval);
		}
	}
	
	private void UpdateCurCenter()
	{
		for (int i = 0; i < this.mParts.Length; i++)
		{
			this.mCurCenter[i] = this.mCurTransform.position + this.mCurTransform.rotation * (this.mParts[i].localPosition + this.centerOffset);
		}
	}
	
	public void MoveParts()
	{
		// Applies one finalTransform step to parts, the same pose composition CreateNextTransform
		// uses for roots.
		this.parts.transform.localPosition = this.parts.transform.localPosition + this.parts.transform.localRotation * this.finalTransform.localPosition;
		this.parts.transform.localRotation = this.parts.transform.localRotation * this.finalTransform.localRotation;
	}

	private void CreateNextTransform()
	{
		bool cullThoroughfare = false;
		GameObject nextRootObject = new GameObject(string.Format("Root.{0}", this.mTransformId));
		nextRootObject.tag = TerrainPart.RootTag;
		Transform nextTransform = nextRootObject.transform;
		// The next root's pose is the current one composed with finalTransform. Example: with the
		// current root at the origin and finalTransform at (0,0,200) turned 90° about y, the next
		// root sits at (0,0,200) turned 90°, and the one after at (200,0,200) turned 180°.
		Vector3 nextPosition = this.mCurTransform.localPosition + this.mCurTransform.localRotation * this.finalTransform.localPosition;
		Quaternion nextRotation = this.mCurTransform.localRotation * this.finalTransform.localRotation;
		if (cullThoroughfare)
		{
			nextPosition = this.mCurTransform.localPosition;
			nextRotation = this.mCurTransform.localRotation * this.finalTransform.localRotation * this.finalTransform.localRotation;
		}
		nextTransform.parent = base.transform;
		nextTransform.localPosition = nextPosition;
		nextTransform.localRotation = nextRotation;
		this.mNextTransform = nextTransform;
		// The seed is taken by segment index before the id advances, so Root.n gets seed n.
		this.mNextSeed = this.GetSeed(this.mTransformId);
		this.mTransformId++;
		for (int i = 0; i < this.mParts.Length; i++)
		{
			this.mNextCenter[i] = this.mNextTransform.position + this.mNextTransform.rotation * (this.mParts[i].localPosition + this.centerOffset);
		}
	}
	
	private void CullTerrain()
	{
		Vector3 cameraPosition = GameCamera.mainCamera.transform.position;
		float cullDistSqr = this.cullingDistance * this.cullingDistance;
		float shadowDistSqr = this.shadowDistance * this.shadowDistance;
		Renderer closestRenderer = null;
		bool nearCur = false;
		bool nearNext = false;
		int partCount = (this.mParts != null) ? this.mParts.Length : 0;
		for (int i = 0; i < partCount; i++)
		{
			Transform part = this.mParts[i];
			float curDistSqr = (this.mCurCenter[i] - cameraPosition).sqrMagnitude;
			float nextDistSqr = (this.mNextCenter[i] - cameraPosition).sqrMagnitude;
			if (curDistSqr > cullDistSqr && nextDistSqr > cullDistSqr)
			{
				part.gameObject.SetActive(false);
			}
			else
			{
				float distSqr;
				Transform newRoot = null;
				int seed = 0;
				// Ties go to the current root, so a piece only moves forward once it is strictly
				// nearer the next segment.
				if (nextDistSqr < curDistSqr)
				{
					distSqr = nextDistSqr;
					nearNext = true;
					newRoot = this.mNextTransform;
					seed = this.mNextSeed;
				}
				else
				{
					distSqr = curDistSqr;
					nearCur = true;
					newRoot = this.mCurTransform;
					seed = this.mCurSeed;
				}
				bool changed = false;
				if (part.parent != newRoot)
				{
					// The local pose is restored after reparenting, so the piece jumps to the same
					// place in the other segment instead of keeping its world position.
					Vector3 localPosition = part.localPosition;
					Quaternion localRotation = part.localRotation;
					part.parent = newRoot;
					part.localPosition = localPosition;
					part.localRotation = localRotation;
					changed = true;
				}
				if (!part.gameObject.activeSelf)
				{
					part.gameObject.SetActive(true);
					changed = true;
				}
				// Variants are refreshed with that segment's seed only when a piece changed
				// segment or became visible.
				if (changed)
				{
					VariantPart variantPart = part.GetComponent<VariantPart>();
					if (variantPart != null)
					{
						variantPart.UpdateVariant(seed);
					}
				}
				if (i < this.mTerrainPartCount && distSqr < shadowDistSqr)
				{
					// Shrinking the limit leaves only the closest terrain piece within
					// shadowDistance as the shadow receiver.
					shadowDistSqr = distSqr;
					closestRenderer = part.GetComponent<Renderer>();
				}
			}
		}
		// At most one terrain piece receives shadows at a time; none does when no terrain piece is
		// within range.
		if (closestRenderer != this.mClosestPart)
		{
			if (this.mClosestPart != null)
			{
				this.mClosestPart.receiveShadows = false;
			}
			if (closestRenderer != null)
			{
				closestRenderer.receiveShadows = true;
			}
			this.mClosestPart = closestRenderer;
		}
		// Promotes only when every visible piece is nearer the next root. The center arrays are
		// swapped, and the old current array is refilled for the new next root.
		if (nearNext && !nearCur)
		{
			this.mPastTransforms.AddLast(this.mCurTransform);
			this.mCurTransform = this.mNextTransform;
			this.mCurSeed = this.mNextSeed;
			Vector3[] previousCurCenter = this.mCurCenter;
			this.mCurCenter = this.mNextCenter;
			this.mNextCenter = previousCurCenter;
			this.CreateNextTransform();
		}
		LinkedListNode<Transform> node = this.mPastTransforms.First;
		// The next node is read first because Remove unlinks the current one.
		while (node != null)
		{
			LinkedListNode<Transform> nextNode = node.Next;
			if (node.Value.childCount == 0)
			{
				UnityEngine.Object.Destroy(node.Value.gameObject);
				this.mPastTransforms.Remove(node);
			}
			node = nextNode;
		}
	}

	public void GetParts(LinkedList<AutobahnPartSpawnInfo> pOut)
	{
		bool curved = false;
		Transform partsRoot = this.parts.transform;
		int childCount = partsRoot.childCount;
		for (int i = 0; i <= childCount - 1; i++)
		{
			int childIndex = (!curved) ? i : (childCount - 1 - i);
			Transform child = partsRoot.GetChild(childIndex);
			AutobahnPartInfo info = child.GetComponent<AutobahnPartInfo>();
			// Children without AutobahnPartInfo are skipped; the rest are appended to pOut as
			// spawn infos in child order.
			if (info != null)
			{
				AutobahnPartSpawnInfo item = new AutobahnPartSpawnInfo(info);
				if (item.curved && curved)
				{
					item.curveDegree = -item.curveDegree;
				}
				pOut.AddLast(item);
			}
		}
	}
}
