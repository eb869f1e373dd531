/*
 * Static scene helpers for a Unity game: hierarchy search and layer changes, ground raycasts for
 * height, roof and arc line-of-sight checks, cached lookups of named scene objects, and mapping of
 * surface tags to sound names and indices. Each lookup stores its result in a static field and
 * searches again only when the cached object compares equal to null, as a destroyed Unity object
 * does. Every raycast and linecast uses the ground mask from LayerUtils.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

internal static class Utils3D
{
	private const string EntitiesRootName = "EntitiesRoot";
	private static Material mat;
	private const float RAYCAST_DISTANCE = 100f;
	public const float PARABOLIC_SPEED = 40f;
	private static GameObject dirLight;
	private static GameObject root;
	private static GameObject mainCamera = null;
	private static GameObject uiCamera;
	private static GameObject uiCanvas;

	/// <summary>
	/// Depth-first search that tests the node itself before its children, so the first match in
	/// pre-order wins. A null input or no match gives null.
	/// </summary>
	public static Transform FindTransformByName(Transform tr, string name)
	{
		if (tr == null) return null;
		if (tr.name == name) return tr;
		
		for (int i = 0; i < tr.childCount; ++i)
		{
			var t = tr.GetChild(i);
			if (t == null) continue;
			var second = FindTransformByName(t, name);
			if (second != null) return second;
		}
		return null;
	}

	public static void SetLayerRecursively(GameObject obj, int layer)
	{
		// The true argument includes inactive children, and the array also holds obj's own
		// transform, so obj itself is relabelled.
		var tr = obj.GetComponentsInChildren<Transform>(true);
		for (int i = 0; i < tr.Length; ++i)
		{
			tr[i].gameObject.layer = layer;
		}
	}

	/// <summary>
	/// Casts down from yExtent above position over a length of 2*yExtent, so only ground within
	/// position.y plus or minus yExtent is found. With y=5 and yExtent=3 the ray spans y=8 down to
	/// y=2. A miss returns 0, which looks the same as ground at height 0.
	/// </summary>
	public static float GetHeight(Vector3 position, float yExtent)
	{
		RaycastHit hit;
		if (Physics.Raycast(new Ray(position + yExtent * Vector3.up, Vector3.down), out hit, 2 * yExtent, LayerUtils.GroundMask()))
			return hit.point.y;
		return 0f;
	}

	public static float GetHeight(Vector3 position)
	{
		RaycastHit hit;
		var mask = LayerUtils.GroundMask();
		if (Physics.Raycast(new Ray(position + RAYCAST_DISTANCE * Vector3.up, Vector3.down), out hit, 2*RAYCAST_DISTANCE, mask))
			return hit.point.y;
		return 0f;
	}

	public static bool IsUnderRoof(Transform transform, float height)
	{
		return IsUnderRoof(transform.position, height);
	}

	/// <summary>
	/// Casts upward from 0.5 above pos for height units, so any ground-layer collider between
	/// pos.y+0.5 and pos.y+0.5+height counts as a roof.
	/// </summary>
	public static bool IsUnderRoof(Vector3 pos, float height)
	{
		var ray = new Ray(pos + 0.5f*Vector3.up, Vector3.up);
		var mask = LayerUtils.GroundMask();
		return Physics.Raycast(ray, height, mask);
	}

	public static bool CheckParabolicPath(Transform attacker, Transform target)
	{
		if (attacker == null || target == null) 
			return false;

		return CheckParabolicPath(attacker.position, target.position);
	}

	/// <summary>
	/// Approximates an arc with two straight segments, start to apex and then apex to target, and
	/// returns false if ground blocks either one. The apex sits over the XZ midpoint at the start
	/// height plus half the horizontal distance, because PARABOLIC_SPEED cancels out. For example,
	/// (0,0,0) to (20,0,0) gives travelTime 0.5 and an apex at (10,10,0).
	/// </summary>
	public static bool CheckParabolicPath(Vector3 attackerPos, Vector3 targetPos)
	{
		Vector2 p1 = new Vector2(attackerPos.x, attackerPos.z);
		Vector2 p2 = new Vector2(targetPos.x, targetPos.z);
		Vector2 dir = p2 - p1;
		dir.Normalize();

		// Pulls the end point 0.2 units back toward the start along the 3D line unless the two
		// points are within 0.1 units. p1 and p2 were taken before this shift, so the apex uses
		// the unshifted target.
		var difT = targetPos - attackerPos;
		if(difT.sqrMagnitude > 0.01f)
		targetPos -= difT.normalized * 0.2f;

		Vector2 difXZ = p2 - p1;
		float distance = difXZ.magnitude;
		float travelTime = distance / PARABOLIC_SPEED;
		float maxHeight = attackerPos.y + travelTime / 2 * PARABOLIC_SPEED;
		Vector2 midPoint = p1 + dir * (travelTime / 2 * PARABOLIC_SPEED);

		Vector3 frPos = new Vector3(midPoint.x, maxHeight, midPoint.y);

		// Debug lines are drawn yellow for a clear segment and red for a blocked one.
		if (!Physics.Linecast(attackerPos, frPos, LayerUtils.GroundMask()))
			Debug.DrawLine(attackerPos, frPos, Color.yellow);
		else
		{
			Debug.DrawLine(attackerPos, frPos, Color.red);
			return false;
		}

		if (!Physics.Linecast(frPos, targetPos, LayerUtils.GroundMask()))
			Debug.DrawLine(frPos, targetPos, Color.yellow);
		else
		{
			Debug.DrawLine(frPos, targetPos, Color.red);
			return false;
		}
		return true;
	}

	public static GameObject FindCamera()
	{
		if (mainCamera == null)
		{
			mainCamera = GameObject.Find("Main Camera");
		}
		return mainCamera;
	}

	public static GameObject FindUiCamera()
	{
		if (uiCamera == null)
		{
			uiCamera = GameObject.Find("UICamera");
		}
		return uiCamera;
	}

	/// <summary>
	/// Requires the UI camera object to exist and to have a direct child named Canvas. The camera
	/// itself is found through FindUiCamera's cache.
	/// </summary>
	public static GameObject FindUiCanvas()
	{
		if (uiCanvas == null)
		{
			var uiCamera = FindUiCamera();
			uiCanvas = uiCamera.transform.FindChild("Canvas").gameObject;
		}
		return uiCanvas;
	}

	/// <summary>
	/// Builds the material once from inline shader source that blends by source alpha with depth
	/// writes, culling and fog turned off. HideAndDontSave keeps it out of the hierarchy and out of
	/// saved scenes.
	/// </summary>
	public static Material CreateMaterial()
	{
		if (mat == null)
		{
			mat = new Material("Shader \"Lines/Colored Blended\" {" + "SubShader { Pass { " + "    Blend SrcAlpha OneMinusSrcAlpha " + "    ZWrite Off Cull Off Fog { Mode Off } " + "    BindChannels {" + "      Bind \"vertex\", vertex Bind \"color\", color }} } }");
			mat.hideFlags = HideFlags.HideAndDontSave;
		}

		return mat;
	}

	public static GameObject FindLight()
	{
		if (dirLight == null)
		{
			dirLight = GameObject.Find("Directional Light");
		}
		return dirLight;
	}

	/// <summary>
	/// Maps a surface tag to a sound name, with concrete sharing the stone name. A null transform
	/// or an unlisted tag gives an empty string.
	/// </summary>
	public static string GetSoundObjName(Transform t)
	{
		if (t != null)
		{
			if (t.CompareTag("dirt"))
			{
				return "ground";
			}

			if (t.CompareTag("metal"))
			{
				return "metal";
			}

			if (t.CompareTag("plastic"))
			{
				return "plastic";
			}

			if (t.CompareTag("wood"))
			{
				return "wood";
			}

			if (t.CompareTag("glass"))
			{
				return "glass";
			}

			if (t.CompareTag("water"))
			{
				return "water";
			}

			if (t.CompareTag("stone"))
			{
				return "stone";
			}

			if (t.CompareTag("marble"))
			{
				return "marble";
			}

			if (t.CompareTag("concrete"))
			{
				return "stone";
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Inverse of IndexToSoundObjName over indices 1 to 8. Unknown or empty names give 0, and a
	/// concrete surface ends up as 7 by way of "stone".
	/// </summary>
	public static int SoundObjNameToIndex(string name)
	{
		switch (name)
		{
			case "ground":
				return 1;
			case "metal":
				return 2;
			case "plastic":
				return 3;
			case "wood":
				return 4;
			case "glass":
				return 5;
			case "water":
				return 6;
			case "stone":
				return 7;
			case "marble":
				return 8;
		}
		return 0;
	}

	public static string IndexToSoundObjName(int index)
	{
		switch (index)
		{
			case 1:
				return "ground";
			case 2:
				return "metal";
			case 3:
				return "plastic";
			case 4:
				return "wood";
			case 5:
				return "glass";
			case 6:
				return "water";
			case 7:
				return "stone";
			case 8:
				return "marble";
		}
		return string.Empty;
	}

	public static GameObject FindRoot()
	{
		if (root == null)
		{
			root = GameObject.Find(EntitiesRootName);
		}
		return root;
	}

	public static string GetPersonNameByType(PersonType personType)
	{
		switch (personType)
		{
			case PersonType.Any:
				return "Any";
		}
		return string.Empty;
	}
} 
